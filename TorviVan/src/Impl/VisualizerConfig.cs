/*
 * Loads the visualizer's Configuration.xml into a VisualizerConfiguration model, or
 * GetDefaultConfig builds a default model with a fresh document. Either way Document and
 * Configuration stay in step, so Save writes the model's XML. Visualizer is not one of
 * AbstractConfig's fixed-folder types, so Save resolves a null path through FilePath.
 */
namespace TorviVan.Impl
{
    using System;
    using System.Xml.Linq;

    using ConfigComponents.Visualizer;

    /// <summary>
    /// <value>VisualizerConfig</value> class.
    /// </summary>
    public class VisualizerConfig : AbstractConfig
    {
        private VisualizerConfiguration _configuration;

        /// <summary>
        /// Gets or sets configs of plugins
        /// </summary>
        public VisualizerConfiguration Configuration
        {
            get => _configuration;

            private set => _configuration = value;
        }

        /// <summary>
        /// New instance <value><see cref="VisualizerConfig"/></value>VisualizerConfig object.
        /// </summary>
        /// <param name="configInfo">Custom path of the file with the configuration.</param>
        public VisualizerConfig(ConfigInfo configInfo = null)
        {
            this.Type = ConfigType.Visualizer;

            // The default file sits directly in the current directory, with no subfolder.
            this.ConfigInfo = configInfo ?? new ConfigInfo
                                                {
                                                    Path =
                                                        Environment.CurrentDirectory
                                                        + "\\Configuration.xml"
                                                };
        }

        /// <inheritdoc />
        public override string DirectoryName
        {
            get { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public override string FileName
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Initializing of <value><see cref="VisualizerConfig"/></value>VisualizerConfig object.
        /// </summary>
        /// <returns><value>bool</value>true or false</returns>
        public override bool Initialize()
        {
            try
            {
                // Recorded before loading, so Save() without a path targets this file even if
                // Initialize fails.
                this.FilePath = this.ConfigInfo.Path;
                this.Document = XDocument.Load(this.ConfigInfo.Path);
                // The model wraps Document.Root, so edits to Configuration flow into Document.
                this.Configuration = new VisualizerConfiguration(this.Document.Root);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Initialize <value>VisualizerConfig</value><see cref="VisualizerConfig"/> object.
        /// </summary>
        /// <returns><value>bool</value>true or false.</returns>
        public bool GetDefaultConfig()
        {
            try
            {
                // FilePath is not set here; Save() without a path relies on an earlier Initialize
                // having set it, otherwise pass a path.
                this.Configuration = new VisualizerConfiguration();

                // The document is built from the model's own element, so both describe the same
                // XML afterwards.
                this.Document = new XDocument(this.Configuration.Node);
                return true;
            }
            catch (Exception)
            {
                // Any exception while building the default model or document is reported as false.
                return false;
            }
        }
    }
}
