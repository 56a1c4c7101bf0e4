namespace MatroxNetApi
{
    using System.ComponentModel.Composition;

    using Interfaces;

    using MatroxNetApi.SourceCreation;
    using MatroxNetApi.Visualization;

    using Plugins.Metadata;

    /// <summary>
    /// The matrox net api plugin, exported through MEF as the "videowall" plugin.
    /// </summary>
    [Export(typeof(IPlugin))]
    [PluginMetadata("videowall", "1.0.0.0", "VideoWall Plugin")]
    public class MatroxNetApiPlugin : IPlugin
    {
        /// <summary>
        /// The visualizator module.
        /// </summary>
        private readonly IVisualizatorModule _visualizatorModule = new MatroxNetApiVisualizatorModule();

        /// <summary>
        /// The source creator.
        /// </summary>
        private readonly ISourceCreator _sourceCreator = new MatroxNetApiSourceCreator();

        /// <summary>
        /// Gets the visualizator module.
        /// </summary>
        public IVisualizatorModule VisualizatorModule => this._visualizatorModule;

        /// <summary>
        /// Gets the source creator.
        /// </summary>
        public ISourceCreator SourceCreator => this._sourceCreator;
    }
}
