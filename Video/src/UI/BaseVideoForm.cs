/*
 * Holds the common state of a video window: URL, duration, position in seconds, play state, aspect
 * ratio and looping. Init fills this state from the source meta, and virtual properties expose it
 * so a player subclass can act on each change. When the form is first shown, a background thread
 * starts sending the position through SendSourceChangeCommand every two seconds. OnInited gets the
 * player control from CreateVideoFrame. SendMeta reports duration and media size, fills in an
 * unset crop size and turns on recropping when the window resizes. Crop only acts when that frame
 * is a VlcControl.
 */
using System;
using System.Windows.Forms;
using System.ServiceModel;
using System.Threading;
using System.ComponentModel;
using System.Drawing;

using Plugins.UI;
using Plugins.SourceCreation;

using Interfaces;

using NLog;

using Video.SourceCreation;

using Vlc.DotNet.Forms;

namespace Video.UI
{
    public class BaseVideoForm : BasePluginForm
    {
        /// <summary>
        /// The logger is static and protected, so every subclass shares this one instance.
        /// </summary>
        protected static Logger logger = LogManager.GetCurrentClassLogger();

        private Control videoFrame;
        private IContainer components = null;

        private Control _viewFrame = new Control{BackColor = Color.Black};

        /// <summary>
        /// Crop passes an empty aspect ratio to VLC for any value other than "no", null included.
        /// </summary>
        protected string _aspectRatio;
        protected int _duration;
        /// <summary>
        /// The position is in whole seconds, and VLCForm converts it with TimeSpan.FromSeconds.
        /// </summary>
        protected int _position;
        /// <summary>
        /// The default is initial, the enum's zero value, until Init or a State set changes it.
        /// </summary>
        protected VideoSourceMeta.StateType _state;
        protected string _url;
        protected bool isDownloaded = false;

        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        private Thread changePositionThread = null;
        private Thread thread = null;

        protected bool isInited = false;

        protected bool _loop = false;

        public BaseVideoForm()
        {
            InitializeComponent();

            // The reporter thread is created in the Shown handler, so no position is sent before
            // the window first appears.
            Shown += BaseVideoForm_Shown;
        }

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

        protected override SourceCreator CreateSourceCreator()
        {
            return new VideoSourceCreator();
        }

