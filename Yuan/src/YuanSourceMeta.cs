/*
 * Carries the input number and volume as serializable strings, which MainForm parses.
 * PluginNeedDownload reports that no download is needed.
 */
using System.Runtime.Serialization;
using Plugins;

namespace Yuan
{
  [DataContract]
  public class YuanSourceMeta : SourceMeta
  {
    private string _inputId;
    private string _volume;

    public override bool PluginNeedDownload()
    {
      return false;
    }

    [DataMember]
    public string InputId { get { return _inputId; } set { _inputId = value ; } }
    [DataMember]
    public string Volume { get { return _volume; } set { _volume = value; } }
  }
}
