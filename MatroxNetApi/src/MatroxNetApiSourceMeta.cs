namespace MatroxNetApi
{
    using System.Runtime.Serialization;

    using Plugins;

    /// <summary>
    /// The matrox net api source meta.
    /// </summary>
    [DataContract]
    public class MatroxNetApiSourceMeta : SourceMeta
    {
        /// <summary>
        /// The input id.
        /// </summary>
        private int inputId;

        /// <summary>
        /// The input name.
        /// </summary>
        private string inputName;

        /// <summary>
        /// Pluginneeddownloads this instance.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool PluginNeedDownload()
        {
            // Always false for these sources.
            return false;
        }

        /// <summary>
        /// Gets or sets the input id.
        /// </summary>
        /// <value>
        /// The input id.
        /// </value>
        [DataMember]
        public int InputId
        {
            // Stays 0 when "inputID" was missing or not numeric.
            get => this.inputId;
            set => this.inputId = value;
        }

        /// <summary>
        /// Gets or sets the input name.
        /// </summary>
        /// <value>
        /// The input name.
        /// </value>
        [DataMember]
        public string InputName
        {
            get => this.inputName;
            set => this.inputName = value;
        }
    }
}
