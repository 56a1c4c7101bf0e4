/*
 * Plays the downloaded file in an embedded VLC control, with a picture box placeholder in front of
 * it before start and after the end. OnInited takes a named mutex shared across processes before
 * setting up VLC. The mutex is released at the first Playing event, on any error, or on a stop
 * request before the first start, so only one process at a time can be in that setup-to-playback
 * phase. The State setter drives the player. The first state that is not stop loads the media and
 * seeks to the saved position, start plays, and later stop and start pause and resume. The first
 * Playing event reports the real duration and size.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Drawing;

using Vlc.DotNet.Forms;
using Vlc.DotNet.Core;
using Vlc.DotNet.Core.Medias;
using Vlc.DotNet.Core.Interops.Signatures.LibVlc.MediaListPlayer;

using Interfaces;

using NLog;

using VLCLib;

namespace Video.UI.VLCImpl
{
    public class VLCForm : BaseVideoForm
    {
        private VlcControl _vlcControl;
        /// <summary>
        /// This is the mutex created in VideoProgram.Main. It is owned from WaitOne in OnInited
        /// until one of the releases below.
        /// </summary>
        private Mutex _videoMutex;
        private String _pathToDownloadedFile;
        private PathMedia _pathMedia;

        /// <summary>
        /// Set at the end of OnInited. Before that, State and Position only store values and never
        /// touch the player.
        /// </summary>
        private Boolean inited = false;

        /// <summary>
        /// Makes the work in the Playing handler run only once per window.
        /// </summary>
        private Boolean played = false;

        /// <summary>
        /// Tracks what the player is actually doing, separately from base _state, which holds the
        /// last requested value.
        /// </summary>
        private VideoSourceMeta.StateType _currentState = VideoSourceMeta.StateType.initial;

        /// <summary>
        /// Ensures the media is assigned to the control only once, so a start after the end reuses
        /// it.
        /// </summary>
        private bool started = false;

        private IContainer components = null;

        public VLCForm(Mutex videoMutex)
        {
            _videoMutex = videoMutex;
            InitializeComponent();
        }

        #region Events Handlers

        void _vlcControl_EncounteredError(VlcControl sender, Vlc.DotNet.Core.VlcEventArgs<EventArgs> e)
        {
            Error("Error in vlc.", null);
        }

        /// <summary>
        /// ReleaseMutex throws if this thread does not own the mutex, so repeated errors or an
        /// already released mutex are ignored.
        /// </summary>
        protected override void Error(String message, Exception ex)
        {
            base.Error(message, ex);

            try
            {
                _videoMutex.ReleaseMutex();
            }
            catch
            {
            }
        }

        private void VLCForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // The player is stopped and its media detached, and any failure is ignored so the
                // window still closes.
                _vlcControl.Stop();
                _vlcControl.Media = null;
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        protected override void OnInited(string pathToDownloadedFile)
        {
            try
            {
                try
                {
                    // Blocks until no other thread or process holds the mutex.
                    _videoMutex.WaitOne();
                    VLCInterop.Init();

                    // Failures in this block are swallowed. A null control or media then makes a
                    // later step throw into the outer catch, which reports the error.
                    _vlcControl = new VlcControl();
                    _vlcControl.Dock = DockStyle.Fill;

                    FormClosing += VLCForm_FormClosing;

                    _vlcControl.EncounteredError += _vlcControl_EncounteredError;

                    _pathToDownloadedFile = pathToDownloadedFile;
                    // Forward slashes become backslashes, so "dir/clip.mp4" becomes
                    // "dir\clip.mp4".
                    _pathMedia = new PathMedia(_pathToDownloadedFile.Replace('/', '\\'));
                }
                catch
                {
                }

                try
                {
                    // Crop format is WIDTHxHEIGHT+X+Y and RgbSize is the region's far corner, e.g.
                    // far corner 640,480 at 10,20 gives "630x460+10+20".
                    String cropString = (RgbSize.X - RgbPosition.X) + "x" + (RgbSize.Y - RgbPosition.Y) + "+" + RgbPosition.X + "+" + RgbPosition.Y;
                    _vlcControl.SetCropGeometry(cropString);
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error setting crop geometry in video plugin.", ex);
                }

                // Looping is set both as a media option and as the playback mode. The State setter
                // sets the mode again when play starts.
                if (_loop) 
                {
                    _pathMedia.AddOption(":loop");
                    _vlcControl.PlaybackMode = PlaybackModes.Loop;
                }

                // The placeholder covers the player whenever it is visible.
                _controlWrapper.Controls.Add(pictureBox1);
                _controlWrapper.Controls.Add(_vlcControl);


                _vlcControl.Playing += _vlcControl_Playing;
                _vlcControl.EndReached += _vlcControl_EndReached;
                
                inited = true;

                // Applies the state that Init stored, now that inited is true. With AutoStart,
                // this loads the media and plays it.
                State = _state;
            }
            catch (Exception ex)
            {
                Error("Error opening video in VLC plugin.", ex);
            }

            // This runs even if setup failed. The base then takes _vlcControl, which may be null,
            // as the frame through CreateVideoFrame.
            base.OnInited(_pathToDownloadedFile);
        }

        /// <summary>
        /// Without looping, both states go back to initial and the placeholder returns. A later
        /// start then takes the initial branch of State. Because started is still true, that start
        /// only calls Play and does not reassign the media.
        /// </summary>
        void _vlcControl_EndReached(VlcControl sender, Vlc.DotNet.Core.VlcEventArgs<EventArgs> e)
        {
            if (!_loop)
            {
                _currentState = VideoSourceMeta.StateType.initial;
                _state = VideoSourceMeta.StateType.initial;
                pictureBox1.Visible = true;
            }
        }

        void _vlcControl_Playing(VlcControl sender, Vlc.DotNet.Core.VlcEventArgs<EventArgs> e)
        {
            if (!played)
            {

                try
                {
                    // The first Playing event ends the phase guarded by the mutex.
                    _videoMutex.ReleaseMutex();
                }
                catch
                {
                }

                try
                {
                    // A length of zero or less keeps the duration from Init. Otherwise it is cut
                    // to whole seconds, so 93.7 s gives 93.
                    if (_vlcControl.Duration.TotalSeconds > 0)
                    {
                        this._duration = (int)_vlcControl.Duration.TotalSeconds;
                    }
                    base.MediaSize = _vlcControl.VideoProperties.Size;


                    SendMeta();
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error getting video length.", ex);
                }
                // Set even when reading the meta failed, so the handler does not try again.
                played = true;
            }
        }

        #region Ovrride methods

        /// <summary>
        /// Returns the VLC control, which is null if OnInited failed before creating it. Crop then
        /// returns at its type check.
        /// </summary>
        protected override Control CreateVideoFrame()
        {
            return _vlcControl;
        }

        #endregion

        #region Properties

        public override VideoSourceMeta.StateType State
        {
            get { return base.State; }
            set {

                try
                {
                    if (inited)
                    {
                        // From initial, a stop request only releases the mutex and does not touch
                        // the player. Any other value loads the media once, and a start also plays
                        // it.
                        if (_currentState == VideoSourceMeta.StateType.initial)
                        {
                            if (value != VideoSourceMeta.StateType.stop)
                            {
                                if (!started)
                                {
                                    try
                                    {
                                        _vlcControl.Media = _pathMedia;
                                        // Seeks to the saved position right after loading and
                                        // before Play. A saved position of 0 needs no seek.
                                        if (_position != 0) Position = _position;
                                    }
                                    catch (Exception ex)
                                    {
                                        Error(String.Empty, ex);
                                    }
                                    started = true;
                                }
                                if (!WasError())
                                {
                                    if (value == VideoSourceMeta.StateType.start)
                                    {
                                        _vlcControl.PlaybackMode = PlaybackModes.Default;
                                        _vlcControl.Play();
                                        // The mode is Default during the Play call and is set to
                                        // Repeat afterwards when looping.
                                        _vlcControl.PlaybackMode = IsLoop ? PlaybackModes.Repeat : PlaybackModes.Default;
                                        pictureBox1.Visible = false;
                                        _currentState = VideoSourceMeta.StateType.start;
                                    }
                                }
                            }
                            else if (value == VideoSourceMeta.StateType.stop)
                            {
                                try
                                {
                                    _videoMutex.ReleaseMutex();
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            // After the first start, stop pauses instead of stopping, so a later
                            // start resumes at the same time. Other changes, such as start to
                            // start, only update _currentState.
                            if (_currentState == VideoSourceMeta.StateType.start && value == VideoSourceMeta.StateType.stop)
                            {
                                _vlcControl.Pause();
                            }
                            else if (_currentState == VideoSourceMeta.StateType.stop && value == VideoSourceMeta.StateType.start)
                            {
                                _vlcControl.Play();
                            }

                            _currentState = value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error while changing VLC state.", ex);
                }

                // The requested value is always stored, even before setup or after a player
                // failure, so the getter and the position reporter see it.
                base.State = value;                                 
            }
        }

        /// <summary>
        /// Returns the live player time cut to whole seconds, or 0 before setup or on failure. The
        /// stored _position is not read here.
        /// </summary>
        public override int Position
        {
            get
            {
                try
                {
                    if (!inited) return 0;
                    return (Int32)_vlcControl.Time.TotalSeconds;
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
            set
            {
                try
                {
                    if (inited)
                    {
                        _vlcControl.Time = TimeSpan.FromSeconds(value);

                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error while changing VLC movie position.", ex);
                }
                // Before setup the value is only stored here. The State setter seeks to it when
                // the media is first loaded.
                base.Position = value;

            }
        }

        /// <summary>
        /// Changes the player's mode at once and then applies the stored state again. While
        /// playing, that is a start-to-start change, so only _currentState is written.
        /// </summary>
        public override bool IsLoop
        {
            get { return base.IsLoop; }
            set
            {
                base.IsLoop = value;
                if (_vlcControl != null)
                {
                    _vlcControl.PlaybackMode = value ? PlaybackModes.Repeat : PlaybackModes.Default;
                    State = _state;
                }
            }
        }

        #endregion

        #region Overridrs

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region CodeDesigener

        private PictureBox pictureBox1;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Video.UI.VLCImpl.VLCForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(284, 262);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // VLCForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.pictureBox1);
            this.Name = "VLCForm";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
