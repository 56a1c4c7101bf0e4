using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Plugins;
using Plugins.SourceCreation;
using VLCLib;
using Vlc.DotNet.Core;
using Vlc.DotNet.Core.Medias;
using Vlc.DotNet.Forms;
using Timer = System.Threading.Timer;
using Interfaces;
using NLog;
using StreamVideo.SourceCreation;
using Plugins.UI;

namespace StreamVideo.UI
{
    /// <summary>
    /// Класс основого окна для плагина контента.
    /// </summary>
    public class MainForm : BasePluginForm
    {
        #region Fields

        /// <summary>
        /// Логгер.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Контрол VLC.
        /// </summary>
        private VlcControl _vlcControl;

        /// <summary>
        /// Ресурс отображаемого видео.
        /// </summary>
        private LocationMedia _locationMedia;

        /// <summary>
        /// Мьютекс синхронизации работы плагина видео изображений.
        /// </summary>
        private Mutex _videoMutex;

        /// <summary>
        /// Путь к загруженному файлу со стрим-видео.
        /// </summary>
        private string _pathToDownloadedFile;

        private string _aspectRatio;
        private string _url;
        private bool _loop = false;
        private StreamVideoSourceMeta.StateType _state = StreamVideoSourceMeta.StateType.initial;

        /// <summary>
        /// Имело место воспроизведение
        /// </summary>
        private bool played = false;

