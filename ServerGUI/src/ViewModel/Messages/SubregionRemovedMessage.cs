/*
 * A message holding one settable string Id, given at construction.
 */
namespace ServerGUI.ViewModel.Messages
{
    public class SubregionRemovedMessage
    {
        public string Id { get; set; }

        public SubregionRemovedMessage(string id)
        {
            Id = id;
        }
    }
}
