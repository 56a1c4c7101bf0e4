/*
 * Serves as the plugin process's WCF controller. It supplies the Yuan source creator and, after
 * the base class handles a source change, pushes the new volume and aspect-ratio setting onto the
 * capture form.
 */
using System.ServiceModel;
using Interfaces;
using Plugins.ProcessCommunication;

namespace Yuan.ProcessCommunication
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
    ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
  public class YuanProcessCommunicationController : PluginProcessCommunicateController
  {
    protected override ISourceCreator CreateSourceCreator()
    {
      return new SourceCreation.YuanSourceCreator();
    }

    protected override void SourceChange(ISourceMeta sourceMeta)
    {
      base.SourceChange(sourceMeta);
      
      var source = (YuanSourceMeta) sourceMeta;
      var mainForm = (UI.MainForm) form;
      mainForm.SetVolume(source.Volume);
      if (source.AspectRatio != null)
      {
        // Any value other than "no" turns aspect ratio on; the form rebuilds the capture device
        // only if the flag actually changes.
        mainForm.AspectRatio = !source.AspectRatio.Equals("no");
      }
    }
  }
}
