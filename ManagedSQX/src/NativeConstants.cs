namespace ManagedSQX
{
    /// <summary>
    /// Holds the first code of each error group; each value must match the first member of that
    /// group in SQXERROR.
    /// </summary>
    public class NativeConstants
    {
        // Error Constants
        public const int SQXERROR_BASE = 0x01340100;       // Normal errors

        public const int SQXERROR_NET = 0x01341100;        // Network Errors
        public const int SQXERROR_DEC = 0x01342100;        // Decode Errors
    }
}
