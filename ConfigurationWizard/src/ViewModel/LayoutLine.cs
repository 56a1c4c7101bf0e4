/*
 * A grid line's position index and whether it is a main line.
 */
namespace ConfigurationWizard.ViewModel
{
    public struct LayoutLine
    {
        public int Index { get; set; }
        public bool IsMainLine { get; set; }
    }
}
