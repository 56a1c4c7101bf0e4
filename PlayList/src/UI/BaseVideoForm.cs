/*
 * Base form for a video source window. Init copies the playlist meta into protected fields, and
 * OnInited creates the video frame through the virtual CreateVideoFrame. Once the form is shown, a
 * background thread reports the play position to the host every two seconds. SendMeta reports
 * duration and media size, fills a zero crop size from the media size and applies the aspect
 * ratio. After that, resizes and changes to RgbPosition, RgbSize or AspectRatio re-run Crop on a
 * VlcControl frame. Closing the form aborts the reporting thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using Persistence.XSD;
using System.Drawing;
using Plugins.UI;
using Plugins.ProcessCommunication;
using Vlc.DotNet.Forms;


namespace PlayList.UI
{
    public class BaseVideoForm : BasePluginForm
    {
        #region Fields

        private Control videoFrame;
        private Control _viewFrame = new Control { BackColor = Color.Black };
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        protected string _aspectRatio;
        protected int _duration;
        protected int _position;
        protected PlaylistSourceMeta.StateType _state;
        protected String _url;

        public bool Played = false;

        #endregion

        #region Declarations of Variables..
        protected bool isDownloaded = false;
        protected Thread changePositionThread = null;
        private Thread thread = null;
        #endregion

        private IContainer components = null;

        public BaseVideoForm()
        {
            InitializeComponent();
            Shown += BaseVideoForm_Shown;

        }

        protected override Plugins.SourceCreation.SourceCreator CreateSourceCreator()
        {
            return new PlayList.SourceCreation.VideoSourceCreator();
        }

        /// <summary>
        /// Loops until aborted, sending one position report per pass and then sleeping two seconds.
        /// While Played is false it sends 0. While Played is true it sends Position, unless State
        /// is initial or stop, in which case nothing is sent that pass.
        /// </summary>
        private void ThreadProc()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        if (State != PlaylistSourceMeta.StateType.initial && State != PlaylistSourceMeta.StateType.stop && Played)
                            SendSourceChangeCommand(new PlaylistSourceMeta { CurretPlayPosition = Position });

                        if (!Played)
                            SendSourceChangeCommand(new PlaylistSourceMeta { CurretPlayPosition = 0 });
                    }
                    catch (Exception ex)
                    {
                        // A failed send, e.g. without a link to the host, is logged and the loop goes on.
                        logger.ErrorException("Error sending video position.", ex);
                    }

                    Thread.Sleep(2000);//Отправка каждые двe секунды
                }
			}
            catch(ThreadAbortException)
            {
                
            }
            
        }

        
        #region Implementation
        public override void Init(ISourceMeta source)
        {

            // Throws InvalidCastException for any other ISourceMeta.
            var meta = (PlaylistSourceMeta)source;

            _url = meta.ContentURL;
            // A missing or zero duration keeps the current _duration, which starts at 0.
            if (meta.Duration.HasValue && meta.Duration.Value != 0)
                _duration = meta.Duration.Value;
            if (meta.CurretPlayPosition.HasValue)
                _position = meta.CurretPlayPosition.Value;
            // AutoStart true forces start and ignores any stored State. Otherwise a stored State
            // is used, and with neither, _state keeps its default.
            if (meta.AutoStart == true) _state = PlaylistSourceMeta.StateType.start;
            else if (meta.State.HasValue)
                _state = meta.State.Value;
            if (meta.AspectRatio != null)
                _aspectRatio = meta.AspectRatio;
            if (meta.Loop.HasValue)
                _loop = meta.Loop.Value;
            base.Init(source);
        }


        /// <summary>
        /// The default plain Control is never cropped, because Crop acts only on a VlcControl.
        /// Override this to supply the player control.
        /// </summary>
        protected virtual Control CreateVideoFrame()
        {
            return new Control();
        }


        void BaseVideoForm_Shown(object sender, EventArgs e)
        {

            changePositionThread = new Thread(ThreadProc);
            // A background thread lets the process exit even while this loop is sleeping.
            changePositionThread.IsBackground = true;
            changePositionThread.Start();
           
            
        }
        #endregion

        #region Override Form

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnInited(string pathToDownloadedFile)
        {
            base.OnInited(pathToDownloadedFile);
            // Until this line runs, videoFrame is null. AspectRatio and SizeChanged then skip
            // Crop, and the RgbPosition and RgbSize setters reach Crop only to return early.
            videoFrame = CreateVideoFrame();
            isDownloaded = true;
        }

        #endregion

        #region Metods


        protected void SendMeta()
        {
            try
            {
                // A failed send is logged, and the size defaults below still apply.
                SendSourceChangeCommand(new PlaylistSourceMeta { Duration = Duration, MediaSize = MediaSize });
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error sending Video meta.", ex);
            }
            // A zero crop extent means the whole picture: with MediaSize 1920x1080 and RgbSize
            // (0,0), rgbSize becomes (1920,1080). The field is written instead of the RgbSize
            // property, whose setter would run Crop each time.
            if (RgbSize.X == 0)
                rgbSize.X = MediaSize.Width;
            if (RgbSize.Y == 0)
                rgbSize.Y = MediaSize.Height;
            // Re-assigning the stored ratio runs Crop once with the completed size, if the frame
            // exists.
            AspectRatio = _aspectRatio;
            // Each call adds the handler again, so after a second SendMeta every resize crops
            // twice.
            this.SizeChanged += BaseVideoForm_SizeChanged;
        }


        /// <summary>
        /// Shows the region from RgbPosition to the far corner RgbSize. Without aspect the region
        /// is stretched over the frame; VLC takes that shape for the whole picture, so the frame's
        /// shape is scaled by the picture's and the region's.
        /// </summary>
        private void Crop()
        {
            try
            {
                var player = videoFrame as VlcControl;
                if (player == null) return;
                // Example: RgbPosition (100,50) and RgbSize (740,530) give width 640, height 480
                // and the geometry "640x480+100+50".
                int width = RgbSize.X - RgbPosition.X, height = RgbSize.Y - RgbPosition.Y;
                player.SetCropGeometry(width + "x" + height + "+" + RgbPosition.X + "+" + RgbPosition.Y);
                // Only the ratio "no" stretches the region. Any other value clears VLC's forced
                // ratio with an empty string.
                player.VideoProperties.AspectRatio = _aspectRatio == "no" ? StretchedAspectRatio(width, height) : "";
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error cropping video.", ex);
            }
        }

        void BaseVideoForm_SizeChanged(object sender, EventArgs e)
        {
            if (videoFrame != null)
            {
                Crop();
            }
        }
        #endregion

        #region Properties
        public virtual bool IsLoop
        {
            get
            {
                return _loop;
            }
            set
            {
                _loop = value;
            }
        }


        public virtual void GoNext(bool goNext)
        {

        }

        public virtual void GoPrevious(bool goPrevious)
        {

        }

        public virtual String AspectRatio
        {
            get
            {
                return _aspectRatio;
            }
            set
            {
                _aspectRatio = value;
                // The value is stored even when no frame exists yet, and SendMeta re-applies it
                // later.
                if (videoFrame != null)
                {
                    Crop();
                }
            }
        }

        public virtual int Duration
        {
            get
            {
                return _duration;
            }
        }

        public virtual int Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        public virtual PlaylistSourceMeta.StateType State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }


        public virtual String Url
        {
            get
            {
                return _url;

            }
        }


        public override Point RgbPosition
        {
            get
            {
                return base.RgbPosition;
            }
            set
            {
                base.RgbPosition = value;
                // Safe to set before the frame exists, because Crop returns when videoFrame is not
                // a VlcControl.
                Crop();
            }
        }


        public override Point RgbSize
        {
            get
            {
                return base.RgbSize;
            }
            set
            {
                base.RgbSize = value;
                Crop();
            }
        }
        #endregion

        private void BaseVideoForm_FormClosing(object sender, FormClosingEventArgs e)
        {

            if (timer != null) timer.Stop();
            try
            {
                if (thread != null && (thread.ThreadState == System.Threading.ThreadState.Running || thread.ThreadState == System.Threading.ThreadState.WaitSleepJoin))
                {
                    thread.Abort();
                }
            }
            catch (Exception ex) { }
            try
            {
                // Abort raises ThreadAbortException inside ThreadProc, which catches it so the
                // thread ends quietly. The state of this background thread carries the Background
                // flag, which is masked off.
                if (changePositionThread != null && ((changePositionThread.ThreadState & ~System.Threading.ThreadState.Background) == System.Threading.ThreadState.Running || (changePositionThread.ThreadState & ~System.Threading.ThreadState.Background) == System.Threading.ThreadState.WaitSleepJoin))
                {
                    changePositionThread.Abort();
                }
            }
            catch (Exception ex) { }

        }

        #region PrivateVariables

        /// <summary>
        /// Shared by every form instance, and also used from the reporting thread.
        /// </summary>
        protected static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        protected bool isInited = false;
        protected bool _loop = false;

        #endregion

        /// <summary>
        /// Hooks FormClosing, which stops the reporting thread.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Video
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "BaseVideoForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BaseVideoForm_FormClosing);
            this.ResumeLayout(false);

        }
    }
}
