/*
 * Declares delegate types for string validators, one of which also compares ids.
 */
using System.Collections.Generic;

namespace TorviVan.Validation
{
    public delegate bool ValidationMethod(string property);
    public delegate bool ValidationMethodUniqueId(string currentId, IEnumerable<string> otherIds);
}
