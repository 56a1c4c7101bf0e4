/*
 * Exception type with only a parameterless constructor, so callers recognise it by type alone.
 */
using System;

namespace Plugins.Exceptions {
    public class SourceCreationException : Exception {
        public SourceCreationException() {
        }
    }
}
