/*
 * Applies source changes sent to the web plugin process to the running WebForm, and supplies a
 * WebSourceCreator for building source metadata. The service behavior keeps one controller
 * instance and handles one call at a time.
 */
using System.ServiceModel;
using Interfaces;
using Plugins.ProcessCommunication;
using Web.SourceCreation;

namespace Web.ProcessCommunication
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
	public class WebProcessCommunicationController : PluginProcessCommunicateController
	{
		protected override ISourceCreator CreateSourceCreator()
		{
			return new WebSourceCreator();
		}

		protected override void SourceChange(ISourceMeta sourceMeta)
		{
			base.SourceChange(sourceMeta);

			// Only values set in the incoming meta are applied; a null zoom, scroll position,
			// timer interval or flag leaves the form's current value unchanged.
			WebSourceMeta webSourceMeta = (WebSourceMeta)sourceMeta;
			var form = (Web.UI.WebForm)this.form;
			if (webSourceMeta.CurrentZoom != null)
			{
				form.Zoom = (float)webSourceMeta.CurrentZoom;
			}

			if (webSourceMeta.ScrollPosition1 != null)
			{
				form.ScrollPosition = webSourceMeta.ScrollPosition1;
			}
			if (webSourceMeta.WebTimerInterval.HasValue)
			{
				form.WebTimerInterval = webSourceMeta.WebTimerInterval.Value;
			}
			if (webSourceMeta.WebTimerFlag.HasValue)
			{
				form.WebTimerFlag = webSourceMeta.WebTimerFlag.Value;
			}
		}
	}
}
