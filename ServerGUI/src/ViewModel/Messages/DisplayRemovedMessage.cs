namespace ServerGUI.ViewModel.Messages
{
    /// <summary>
    /// Carries the Id of a removed display to whoever receives the message.
    /// </summary>
    public class DisplayRemovedMessage
    {
        public string Id { get; set; }

        public DisplayRemovedMessage(string id)
        {
            Id = id;
        }
    }
}
