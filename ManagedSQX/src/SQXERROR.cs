using System;

namespace ManagedSQX
{
    /// <summary>
    /// Codes fall into groups by base: 0x013401xx general, 0x013411xx network, 0x013421xx decode;
    /// for example 0x01341105 is the sixth network code.
    /// </summary>
    public enum SQXERROR
    {
        SQXERROR_NO_ERROR = 0x00000000,     // No error

        /// <summary>
        /// Shares its value with NativeConstants.SQXERROR_BASE.
        /// </summary>
        SQXERROR_UNINITIALIZED = 0x01340100,     // Not initialized
        SQXERROR_UNEXPECTED = 0x01340101,     // Unexpected condition
        SQXERROR_UNSUPPORTED = 0x01340102,     // Operation is not supported
        SQXERROR_INVALID_INPUT = 0x01340103,     // Invalid input
        SQXERROR_INVALID_HANDLE = 0x01340104,     // Invalid handle
        SQXERROR_INVALID_ARGUMENT = 0x01340105,     // Invalid argument
        SQXERROR_INVALID_STATE = 0x01340106,     // Invalid state for this opration
        SQXERROR_BUFFER_TOO_SMALL = 0x01340107,     // Submitted buffer is too small
        SQXERROR_BUFFER_NOT_VALID = 0x01340108,     // Memory is not a valid buffer
        SQXERROR_INSUFFICIENT_MEMORY = 0x01340109,     // Insufficient memory
        SQXERROR_ILLEGAL_CALL = 0x0134010A,     // Function is not supported is the mode
        SQXERROR_NOACCESS = 0x0134010B,     // Invalid system access for current mode
        SQXERROR_HARDWARE_NOT_FOUND = 0x0134010C,     // Hardware device is not present
        SQXERROR_DRIVER_NOT_FOUND = 0x0134010D,     // Driver for the Hardware device is not present
        SQXERROR_NO_INITIAL_HANDSHAKE = 0x0134010E,     // Initial handshake was not establish after openning
        SQXERROR_NO_COMPLETION = 0x0134010F,     // Operation failed to complet in alloted time

        /// <summary>
        /// Shares its value with NativeConstants.SQXERROR_NET.
        /// </summary>
        SQXERROR_INVALID_CONNECTION = 0x01341100,     // Bad connection
        SQXERROR_INVALID_STREAM = 0x01341101,     // Bad stream
        SQXERROR_TEST_FAILED = 0x01341102,     // Stream did not respond
        SQXERROR_TEST_NOREPLY = 0x01341103,     // Stream did not respond
        SQXERROR_TEST_REFUSED = 0x01341104,     // Stream did not matching criteria
        SQXERROR_STREAM_STOPPED = 0x01341105,     // Stream was remotly stopped
        SQXERROR_STREAM_RESTARTED = 0x01341106,     // Stream was remotly restartd
        SQXERROR_CONNECTION_TERMINATED = 0x01341107,     // Connection was terminated by other side
        SQXERROR_CONNECTION_CONTINUED = 0x01341108,     // Connection was continued by other side
        SQXERROR_END_OF_STREAM = 0x01341109,     // Connection has encountered a signal that it should terminate

        /// <summary>
        /// Shares its value with NativeConstants.SQXERROR_DEC.
        /// </summary>
        SQXERROR_INVALID_INPUT_MEDIATYPE = 0x01342100,     // Input is not valid media type
        SQXERROR_INVALID_OUTPUT_MEDIATYPE = 0x01342101,     // Output is not valid media type
        /// <summary>
        /// Reported through the same callback as errors, although it marks progress.
        /// </summary>
        SQXERROR_DECODED_FIRST_FRAME = 0x01342102,     // Decoded first frame
    }
}
