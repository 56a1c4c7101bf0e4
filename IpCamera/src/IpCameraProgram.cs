/*
 * Process entry point for the camera window. It creates a named mutex, which other processes can
 * open by the same name, and hands it to the form. It shows the form only when a command-line
 * argument is given. It then shuts down the VLC interop and releases the mutex, ignoring failures
 * of either.
 */
using System;
using NLog;
using System.Threading;
using IpCamera.UI;
using Plugins.ProcessCommunication;

namespace IpCamera
{
	public class IpCameraProgram : Program
	{
		private static Mutex videoMutex;

		[STAThread]
		public static void Main(String[] args)
		{
			try
			{
				videoMutex = new Mutex(false, "VIDDSYNC.VIDEOMutex");
				try
				{
					// Without arguments nothing is shown, but the VLC close and the mutex release
					// still run.
					if (args.Length > 0)
					{
						FormInitAndShow(new MainForm(videoMutex), args [0],
							new ProcessCommunication.IpCameraProcessCommunicationController());
					}
					try
					{
						VLCLib.VLCInterop.Close();
					}
					catch (Exception)
					{
					}
				}
				finally
				{
					try
					{
						videoMutex.ReleaseMutex();
					}
					catch
					{
					}
				}
			}
			catch (Exception ex)
			{
				logger.ErrorException("Error starting stream-video plugin.", ex);
			}
		}

		static Logger logger = LogManager.GetCurrentClassLogger();
	}
}
