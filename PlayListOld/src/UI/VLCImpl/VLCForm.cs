/*
 * Plays the downloaded files of a source one after another in an embedded VLC control. A named
 * mutex is shared between processes so only one player opens media at a time. OnInited waits on
 * the mutex, sets up VLC and the file list, then applies the stored state. The mutex is released
 * when a file's first Playing event arrives, when stopping before playback, or on error. The State
 * setter is a small state machine driving Play and Pause, and EndReached moves to the next file or
 * back to the first.
 */
using System;
using System.Windows.Forms;
using NLog;
using Vlc.DotNet.Core;
using Vlc.DotNet.Core.Medias;
using Vlc.DotNet.Forms;
using System.Linq;
using System.Threading;
using System.Drawing;
using VLCLib;
using PlayList.Properties;


namespace PlayList.UI.VLCImpl
{
    public class VLCForm : BaseVideoForm
    {
        VlcControl _vlcControl;
        private Mutex _videoMutex;
        private string _pathToCurrentFile;
        private PathMedia _pathMedia;
        String[] _pathsToDownloadedFiles;

        private bool inited = false;

        /// <summary>
        /// Set once the Playing event has been handled for the current file, so meta is sent once
        /// per file; it is reset when the file changes.
        /// </summary>
        private bool played = false;

        /// <summary>
        /// Tracks what the player is actually doing, separately from the requested State kept in
        /// the base. Initial means the current file has not been started or has just ended.
        /// </summary>
        private VideoSourceMeta.StateType _currentState = VideoSourceMeta.StateType.initial;

        bool started = false;

        public VLCForm(Mutex videoMutex)
        {
            _videoMutex = videoMutex;
            InitializeComponent();
        }


        void _vlcControl_EncounteredError(VlcControl sender, VlcEventArgs<EventArgs> e)
        {
            Error("Error in vlc.", null);
        }

        protected override void Error(string message, Exception ex)
        {
            base.Error(message, ex);
            try
            {
                // The mutex is released on any error so other players are not blocked. Releasing a
                // mutex this thread does not own throws, and that is ignored.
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
                _vlcControl.Stop();
                _vlcControl.Media = null;
            }
            catch (Exception ex)
            {

            }
        }

        protected override void OnInited(string pathsToDownloadedFiles)
        {
            try
            {
                try
                {
                    // Blocks until no other player process holds the named mutex. It stays held
                    // through loading until the first Playing event, a stop or an error.
                    _videoMutex.WaitOne();
                    VLCInterop.Init();
                    _vlcControl = new VlcControl();
                    _vlcControl.Dock = DockStyle.Fill;
                    this.FormClosing += new FormClosingEventHandler(VLCForm_FormClosing);
                    _vlcControl.EncounteredError += new VlcEventHandler<VlcControl, EventArgs>(_vlcControl_EncounteredError);
                    // The argument is a comma-separated list; for example, "a.avi,b.avi" gives two
                    // files and the first is opened. Slashes are turned into backslashes for
                    // PathMedia.
                    _pathsToDownloadedFiles = pathsToDownloadedFiles.Split(',');
                    _pathToCurrentFile = _pathsToDownloadedFiles.First();
                    _pathMedia = new PathMedia(_pathToCurrentFile.Replace('/', '\\'));
                }
                catch
                {
                }
                try
                {
                    // The crop geometry is width x height + left + top of the RGB area; for
                    // example, size (640, 480) at (10, 20) gives "640x480+10+20".
                    string cropGeometry = RgbSize.X + "x" + RgbSize.Y + "+" + RgbPosition.X + "+" + RgbPosition.Y;
                    _vlcControl.SetCropGeometry(cropGeometry);
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error setting crop geometry in video plugin.", ex);
                }
                this.Controls.Add(_vlcControl);
                _vlcControl.Playing += new VlcEventHandler<VlcControl, EventArgs>(_vlcControl_Playing);
                _vlcControl.EndReached += new VlcEventHandler<VlcControl, EventArgs>(_vlcControl_EndReached);
                inited = true;
                // Re-applies the state stored by Init, which the State setter ignored while inited
                // was false.
                this.State = _state;
            }
            catch (Exception ex)
            {
                Error("Error opening video in VLC plugin.", ex);
            }
            base.OnInited(_pathToCurrentFile);
        }

        public override void Init(Interfaces.ISourceMeta source)
        {
            base.Init(source);
        }

        

