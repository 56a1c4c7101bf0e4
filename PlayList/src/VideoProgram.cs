using System;
using Plugins.ProcessCommunication;
using PlayList.UI.VLCImpl;
using System.Threading;
using System.Windows.Forms;
using NLog;
using PlayList.ProcessCommunication;

namespace PlayList
{
    /// <summary>
    /// Основной класс визуализатора, который запускается в отдельном процессе.
    /// </summary>
    public class VideoProgram : Program
    {
        /// <summary>
        /// Указывает, что запущен данный визуализатор.
        /// </summary>
        private static Mutex videoMutex;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Точка входа в процесс видеопрезентации с плэй листом.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Named system-wide mutex shared by all video plugin processes; it is created
                // without being owned, and the form receives it.
                videoMutex = new System.Threading.Mutex(false, "VIDDSYNC.VIDEOMutex");

                try
                {
                    // Without a first argument no form is shown and the process goes straight to
                    // cleanup.
                    if (args.Length > 0)
                    {
                        FormInitAndShow(new VLCForm(videoMutex), args[0], new VideoProcessCommunicationController());
                    }

                    try
                    {
                        // VLC interop is closed after the form loop ends; errors here are ignored
                        // so the mutex release still runs.
                        VLCLib.VLCInterop.Close();
                    }
                    catch (Exception ex) { }

                }
                finally
                {
                    // release the mutex, just in case...
                    try
                    {
                        // ReleaseMutex throws if this thread does not own the mutex, which is why
                        // the call is wrapped and ignored.
                        videoMutex.ReleaseMutex();
                    }
                    catch { }
                }
            }
            catch (Exception e)
            {
                logger.ErrorException("Error starting VLC video plugin.", e);
            }
        }
    }
}
