/*
 * Entry point of the web plugin process. It loads CEF from the cef folder beside the assembly,
 * lets CEF run its own sub-processes from this executable, initializes the runtime and then shows
 * a WebForm wired to a WebProcessCommunicationController. An unhandled exception on the UI thread
 * or any other thread shuts CEF down and kills the process.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Configuration;
using NLog;
using Plugins.ProcessCommunication;
using Web.ProcessCommunication;
using Web.UI;
using Xilium.CefGlue;
using Application = System.Windows.Forms.Application;
using Control = System.Windows.Forms.Control;

namespace Web
{
	public class WebProgram : Program
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Главная точка входа в приложение
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			// Kill sits in finally so the process ends even if Shutdown itself throws.
			Application.ThreadException += (sender, ea) =>
											{
												try
												{
													CefRuntime.Shutdown();
												}
												finally
												{
													System.Diagnostics.Process.GetCurrentProcess().Kill();
												}
											};
			// CatchException routes UI-thread exceptions to the ThreadException handler above
			// instead of the default error dialog.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			AppDomain.CurrentDomain.UnhandledException += (sender, ea) =>
															{
																try
																{
																	CefRuntime.Shutdown();
																}
																finally
																{
																	logger.Error("Error starting plugin.", ea);
																	System.Diagnostics.Process.GetCurrentProcess().Kill();
																}
															};

			// Without arguments the process does nothing and exits; args[0] is passed on to
			// FormInitAndShow.
			if (args.Length > 0)
			{
				try
				{
					string codeBase = Assembly.GetExecutingAssembly().CodeBase;
					string assemblyPath = Path.GetDirectoryName(new Uri(codeBase).LocalPath);

					CefRuntime.Load(Path.Combine(assemblyPath, "cef"));
					var mainArgs = new CefMainArgs(args);
					var app = new WebCefApp();
					// CEF starts its renderer and other sub-processes from this same executable;
					// for those, ExecuteProcess does their work and returns an exit code, while
					// the main browser process gets -1 and continues.
					int exitCode = CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);
					if (exitCode != -1) return;
					string cefPath = Path.Combine(assemblyPath, "cef");
					var logFile = Path.Combine(cefPath, "cef.log");
					// SingleProcess comes from configuration; the log, cache and resources all
					// live under the cef folder.
					var settings = new CefSettings
									{
										SingleProcess = ConfigurationManager.Instance.Configuration.Plugins.Web.SingleProcess,
										MultiThreadedMessageLoop = true,
										LogSeverity = CefLogSeverity.Default,
										LogFile = logFile,
										ResourcesDirPath = cefPath,
										NoSandbox = true,
										CachePath = Path.Combine(cefPath, "cache"),
										IgnoreCertificateErrors = false
									};
					CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);
					FormInitAndShow(new WebForm(), args[0], new WebProcessCommunicationController());
					// Runs after FormInitAndShow returns.
					CefRuntime.Shutdown();
				}
				catch (Exception ex)
				{
					try
					{
						CefRuntime.Shutdown();
					}
					finally
					{
						logger.ErrorException("Error starting plugin.", ex);
						System.Diagnostics.Process.GetCurrentProcess().Kill();
					}
				}
			}
			return;
		}
	}
}
