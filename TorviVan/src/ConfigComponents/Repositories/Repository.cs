/*
 * Wraps a repository XML element and exposes its name and url attributes. Url is read once into a
 * field and written back to the element on every set. The same rules (both values non-blank, no
 * backslash in the url) feed two checks: per-property error text through IDataErrorInfo, and the
 * IsValid flag that ModelBase consumers read.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace TorviVan.ConfigComponents.Repositories
{
    public class Repository : ModelBase, IDataErrorInfo
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; _node.Attribute("url").Value = value; }
        }

        public Repository(XElement repositoryNode) : base(null)
        {
            _node = repositoryNode;
            // XElement.Attribute returns null for a missing attribute, so an element without url
            // or name makes the constructor throw a NullReferenceException.
            _url = _node.Attribute("url").Value;
            Name = _node.Attribute("name").Value;
        }

        public string this[string columnName]
        {
            get
            {
                string error = null;
                if (columnName == "Name")
                    if (string.IsNullOrWhiteSpace(Name))
                        error = "This field must not be empty";
                if (columnName == "Url")
                {
                    if (string.IsNullOrWhiteSpace(Url))
                        error = "This field must not be empty";
                    // This check runs after the blank check and overwrites its message, so a value
                    // like "a\b" reports the example-url message.
                    if (Url.Contains(@"\")) error = "Enter valid value, e.g. \"http:\\\\valid-url.com\\\"";
                }
                return error;
            }
        }

        public string Error { get; set; }

        /// <summary>
        /// Repeats the indexer's rules without messages.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(Url))
                {
                    return false;
                }
                if (Url.Contains(@"\"))
                {
                    return false;
                }
                return true;
            }
        }

        public override bool IsAllChildrenValid => IsValid;
    }
}
