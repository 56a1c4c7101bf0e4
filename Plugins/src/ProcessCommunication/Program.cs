using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using NetTools;
using NLog;
using Plugins.UI;

namespace Plugins.ProcessCommunication {
	/// <summary>
	/// Base of every plugin exe's program: the exe is started with a GUID, hosts its controller at
	/// Address + GUID and shows the form until the main process goes away.
	/// </summary>
	public class Program {
		protected static readonly string Address = "net.pipe://localhost/visualizer/plugin_";

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The binding both ends of a plugin channel use; previews travel as byte arrays.
		/// </summary>
		internal static NetTcpBinding CreateBinding() {
			return new NetTcpBinding(SecurityMode.None) {
				ReaderQuotas = { MaxStringContentLength = 300000, MaxArrayLength = 100000000 },
				MaxReceivedMessageSize = 100000000
			};
		}

		public static void FormInitAndShow(Form form, string guid, PluginProcessCommunicateController controller) {
			var pluginForm = form as BasePluginForm;
			if (pluginForm != null) {
				Application.ThreadException += pluginForm.Application_ThreadException;
				// Parked off-screen until Init has placed it.
				pluginForm.HideForm();
			}
			controller.SetForm(form);

			ServiceHost host = null;
			form.Shown += (sender, args) => new Thread(() => {
				try {
					host = new ServiceHost(controller);
					host.AddServiceEndpoint(typeof(PluginProcessContract), CreateBinding(), LocalEndpoint.Address(Address + guid));
					host.Open();
					PingMainProcess(form);
				} catch (Exception ex) {
					Logger.ErrorException("Plugin process communication failed.", ex);
					CloseApp(form);
				}
			}) { IsBackground = true }.Start();

			Application.Run(form);

			try {
				if (host != null) host.Abort();
			} catch {
			}
		}

		/// <summary>
		/// Pings the main process every 2 s and returns when it no longer answers.
		/// </summary>
		private static void PingMainProcess(Form form) {
			try {
				var mainProcessPing = ChannelFactory<IMainProcessPing>.CreateChannel(new NetTcpBinding(SecurityMode.None),
					new EndpointAddress(LocalEndpoint.Address("net.pipe://localhost/visualizer/mainprocessping")));
				while (true) {
					mainProcessPing.Ping();
					Thread.Sleep(2000);
				}
			} catch (Exception) {
				CloseApp(form);
			}
		}

		private static void CloseApp(Form form) {
			try {
				form.Invoke(new Action(Application.Exit));
			} catch {
				Process.GetCurrentProcess().Kill();
			}
		}
	}
}
