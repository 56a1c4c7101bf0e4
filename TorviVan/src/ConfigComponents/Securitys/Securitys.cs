/*
 * Securitys reads a security XML element once in its constructor: the "enabled" and "https"
 * attributes and ldap's "enabled" go into fields whose setters write back to the XML. Known child
 * elements of <ldap> become LdapParametersItems. Each <user> element becomes a User held both in
 * Users and in the base child list. CreateUser and RemoveUser update those lists and the XML
 * together.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace TorviVan.ConfigComponents.Securitys
{
    /// <summary>
    /// Class that provaided work with security struct 
    /// </summary>
    public class Securitys : ModelBase
    {
        private bool _ldapEnable;
        /// <summary>
        /// Ldap authorisation flag.
        /// </summary>
        public bool LdapEnable
        {
            get { return _ldapEnable; }
            set
            {
                _ldapEnable = value;
                var ldapElement = _node.Element("ldap");
                // With no <ldap> element, only the field changes and nothing is written to the
                // XML.
                if (ldapElement != null)
                    ldapElement.SetAttributeValue("enabled", value);
            }
        }

        private bool _securityEnable;
        public bool SecurityEnable
        {
            get { return _securityEnable; }
            set
            {
                _securityEnable = value;
                _node.SetAttributeValue("enabled", value);
                // Turning security off also forces LDAP off through the property, so the ldap
                // attribute is updated too. Turning security on does not turn LDAP back on.
                if (!value)
                {
                    LdapEnable = false;
                }
            }
        }

        private bool _https;
        public bool Https
        {
            get { return _https; }
            set
            {
                _https = value;
                // SetAttributeValue adds the attribute if it is missing and writes the bool as
                // "True" or "False".
                _node.SetAttributeValue("https", value);
            }
        }

        private bool _userPasswordsEnable;
        public bool UserPasswordsEnable
        {
            get { return _userPasswordsEnable; }
            // This value is kept only in the field and is never written to the XML.
            set { _userPasswordsEnable = value; }
        }

        /// <summary>
        /// Ldap authorisation parameters collection.
        /// </summary>
        public ObservableCollection<LdapParameterHelper> LdapParametersItems;
        public ObservableCollection<User> Users;

        public Securitys(XElement securitysNode) : base(null)
        {
            _node = securitysNode;
            
            var securityEnableAttr = _node.Attribute("enabled");
            // If the text cannot be parsed, TryParse leaves the field false, so a value like "yes"
            // reads as disabled.
            if (securityEnableAttr == null) _securityEnable = false; else bool.TryParse(securityEnableAttr.Value, out _securityEnable);
            
            var httpsAttr = _node.Attribute("https");
            if (httpsAttr == null) _https = false; else bool.TryParse(httpsAttr.Value, out _https);
            
            var ldapElement = _node.Element("ldap");
            XAttribute ldapEnableAttr = null;
            if (ldapElement != null)
            {
                ldapEnableAttr = ldapElement.Attribute("enabled");
            }
            if (ldapEnableAttr == null) _ldapEnable = false; else bool.TryParse(ldapEnableAttr.Value, out _ldapEnable);

            // This is derived only here and is not recomputed when LdapEnable changes later.
            _userPasswordsEnable = !_ldapEnable;

            LdapParametersInitialization(ldapElement, out LdapParametersItems);

            // Each User receives the base Children collection and a flag that is true when LDAP is
            // off.
            Users = new ObservableCollection<User>(_node.Elements("user").Select(t => new User(t, Children, !_ldapEnable)));
            Add(Users);
        }

        public void CreateUser(ObservableCollection<User> siblings, bool isSecurityEnableFlag)
        {
            // A new user starts with empty name and password attributes.
            var node = new XElement("user", 
                                 new XAttribute("name", string.Empty), 
                                 new XAttribute("password", string.Empty));
            var user = new User(node, siblings, isSecurityEnableFlag);
            Users.Add(user);
            Add(user);
            // The new element is appended to the security node, so it is saved with the document.
            _node.Add(node);
        }

        public void RemoveUser(User user)
        {
            // Remove also takes the user's XML element out of _node.
            Remove(user);
            Users.Remove(user);
        }

        public string GetLdapParameterValue(string name)
        {
            // Names are compared case-sensitively. If no parameter matches, the method returns an
            // empty string instead of null.
            var ldapParam = LdapParametersItems.FirstOrDefault(p => p.Name.Equals(name));
            return ldapParam != null ? ldapParam.ParameterValue : string.Empty;
        }

        private static void LdapParametersInitialization(XElement ldapElement, out ObservableCollection<LdapParameterHelper> ldapParametersItems)
        {
            ldapParametersItems = new ObservableCollection<LdapParameterHelper>();

            // Without an <ldap> element the collection stays empty, so GetLdapParameterValue
            // returns an empty string for every name.
            if (ldapElement == null)
                return;

            //connectionURL
            var connectionURLElement = ldapElement.Element("connectionURL");
            // The five parameters are looked up in a fixed order, and each one is added only if
            // its element exists. Element returns the first match, so a repeated element
            // contributes only once.
            if (connectionURLElement != null)
            {
                ldapParametersItems.Add(new LdapParameterHelper("connectionURL", connectionURLElement.Value, ldapElement));
            }
            var connectionNameElement = ldapElement.Element("connectionName");
            if (connectionNameElement != null)
            {
                ldapParametersItems.Add(new LdapParameterHelper("connectionName", connectionNameElement.Value, ldapElement));
            }
            var connectionPasswordElement = ldapElement.Element("connectionPassword");
            if (connectionPasswordElement != null)
            {
                ldapParametersItems.Add(new LdapParameterHelper("connectionPassword", connectionPasswordElement.Value, ldapElement));
            }

            var userBaseElement = ldapElement.Element("userBase");
            if (userBaseElement != null)
            {
                ldapParametersItems.Add(new LdapParameterHelper("userBase", userBaseElement.Value, ldapElement));
            }
            //userSearch
            var userSearchElement = ldapElement.Element("userSearch");
            if (userSearchElement != null)
            {
                ldapParametersItems.Add(new LdapParameterHelper("userSearch", userSearchElement.Value, ldapElement));
            }
        }
    }
}
