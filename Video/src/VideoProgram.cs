/*
 * Entry point of the video process. It opens a named mutex, runs one VLC window on its first
 * argument, shuts VLC down, and finally releases the mutex. Any exception in this startup and
 * shutdown is logged.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.ServiceModel;

using Vlc.DotNet.Core;
using Vlc.DotNet.Core.Interops.Signatures.LibVlc.MediaListPlayer;

using NLog;

using Plugins.ProcessCommunication;

using Interfaces;

using Video.UI;
using Video.ProcessCommunication;
using Video.UI.VLCImpl;
using VLCLib;

namespace Video
{
    public class VideoProgram : Program
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private static Mutex videoMutex;

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // The mutex is not owned at creation, and VLCForm.OnInited takes it later. Because
                // every process uses the same name, they all share one lock.
                videoMutex = new Mutex(false, "VIDDSYNC.VIDEOMutex");

                try
                {
                    // With no argument, no window is shown and the process goes straight to
                    // cleanup.
                    if (args.Length > 0)
                    {
                        FormInitAndShow(new VLCForm(videoMutex), args[0], new VideoProcessCommunicationController());
                    }
                    try
                    {
                        VLCInterop.Close();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                finally
                {
                    try
                    {
                        // This throws if this thread does not own the mutex, for example after
                        // playback already released it, and that is ignored.
                        videoMutex.ReleaseMutex();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error starting VLC video plugin.", ex);
            }
        }
    }
}
