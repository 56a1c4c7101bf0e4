/*
 * Pairs a device window id with its aspect-ratio lock flag.
 */
namespace Jupiter.JupiterSDK
{
    public class JupiterWindow
    {
        public int Id { get; set; }
        public bool LockAspectRatio { get; set; }
    }
}