        private void PlayNextVideo()
        {
            // EndReached left _currentState at initial, so this stop takes the setter's initial
            // branch, which only tries to release the mutex.
            this.State = VideoSourceMeta.StateType.stop;
            _position = 0;
            if (_loop)
            {
                if (!IsCurrentLast())
                    _pathToCurrentFile = _pathsToDownloadedFiles[Array.IndexOf<string>(_pathsToDownloadedFiles, _pathToCurrentFile) + 1];
                else
                {
                    _pathToCurrentFile = _pathsToDownloadedFiles.First();
                }
            }
            else
            {
                // Without looping, EndReached calls this only when the current file is not the
                // last, so the next index exists.
                _pathToCurrentFile = _pathsToDownloadedFiles[Array.IndexOf<string>(_pathsToDownloadedFiles, _pathToCurrentFile) + 1];
            }
            // Clearing both flags makes the start below load the new file and makes the next
            // Playing event send its meta.
            played = false;
            started = false;

            _pathMedia = new PathMedia(_pathToCurrentFile.Replace('/', '\\'));

            this.State = VideoSourceMeta.StateType.start;
        }
        private void GoToFirstVideo()
        {
            _position = 0;
            _pathToCurrentFile = _pathsToDownloadedFiles.First();
            _pathMedia = new PathMedia(_pathToCurrentFile.Replace('/', '\\'));
            // The next start assigns the first file and reports it once it plays.
            played = false;
            started = false;
        }

        private bool IsCurrentLast()
        {
            if (_pathMedia.Path == _pathsToDownloadedFiles.Last().Replace('/', '\\')) return true;
            else return false;
        }

        void _vlcControl_EndReached(VlcControl sender, VlcEventArgs<EventArgs> e)
        {
            // Initial makes the next start go through the loading branch of the State setter.
            _currentState = VideoSourceMeta.StateType.initial;
            if (!_loop)
            {
                if (!IsCurrentLast())
                {
                    this.BeginInvoke(new MethodInvoker(PlayNextVideo));
                }
                else
                {
                    // After the last file without looping, the placeholder picture is shown and
                    // the list rewinds without playing.
                    pictureBox1.Visible = true;
                    GoToFirstVideo();
                }
            }
            else
            {
                this.BeginInvoke(new MethodInvoker(PlayNextVideo));
            }
        }

        void _vlcControl_Playing(VlcControl sender, VlcEventArgs<EventArgs> e)
        {
            if (!played)
            {

                try
                {
                    // The first Playing event of a file ends the exclusive loading phase, so the
                    // mutex is released here. A throw when it is not held is ignored.
                    _videoMutex.ReleaseMutex();
                }
                catch
                {

                }
                try
                {
                    // A positive length is truncated to whole seconds, so 95.7 s becomes 95;
                    // otherwise the duration from the meta is kept.
                    if (_vlcControl.Duration.TotalSeconds > 0.00)
                    {
                        _duration = (int)_vlcControl.Duration.TotalSeconds;
                    }
                    MediaSize = _vlcControl.VideoProperties.Size;
                    SendMeta();
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error getting video length.", ex);
                }
                played = true;
            }
        }

        protected override Control CreateVideoFrame()
        {
            return _vlcControl;
        }

        public override VideoSourceMeta.StateType State
        {
            get
            {
                return base.State;
            }
            set
            {
                try
                {
                    // Before OnInited, only the requested value reaches the base; OnInited then
                    // re-applies it.
                    if (inited)
                    {
                        if (_currentState == VideoSourceMeta.StateType.initial)
                        {
                            // From initial, any request other than stop loads the file once and
                            // seeks to the saved position if it is non-zero. Only start then
                            // plays, hides the placeholder and marks the player started, while
                            // initial just loads.
                            if (value != VideoSourceMeta.StateType.stop)
                            {
                                if (!started)
                                {
                                    try
                                    {
                                        _vlcControl.Media = _pathMedia;
                                        if (_position != 0) Position = _position;
                                    }
                                    catch (Exception ex)
                                    {
                                        Error(string.Empty, ex);
                                    }
                                    started = true;
                                }
                                if (!WasError())
                                {
                                    if (value == VideoSourceMeta.StateType.start)
                                    {
                                        _vlcControl.Play();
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
                            // Once started, going from start to stop pauses rather than stops, so
                            // playback resumes from the same time; going from stop to start plays
                            // again.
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
                base.State = value;
            }
        }

        public override int Position
        {
            get
            {
                try
                {
                    if (!inited) return 0;
                    // Reads VLC's current time in whole seconds; returns 0 before initialisation
                    // or if reading fails.
                    return (int)_vlcControl.Time.TotalSeconds;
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
                base.Position = value;
            }
        }

        public override bool IsLoop
        {
            get
            {
                return base.IsLoop;
            }
            set
            {
                base.IsLoop = value;
                if (_vlcControl != null)
                {
                    // Re-applies the current requested state now that looping may have changed.
                    this.State = _state;
                }
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VLCForm));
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

        private System.Windows.Forms.PictureBox pictureBox1;

    }
}
