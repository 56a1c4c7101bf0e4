/*
 * Loads the server security file into a Securitys tree and pushes its settings out through
 * TomcatConfigWriter. Construction only fixes the path, which is <current
 * directory>\security\security.xml unless a ConfigInfo is given. Initialize must succeed before
 * Securitys can be used. TuneTomcat then reads that tree and writes the users, realm, HTTPS and
 * security switch in turn.
 */
namespace TorviVan.Impl
{
    using System.Xml.Linq;

    using Tools;

    /// <summary>
    /// <value>SecuritysConfig</value> class.
    /// SecuritysConfig.
    /// </summary>
    public class ServerSecuritysConfig : AbstractConfig
    {
        private ConfigComponents.Securitys.Securitys _securitys;
        
        /// <summary>
        /// Gets or sets<value><see cref="Securitys"/></value>Securitys.[Read Only]
        /// </summary>
        public ConfigComponents.Securitys.Securitys Securitys
        {
            get => this._securitys;
            
            private set => this._securitys = value;
        }

        /// <inheritdoc />
        public sealed override string DirectoryName => "\\security";

        /// <inheritdoc />
        public sealed override string FileName => "\\security.xml";

        /// <summary>
        /// New instance <value><see cref="ServerSecuritysConfig"/></value>SecuritysConfig object.
        /// </summary>
        public ServerSecuritysConfig()
        {
            this.Type = ConfigType.ServerSecuritys;
            // A call with no arguments binds to this parameterless constructor rather than to the
            // optional-parameter one; both give the same default path.
            this.ConfigInfo = new ConfigInfo { Path = System.Environment.CurrentDirectory + this.DirectoryName + this.FileName };
        }

        /// <summary>
        /// New instance <value><see cref="ServerSecuritysConfig"/></value>SecuritysConfig object.
        /// </summary>
        /// <param name="configInfo">Custom path of the file with the configuration.</param>
        public ServerSecuritysConfig(ConfigInfo configInfo = null)
        {
            this.Type = ConfigType.ServerSecuritys;
            // A null ConfigInfo falls back to the same default, and a supplied one is kept as
            // given; Save() without a path still uses the fixed security folder, because Type is
            // ServerSecuritys.
            this.ConfigInfo = configInfo ?? new ConfigInfo { Path = System.Environment.CurrentDirectory + this.DirectoryName + this.FileName };
        }

        /// <summary>
        /// Initializing of <value><see cref="ServerSecuritysConfig"/></value>SecuritysConfig object.
        /// </summary>
        /// <returns><value>bool</value>true or false</returns>
        public override bool Initialize()
        {
            try
            {
                // FilePath is set before loading, so it keeps the new path even when the load
                // fails.
                this.FilePath = this.ConfigInfo.Path;
                this.Document = XDocument.Load(this.ConfigInfo.Path);
                
                // Document.Root is handed to the model, so edits made through Securitys change
                // Document and are written by Save.
                this.Securitys = new ConfigComponents.Securitys.Securitys(this.Document.Root);

                return true;
            }
            catch
            {
                // A missing file, malformed XML or a failing Securitys constructor all end here as
                // false.
                return false;
            }
        }
        /// <summary>
        /// Configures the web server to authenticate users
        /// </summary>
        /// <returns><value>bool</value>true or false.</returns>
        public bool TuneTomcat()
        {
            // Needs a successful Initialize first; if Securitys is null, the first property read
            // below throws.
            var success = true;

            var users = new System.Collections.Generic.Dictionary<string, string>();

            // Local users are collected only when security is on and LDAP is off; otherwise an
            // empty map is written.
            if (this.Securitys.SecurityEnable && !this.Securitys.LdapEnable)
            {
                foreach (ConfigComponents.Securitys.User user in this.Securitys.Children)
                {
                    // Every child is cast to User, and Dictionary.Add throws on a duplicate or
                    // null name; this method catches neither exception.
                    users.Add(user.Name, user.Password);
                }
            }

            // &= does not short-circuit, so all four writers run even after one fails, and the
            // result is true only if every one succeeds.
            success &= TomcatConfigWriter.WriteUsers(users);
            // The realm parameters are written whatever the LDAP switch is set to.
            success &= TomcatConfigWriter.WriteRealm(
                this.Securitys.GetLdapParameterValue("connectionURL"),
                this.Securitys.GetLdapParameterValue("connectionName"),
                this.Securitys.GetLdapParameterValue("connectionPassword"),
                this.Securitys.GetLdapParameterValue("userBase"),
                this.Securitys.GetLdapParameterValue("userSearch"));
            success &= TomcatConfigWriter.WriteHttps(this.Securitys.Https);
            success &= TomcatConfigWriter.WriteSecurity(this.Securitys.SecurityEnable);

            return success;
        }
    }
}
