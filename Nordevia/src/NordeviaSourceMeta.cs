/*
 * Serializable source metadata adding an input number and mute flag; it never asks for a download.
 */
using System.Runtime.Serialization;
using Plugins;

namespace Nordevia
{
	[DataContract]
	public class NordeviaSourceMeta : SourceMeta
	{
		public override bool PluginNeedDownload()
		{
			return false;
		}

        [DataMember]
        public int InputId { get; set; }

        [DataMember]
        public bool Mute { get; set; }
	}
}
