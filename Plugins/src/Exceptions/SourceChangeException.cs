using System;

namespace Plugins.Exceptions
{
    /// <summary>
    /// Oбъект-исключающий попытку присвоить источнику несколько значений,
    /// если это не подразумевается.
    /// </summary>
    public class SourceChangeException : Exception
    { 
        /// <summary>
        /// Raised when a source receives several values where only one is allowed.
        /// </summary>
        public SourceChangeException()
        {
        }
    }
}
