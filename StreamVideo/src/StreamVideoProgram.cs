/*
 * Starts the stream-video plugin process. It creates a named mutex and shows the main form only
 * when the shell passes an argument. It then closes VLC and releases the mutex, whatever happened.
 * The form also gets the mutex and releases it when playback starts or fails, so each release is
 * wrapped in its own catch.
 */
using NLog;
using Plugins.ProcessCommunication;
using VLCLib;
using System.Threading;
using StreamVideo.UI;
using StreamVideo.ProcessCommunication;

namespace StreamVideo
{
    /// <summary>
    /// Запускаемый класс програмы работы плагина со стрим-видео.
    /// </summary>
    public class StreamVideoProgram : Program
    {
        #region Fields

        /// <summary>
        /// Логгер.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private static Mutex videoMutex;

        #endregion

        #region Methods

        /// <summary>
        /// Стартовый метод формы плагина ВидеоПоток.
        /// </summary>
        [System.STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // The mutex is created without taking ownership, and processes that open the same
                // name share it.
                videoMutex = new Mutex(false, "VIDDSYNC.VIDEOMutex");

                try
                {
                    //если оболочка уже запущена, под отладчиком args.Length==0
                    if (args.Length > 0)
                    {
                        FormInitAndShow(new MainForm(videoMutex), args[0], new StreamVideoProcessCommunicationController());
                    }

                    try
                    {
                        VLCInterop.Close();
                    }
                    catch (System.Exception ex)
                    {
                    }
                }
                finally
                {
                    try
                    {
                        videoMutex.ReleaseMutex();
                    }
                    catch { }
                }
            }
            catch (System.Exception ex)
            {
                // A failure in setup or in the form is logged here and does not escape Main.
                logger.ErrorException("Error starting stream-video plugin.", ex);
            }
        }

        #endregion
    }
}
