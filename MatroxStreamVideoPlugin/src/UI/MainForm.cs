namespace MatroxStreamVideoPlugin.UI
{
    /// <summary>
    /// The stream is shown by the Matrox device in a wall window, so this form only holds the
    /// source's settings.
    /// </summary>
    public class MainForm : Plugins.UI.BasePluginForm
    {
        public string AspectRatio { get; set; }

        protected override Plugins.SourceCreation.SourceCreator CreateSourceCreator()
        {
            return new SourceCreation.MatroxStreamVideoSourceCreator();
        }
    }
}