        private System.ComponentModel.IContainer components = null;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Дефолтный конструктор.
        /// </summary>
        public MainForm(Mutex videoMutex)
        {
            // The mutex is shared with the caller and is released here on first playback or on
            // error, never acquired by this form.
            _videoMutex = videoMutex;

            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        private void _vlcControl_EncounteredError(VlcControl sender, VlcEventArgs<EventArgs> e)
        {
            Error("Error in VLC.", null);
        }

        protected override void Error(string message, Exception ex)
        {
            base.Error(message, ex);
            try
            {
                // ReleaseMutex throws when this thread does not own the mutex, for example after
                // it was already released on first playback; that failure is ignored so recovery
                // still proceeds.
                _videoMutex.ReleaseMutex();
            }
            catch { }

            // Recovery builds a fresh VLC control in place of the failed one, in the root panel put
            // back behind the error picture, and starts the stream again, so each player error
            // restarts playback.
            Controls.Add(_rootPanel);
            played = false;
            InitializeVlcControl();
        }

        /// <summary>
        /// Инициализирует контрол VLC, добавляет его на форму, запускает воспроизведение видео.
        /// </summary>
        private void InitializeVlcControl()
        {
            //set VLC parameters
            if (_vlcControl != null) _vlcControl.Dispose();
            _vlcControl = new VlcControl();
            _vlcControl.Dock = DockStyle.Fill;
            // The handler is subscribed on every call, so after repeated error restarts it runs
            // once per restart.
            FormClosing += MainForm_FormClosing;

            //set VLC event handlers
            _vlcControl.EncounteredError += _vlcControl_EncounteredError;
            
            try
            {
                //Set video crop; RgbSize is the far corner of the region
                string cropGeometry = (RgbSize.X - RgbPosition.X) + "x" + (RgbSize.Y - RgbPosition.Y) + "+" + RgbPosition.X + "+" + RgbPosition.Y;

                _vlcControl.SetCropGeometry(cropGeometry);
            }
            catch (Exception ex)
            {
                // A failed crop is only logged, and playback continues uncropped.
                logger.ErrorException("Error setting crop geometry in video plugin.", ex);
            }

            //to play video from URL
            _vlcControl.Playing += _vlcControl_Playing;
            _locationMedia = new LocationMedia(_url);
            _vlcControl.Media = _locationMedia;
            
            _controlWrapper.Controls.Add(_vlcControl);
            if (_state == StreamVideoSourceMeta.StateType.start) _vlcControl.Play();

            // The base OnInited is called directly here, so an error restart reports
            // initialization without running this class's OnInited again.
            base.OnInited(_pathToDownloadedFile);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Stopping and detaching the media before the form closes lets the player shut
                // down while the control still exists; failures during shutdown are ignored.
                _vlcControl.Stop();
                _vlcControl.Media = null;
            }
            catch (Exception) { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Methods

        #region IPlugin

        public override void Init(ISourceMeta source)
        {
            StreamVideoSourceMeta videoSourceMeta = (StreamVideoSourceMeta)source;
            _url = source.ContentURL;
            // A null aspect ratio in the meta keeps the value that was already set.
            if(videoSourceMeta.AspectRatio!=null)
                _aspectRatio = videoSourceMeta.AspectRatio;
            // A stream plays unless autostart is false.
            if (videoSourceMeta.AutoStart != false) _state = StreamVideoSourceMeta.StateType.start;
            base.Init(source);
        }

        /// <summary>
        /// Создает SourceCreator плагина.
        /// </summary>
        /// <returns>SourceCreator плагина.</returns>
        protected override SourceCreator CreateSourceCreator()
        {
            return new StreamVideoSourceCreator();
        }

        /// <summary>
        /// Вызывает процесс обработки после первой инициализации формы плагина.
        /// </summary>
        /// <param name="pathToDownloadedFile">Путь к загруженному контенту.</param>
        protected override void OnInited(string pathToDownloadedFile)
        {
            try
            {
                // The VLC library must be initialized before any VlcControl is created.
                VLCInterop.Init();

                _pathToDownloadedFile = pathToDownloadedFile;
                // InitializeVlcControl runs the base handler itself.
                InitializeVlcControl();
            }
            catch (Exception ex)
            {
                // Any initialization failure goes through Error, which restarts the player.
                Error("Error in initing image.", ex);
            }
        }

        #endregion IPlugin

        private void _vlcControl_Playing(VlcControl sender, VlcEventArgs<EventArgs> e)
        {
            if (!played)
            {
                // Index 0 is the error picture, in front of the root panel (shown when the player
                // was rebuilt after an error), so it is removed once the new player plays.
                if (Controls.Count > 1)
                {
                    Controls.RemoveAt(0);
                }

                try
                {
                    _videoMutex.ReleaseMutex();
                }
                catch { }
                
                try
                {
                    // The detected video size is sent to the shell once, on the first Playing
                    // event, because the played flag blocks later events.
                    MediaSize = _vlcControl.VideoProperties.Size;
                    // The aspect ratio needs the picture's size, known from now on.
                    AspectRatio = _aspectRatio;
                    //установка параметров, обнаруженных в процессе
                    //выполнения (_vlcControl_Playing может выполняться несколько раз)
                    SendSourceChangeCommand(new StreamVideoSourceMeta { MediaSize = MediaSize });
                }
                catch (Exception) { }

                played = true;
            }
        }

        #region Properties

        public string AspectRatio
        {
            get
            {
                return _aspectRatio;
            }
            set
            {
                _aspectRatio = value;
                if (_vlcControl == null) return;
                // "no" stretches the region (the whole picture without one) over the window; otherwise
                // the picture keeps its own shape.
                int width = RgbSize.X - RgbPosition.X, height = RgbSize.Y - RgbPosition.Y;
                if (width <= 0 || height <= 0) { width = MediaSize.Width; height = MediaSize.Height; }
                _vlcControl.VideoProperties.AspectRatio = value == "no" ? StretchedAspectRatio(width, height) : "";
            }
        }

        public virtual string Url
        {
            get
            {
                return _url;
            }
        }

        /// <summary>
        /// Полохение области для рендеринга.
        /// </summary>
        public override Point RgbPosition
        {
            get { return base.RgbPosition; }
            set { base.RgbPosition = value; }
        }

        /// <summary>
        /// Размер области для рендеринга.
        /// </summary>
        public override Point RgbSize
        {
            get { return base.RgbSize; }
            set { base.RgbSize = value; }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion Properties
    }
}
