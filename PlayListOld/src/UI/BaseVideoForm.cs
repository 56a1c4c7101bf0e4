/*
 * Base WinForms host for a video player plugin. It holds the playback settings taken from the
 * source meta (URL, duration, position, state, aspect ratio, loop) in protected fields behind
 * virtual properties that subclasses override to drive a real player. Init copies the meta into
 * those fields before the base runs. Once the form is shown, a background thread reports the
 * position every two seconds, and subclasses call SendMeta once media details are known.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ConvertingTools;
using PlayList.Properties;
using Interfaces;
using System.Threading;

namespace PlayList.UI
{
    public class BaseVideoForm : Plugins.UI.BasePluginForm
    {
        #region Инициализация 
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        private Control _viewFrame = new Control() { BackColor = Color.Black };

        protected bool isDownloaded = false;
        /// <summary>
        /// Started in the Shown handler and aborted in FormClosing; null until the form has been
        /// shown.
        /// </summary>
        protected Thread changePositionThread = null;
        private Thread thread = null;

        public BaseVideoForm()
        {
            InitializeComponent();
            // The position reporter is started on Shown rather than here, so it begins only once
            // the form is on screen.
            this.Shown += new EventHandler(BaseVideoForm_Shown);
        }

        protected override Plugins.SourceCreation.SourceCreator CreateSourceCreator()
        {
            // Supplies the video XML mapping to the plugin form base.
            return new SourceCreation.VideoSourceCreator();
        }

        private void ThreadProc()
        {
            // Abort from FormClosing raises ThreadAbortException, which is caught here so the
            // thread ends quietly.
            try
            {
                while (true)
                {
                    // Positions are reported only while the state is start; initial and stop send
                    // nothing, though the loop keeps polling every two seconds. Each report is a
                    // meta carrying only CurretPlayPosition, read through the overridable
                    // Position, so subclasses can report the player's real time.
                    if (this.State != VideoSourceMeta.StateType.stop && this.State != VideoSourceMeta.StateType.initial)
                    {
                        try
                        {
                            SendSourceChangeCommand(new VideoSourceMeta() { CurretPlayPosition = this.Position });
                        }
                        catch (Exception ex)
                        {
                            // A failed send is logged and the loop carries on, so one lost message
                            // does not stop reporting.
                            logger.ErrorException("Error sending video position.", ex);
                        }
                    }
                    Thread.Sleep(2000);
                }
            }
            catch (ThreadAbortException) { }
        }
        #endregion

        #region Действия с видео

        protected static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        Control videoFrame;

        public override void Init(ISourceMeta source)
        {
            VideoSourceMeta video = (VideoSourceMeta)source;
            _url = video.ContentURL;
            // A zero duration is ignored, keeping whatever _duration already holds.
            if (video.Duration.HasValue && video.Duration.Value != 0)
                _duration = video.Duration.Value;
            if (video.CurretPlayPosition.HasValue)
                _position = video.CurretPlayPosition.Value;
            // AutoStart true overrides any stored State and forces start. Otherwise State is taken
            // when present, and absent fields keep their current values.
            if (video.AutoStart.HasValue && video.AutoStart.Value)
                _state = VideoSourceMeta.StateType.start;
            else if (video.State.HasValue)
                _state = video.State.Value;
            if (video.AspectRatio != null)
                _aspectRatio = video.AspectRatio;
            if (video.Loop.HasValue)
                _loop = video.Loop.Value;
            // The fields are set before base.Init, so anything the base triggers during Init
            // already sees them.
            base.Init(source);
        }

        protected virtual Control CreateVideoFrame()
        {
            return new Control();
        }

        private void BaseVideoForm_Shown(object sender, EventArgs e)
        {
            changePositionThread = new Thread(new ThreadStart(ThreadProc));
            // A background thread does not keep the process alive after the form closes.
            changePositionThread.IsBackground = true;
            changePositionThread.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Flag isDownloaded is set only after the base has finished its own handling.
        /// </summary>
        protected override void OnInited(string pathToDownloadedFile)
        {
            base.OnInited(pathToDownloadedFile);
            isDownloaded = true;
        }


        protected void SendMeta()
        {
            try
            {
                // Only Duration and MediaSize are sent; the other nullable fields stay unset in
                // this message.
                SendSourceChangeCommand(new VideoSourceMeta() { Duration = this.Duration, MediaSize = MediaSize });
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error sending Video meta.", ex);
            }
            // A zero width or height of the RGB area is filled from the media size; for example,
            // RgbSize (0, 0) with 720x576 media becomes (720, 576). These lines write the rgbSize
            // field directly, so the RgbSize setter and its Crop call are bypassed.
            if (RgbSize.X == 0) rgbSize.X = MediaSize.Width;
            if (RgbSize.Y == 0) rgbSize.Y = MediaSize.Height;
            // Reassigning the stored ratio runs the setter, which crops when a video frame exists.
            AspectRatio = _aspectRatio;
            this.SizeChanged += new EventHandler(BaseVideoForm_SizeChanged);

        }
        private void Crop()
        {
            try
            {
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error cropping video.", ex);
            }
        }

        private void BaseVideoForm_SizeChanged(object sender, EventArgs e)
        {
            if (videoFrame != null)
            {
                Crop();
            }
        }
        #endregion

        #region свойства

        protected string _url;
        public virtual bool IsLoop
        {
            get { return _loop; }
            set { _loop = value; }
        }

        protected string _aspectRatio;
        public virtual string AspectRatio
        {
            get
            {
                return _aspectRatio;
            }
            set
            {
                _aspectRatio = value;
                // Crop runs only once videoFrame is set.
                if (videoFrame != null)
                {
                    Crop();
                }
            }
        }
        protected int _duration;
        /// <summary>
        /// Продолжительность видео
        /// </summary>
        public virtual int Duration
        {
            get
            {
                return _duration;
            }
        }

        protected int _position;
        public virtual int Position
        {
            get { return _position; }
            set { _position = value; }
        }

        protected VideoSourceMeta.StateType _state;
        public virtual VideoSourceMeta.StateType State
        {
            get
            {
                return _state;
            }
            set { _state = value; }
        }

        public virtual string Url { get { return _url; } }

        public override Point RgbPosition
        {
            get
            {
                return base.RgbPosition;
            }
            set
            {
                // The base stores the new position first, so Crop sees the updated value.
                base.RgbPosition = value;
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

        protected bool isInited = false;

        protected bool _loop = false;

        /// <summary>
        /// Stops the timer and aborts the worker threads; only threads running or sleeping are
        /// aborted (the reporter's Background flag masked off), and errors while aborting are
        /// ignored so closing always proceeds.
        /// </summary>
        private void BaseVideoForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
            }
            try
            {
                if (thread != null && (thread.ThreadState == ThreadState.Running || thread.ThreadState == ThreadState.WaitSleepJoin))
                {
                    thread.Abort();
                }

            }
            catch (Exception ex)
            {

            }
            try
            {
                if (changePositionThread != null && ((changePositionThread.ThreadState & ~ThreadState.Background) == ThreadState.Running || (changePositionThread.ThreadState & ~ThreadState.Background) == ThreadState.WaitSleepJoin))
                {
                    changePositionThread.Abort();
                }

            }
            catch (Exception ex)
            {

            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BaseVideoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "BaseVideoForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BaseVideoForm_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
