/*
 * Exposes one LDAP setting, named after a child element of the LDAP node, as an editable value
 * that is written back to that element.
 */
using System;
using System.Xml.Linq;
using TorviVan.ConfigComponents;

namespace TorviVan.ConfigComponents.Securitys
{
    public class LdapParameterHelper : ModelBase
    {
        readonly XElement _ldapNode;

        public string Name { get; private set; }
        public bool IsPassword { get; private set; }
        string _parameterValue;

        public string ParameterValue
        {
            get { return _parameterValue; }
            set { _parameterValue = value;
                // When the LDAP node has no child with this name, only the field changes and the
                // XML stays as it was.
                var element = _ldapNode.Element(Name);
                if (element != null)
                {
                    element.Value = value;
                }
            }
        }

        public LdapParameterHelper(string name, string parameterValue, XElement ldapNode)
            : base(null)
        {
            Name = name;
            _parameterValue = parameterValue;
            _ldapNode = ldapNode;
            // Lowercasing makes the check case-insensitive, so a name such as AdminPassword is
            // marked as a password.
            IsPassword = name.ToLower().Contains("password");
        }
    }
}
