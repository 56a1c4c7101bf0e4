/*
 * Entry point of the video player process. It opens the named mutex shared by the VLCForm of every
 * process started from this program, shows one VLCForm for the source given as the first argument,
 * then shuts VLC down.
 */
using System;
using Plugins.ProcessCommunication;
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using PlayList.ProcessCommunication;
using PlayList.UI;
using NLog;
using VLCLib;
using PlayList.UI.VLCImpl;


namespace PlayList
{
    public class VideoProgram : Program
    {
        private static Mutex videoMutex;

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Not initially owned; VLCForm takes it while loading media.
                videoMutex = new System.Threading.Mutex(false, "VIDDSYNC.VIDEOMutex");
                try
                {
                    // With no arguments, no form is shown and the process just cleans up.
                    if (args.Length > 0) FormInitAndShow(new UI.VLCImpl.VLCForm(videoMutex), args[0], new VideoProcessCommunicationController());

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
                        // Releases the mutex in case this thread still holds it; when it does not,
                        // the throw is ignored.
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

        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

    }
}