        /// <summary>
        /// Background loop that sends the current position to the host every 2 seconds while the
        /// clip is started; a failed send is logged and the loop goes on. Aborting the thread when
        /// the window closes ends the loop.
        /// </summary>
        private void ThreadProc()
        {
            try
            {

                while (true)
                {
                    if (State != VideoSourceMeta.StateType.stop &&
                        State != VideoSourceMeta.StateType.initial)
                    {
                        try
                        {
                            SendSourceChangeCommand(new VideoSourceMeta
                                                    {
                                                        CurretPlayPosition = Position
                                                    });
                        }
                        catch (Exception ex)
                        {
                            logger.ErrorException("Error sending video position.", ex);
                        }
                    }
                    Thread.Sleep(2000);
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Only fields present in the meta are copied, and absent ones keep their current values. A
        /// Duration of 0 is ignored. The cast throws for any other meta type.
        /// </summary>
        public override void Init(ISourceMeta source)
        {
            VideoSourceMeta sourceMeta = (VideoSourceMeta)source;

            _url = sourceMeta.ContentURL;
            if (sourceMeta.Duration != null && sourceMeta.Duration != 0)
                _duration = sourceMeta.Duration.Value;

            if (sourceMeta.CurretPlayPosition != null && sourceMeta.CurretPlayPosition != null)
                _position = sourceMeta.CurretPlayPosition.Value;

            // AutoStart true wins over State. For example, AutoStart true with State stop gives
            // start, and AutoStart false with State stop gives stop. If neither is set, _state is
            // left as it was.
            if (sourceMeta.AutoStart != null && sourceMeta.AutoStart != false) _state = VideoSourceMeta.StateType.start;
            else if (sourceMeta.State != null && sourceMeta.State != null) _state = sourceMeta.State.Value;

            if (sourceMeta.AspectRatio != null)_aspectRatio = sourceMeta.AspectRatio;

            if (sourceMeta.Loop != null && sourceMeta.Loop != null)
                _loop = sourceMeta.Loop.Value;
            
            base.Init(source);
        }

        /// <summary>
        /// The default frame is a plain Control, and Crop ignores it because it is not a
        /// VlcControl.
        /// </summary>
        protected virtual Control CreateVideoFrame()
        {
            return new Control();
        }

        #region Events Handlers

        void BaseVideoForm_Shown(object sender, EventArgs e)
        {
            changePositionThread = new Thread(ThreadProc);
            // As a background thread, the reporter does not keep the process alive after the
            // window closes and Main returns.
            changePositionThread.IsBackground = true;
            changePositionThread.Start();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The base runs first, and then the frame is created. Once videoFrame is non-null, the
        /// resize handler and the AspectRatio setter start calling Crop.
        /// </summary>
        protected override void OnInited(string pathToDownloadedFile)
        {
            base.OnInited(pathToDownloadedFile);

            videoFrame = CreateVideoFrame();
            isDownloaded = true;
        }

        /// <summary>
        /// A failed send is only logged, and the crop and resize setup below still runs.
        /// </summary>
        protected void SendMeta()
        {
            try
            {
                SendSourceChangeCommand(new VideoSourceMeta
                {
                    Duration = Duration,
                    MediaSize = MediaSize
                });
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error sending Video meta.", ex);
            }

            // A zero far corner means no crop size was given, so the full media size is used. For
            // example, 1280x720 media with RgbPosition 0,0 later crops to "1280x720+0+0".
            if (RgbSize.X == 0) rgbSize.X = MediaSize.Width;
            if (RgbSize.Y == 0) rgbSize.Y = MediaSize.Height;

            // Assigning the stored value again runs the setter, which recrops now that the frame
            // and crop size are known.
            AspectRatio = _aspectRatio;

            // Window resizes only start triggering a recrop from this point.
            SizeChanged += BaseVideoForm_SizeChanged;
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
                // Worked example: RgbPosition 100,50 with RgbSize 740,530 gives the geometry
                // "640x480+100+50".
                int width = RgbSize.X - RgbPosition.X, height = RgbSize.Y - RgbPosition.Y;
                player.SetCropGeometry(width + "x" + height + "+" + RgbPosition.X + "+" + RgbPosition.Y);
                player.VideoProperties.AspectRatio = _aspectRatio == "no" ? StretchedAspectRatio(width, height) : "";
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error cropping video.", ex);
            }
        }

        void BaseVideoForm_SizeChanged(object sender, EventArgs e)
        {
            // Before OnInited there is no frame yet, so a resize has nothing to crop.
            if (videoFrame != null)
            {
                Crop();
            }
        }

        #region Propertires

        /// <summary>
        /// The base only stores the flag. VLCForm overrides it to change the player's mode.
        /// </summary>
        public virtual Boolean IsLoop
        {
            get { return _loop; }
            set
            {
                _loop = value;
            }
        }

        /// <summary>
        /// The setter recrops only once a frame exists. Before that, the value is just kept for
        /// SendMeta to apply.
        /// </summary>
        public virtual String AspectRatio
        {
            get { return _aspectRatio; }
            set
            {
                _aspectRatio = value;
                if (videoFrame != null)
                {
                    Crop();
                }
            }
        }

        /// <summary>
        /// Read-only here. VLCForm overwrites _duration with the player's length once playback
        /// begins.
        /// </summary>
        public virtual Int32 Duration
        {
            get { return _duration; }
        }

        /// <summary>
        /// ThreadProc reads this property, so an override that returns the live player time is what
        /// gets reported.
        /// </summary>
        public virtual Int32 Position
        {
            get { return _position; }
            set
            {
                _position = value;
            }
        }

        /// <summary>
        /// With three states, the reporter sends positions only while the state is start.
        /// </summary>
        public virtual VideoSourceMeta.StateType State
        {
            get { return _state; }
            set
            {
                _state = value;
            }
        }

        public virtual String Url
        {
            get {
                return _url; 
            }
        }

        /// <summary>
        /// Every set recrops straight away. Before the frame exists, Crop returns at its VlcControl
        /// check.
        /// </summary>
        public override Point RgbPosition
        {
            get
            {
                return base.RgbPosition;
            }
            set
            {
                base.RgbPosition = value;
                Crop();
            }
        }

        /// <summary>
        /// Like RgbPosition, every set recrops at once. A far corner below the position gives a
        /// negative width or height in the geometry.
        /// </summary>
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

        /// <summary>
        /// Abort is called only on a thread that is running or sleeping (the reporter's Background
        /// flag masked off); other states are left alone, and any failure is ignored so the window
        /// still closes.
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
                // A sleeping background thread reports Background | WaitSleepJoin. Masking off
                // Background leaves WaitSleepJoin, so the comparison matches.
                if (changePositionThread != null && ((changePositionThread.ThreadState & ~ThreadState.Background) == ThreadState.Running || (changePositionThread.ThreadState & ~ThreadState.Background) == ThreadState.WaitSleepJoin))
                {
                    changePositionThread.Abort();
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
