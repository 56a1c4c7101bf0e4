/*
 * WCF-hosted controller that lets another process change a running camera source. A single
 * instance serves all calls, one at a time.
 */
using System;
using Plugins.ProcessCommunication;
using System.ServiceModel;
using Interfaces;
using IpCamera.UI;
using IpCamera.SourceCreation;
using Plugins.SourceCreation;

namespace IpCamera.ProcessCommunication
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
	public class IpCameraProcessCommunicationController : PluginProcessCommunicateController
	{
		protected override Interfaces.ISourceCreator CreateSourceCreator ()
		{
			return new IpCameraSourceCreator ();
		}

		protected override void SourceChange(Interfaces.ISourceMeta sourceMeta)
		{
			base.SourceChange (sourceMeta);
			// Both casts assume the camera meta type and MainForm; any other type throws
			// InvalidCastException.
			var videoSourceMeta = (IpCameraSourceMeta)sourceMeta;
			var videoForm = (MainForm)form;

			// The aspect ratio is applied only while the form reports no error, and a null ratio
			// keeps the current one.
			if (!videoForm.WasError())
			{
				if(videoSourceMeta.AspectRatio != null)
					videoForm.AspectRatio = videoSourceMeta.AspectRatio;
			}
		}
	}
}
