/*
 * Callback shape that SQXSetErrorFn registers to receive native error codes.
 */
using System;

namespace ManagedSQX
{
    public delegate void SQXERRORFN(IntPtr HSQX, SQXERROR SQXError, IntPtr UserData);
}
