using System;

namespace Plugins.Exceptions
{
    /// <summary>
    /// Oбъект-исключающий попытку
    /// расположить источник вне активной области outputWindow.
    /// </summary>
    public class BringSourceOnTopException : Exception
    {
        /// <summary>
        /// Raised when a source would be placed outside the active area of the output window.
        /// </summary>
        public BringSourceOnTopException()
        {
        }
    }
}
