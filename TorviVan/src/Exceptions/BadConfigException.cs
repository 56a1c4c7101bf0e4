/*
 * Exception that only passes its message to Exception.
 */
using System;

namespace TorviVan.Exceptions
{
    internal class BadConfigException : Exception
    {
        public BadConfigException(string message):base(message)
        {

        }
    }
}
