/*
 * Enumerates the outcomes a command can report. OK is 1 and Empty is 0, so an unassigned
 * CommandStatus field reads as Empty, not success.
 */
namespace MatroxNetApi.MatroxNetApiSdk
{
    /// <summary>
    /// Command Status
    /// </summary>
    public enum CommandStatus
    {
        /// <summary>
        /// The numbers are given explicitly, so reordering or inserting members does not change the
        /// value of any existing status.
        /// </summary>
        Empty = 0,
        OK = 1,
        InvalidPassword = 2,
        UnableToConnect = 3,
        InvalidParameters = 4,
        InvalidIndex = 5,
        InternalError = 6,
        NotFound = 7,
        AlreadyStarted = 8,
        AlreadyStopped = 9,
        NotImplemented = 10,
        InvalidCommand = 11,
        InvalidIP = 12,
        Unsupported = 13,
        UnsupportedLayout = 14,
        UnsupportedMode = 15,
        AlreadyExist = 16,
        Blocked = 17,
        InvalidImage = 18,
        NoWindow = 19,
        InvalidSource = 20,
        NoImages = 21,
        NeedReboot = 22,
        NotSupported = 23,
        NotSupportedOnAll = 24,
        NotStarted = 25,
        UnableToStart = 26,
        ConnectionCanceled = 27,
        InvalidPath = 28,
        InvalidIPV4Format = 29


    }
}
