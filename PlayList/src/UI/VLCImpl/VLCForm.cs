/*
 * Plays a '|'-separated list of downloaded files in a VLC control inside the base form's wrapper.
 * It moves to another file at end of media or on GoNext/GoPrevious requests. A shared mutex is
 * taken in OnInited before VLC is set up. It is released when a file first starts playing, on an
 * error, or when the first state is stop. The State setter works as a small state machine over
 * _currentState: from initial it loads the current file and may play it, and between start and
 * stop it pauses or resumes. File switches run later on the UI thread through BeginInvoke. Each
 * switch resets _currentState to initial, then sets stop and start so the new file is loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using PlayList.UI;
using VLCLib;
using Vlc.DotNet.Forms;


namespace PlayList.UI.VLCImpl
{
    public partial class VLCForm : BaseVideoForm
    {
        /// <summary>
        /// Set only after the control exists and its events are hooked; until then the State and
        /// Position setters touch only the base values.
        /// </summary>
        private bool inited = false;
        //переменная обозначающая текущее состояние плагина
        PlaylistSourceMeta.StateType _currentState = PlaylistSourceMeta.StateType.initial;
        /// <summary>
        /// Whether the current file has been given to the control; each file switch clears it so
        /// StartPlaying loads the new _pathMedia.
        /// </summary>
        bool started = false;
        
        VlcControl _vlcControl;
        /// <summary>
        /// Owned by the caller; the release attempts here swallow their exceptions because
        /// ReleaseMutex throws when this thread does not hold the mutex, as after an earlier
        /// release.
        /// </summary>
        Mutex _videoMutex = null;
        //путь к текущему проигрываемому файлу
        string _pathToCurrentFile;

        /// <summary>
        /// The media (phisical file path) that needs to be read
        /// </summary>
        Vlc.DotNet.Core.Medias.PathMedia _pathMedia;
        //файлы плэйлиста
        string[] _pathsToDownloadedFiles;


        public VLCForm(Mutex videoMutex)
        {
            _videoMutex = videoMutex;
            InitializeComponent();
        }

        /// <summary>
        /// Routes VLC's error event into Error, which also frees the mutex.
        /// </summary>
        void _vlcControl_EncounteredError(VlcControl sender, Vlc.DotNet.Core.VlcEventArgs<EventArgs> e)
        {
            Error("Error in vlc.", null);
        }

        /// <summary>
        /// Releases the mutex after the base handling, so a failed load does not keep the other
        /// holders of the mutex blocked.
        /// </summary>
        protected override void Error(string message, Exception ex)
        {
            base.Error(message, ex);
            try
            {
                _videoMutex.ReleaseMutex();
            }
            catch { }
        }

        /// <summary>
        /// Exceptions are ignored, which also covers a null control when initialisation failed
        /// before it was created.
        /// </summary>
        private void VLCForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                _vlcControl.Stop();
                _vlcControl.Media = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// В этом методе инициализируются видеокомпоненты и аргументы запуска для элементов плэйлиста.
        /// </summary>
        /// <param name="pathsToDownloadedFiles"></param>
        protected override void OnInited(string pathsToDownloadedFiles)
        {
            // Any failure that reaches the outer catch goes to Error, and base.OnInited still runs
            // afterwards.
            try
            {
                // Failures while creating the control are swallowed here, so a null _vlcControl
                // surfaces later as an exception caught by the outer block.
                try
                {
                    // Keeps the control the size of the wrapper and pinned at its top-left corner.
                    _controlWrapper.SizeChanged += (sender, args) =>
                    {
                        _vlcControl.Size =  _controlWrapper.Size;
                        _vlcControl.Location = new System.Drawing.Point(0,0);
                    };

                    // Blocks until the shared mutex is free; it stays held until the first Playing
                    // event, an error, or a first stop state.
                    _videoMutex.WaitOne();
                    VLCLib.VLCInterop.Init();
                    _vlcControl = new VlcControl();
                    _vlcControl.Dock = DockStyle.Fill;

                    this.FormClosing += new FormClosingEventHandler(VLCForm_FormClosing);

                    _vlcControl.EncounteredError += new Vlc.DotNet.Core.VlcEventHandler<VlcControl, EventArgs>(_vlcControl_EncounteredError);

                    // Split always yields at least one entry, so First below cannot throw; an
                    // empty input gives a single empty path.
                    _pathsToDownloadedFiles = pathsToDownloadedFiles.Split('|');

                    _pathToCurrentFile = _pathsToDownloadedFiles.First();

                    // Slashes become backslashes; IsCurrentLast and IsCurrentFirst apply the same
                    // conversion so their path comparisons match.
                    _pathMedia = new Vlc.DotNet.Core.Medias.PathMedia(_pathToCurrentFile.Replace('/', '\\'));
                }
                catch { }

                try
                {
                    // Crop geometry in VLC's "WxH+X+Y" form; RgbSize is the region's far corner, e.g.
                    // far corner 640,480 at 10,20 gives 630x460+10+20.
                    var cropGeometry = (RgbSize.X - RgbPosition.X) + "x" + (RgbSize.Y - RgbPosition.Y) + "+" + RgbPosition.X + "+" + RgbPosition.Y;
                    // A failure here is only logged and does not stop initialisation.
                    _vlcControl.SetCropGeometry(cropGeometry);
                }
                catch (Exception e)
                {
                    logger.ErrorException("Error setting crop geometry in video plugin.", e);
                }

                // The placeholder covers the player whenever it is visible.
                this._controlWrapper.Controls.Add(pictureBox1);
                this._controlWrapper.Controls.Add(_vlcControl);

                // Playback events are hooked only after the media and crop are set up.
                _vlcControl.Playing += new Vlc.DotNet.Core.VlcEventHandler<VlcControl, EventArgs>(_vlcControl_Playing);
                _vlcControl.EndReached += new Vlc.DotNet.Core.VlcEventHandler<VlcControl, EventArgs>(_vlcControl_EndReached);
                // Must be true before the next line, or the State setter would not act on VLC.
                inited = true;
            
                // Reapplies _state through the setter, which can now load and start the first
                // file.
                State = _state;
            }
            catch (Exception e)
            {
                Error("Error opening video in VLC plugin.", e);
            }
            // Receives the current file path, which is null if the split failed.
            base.OnInited(_pathToCurrentFile);
        }

        public override void Init(ISourceMeta source)
        {
            base.Init(source);
        }
        //*******************************************************************
        //*************************** Методы плэйлиста **********************
        //*******************************************************************
        /// <summary>
        /// Переключение видео вперед по плэйлисту
        /// </summary>
        private void PlayNextVideo()
        {
            // Callers set _currentState to initial first, so this stop only attempts a mutex
            // release, and the start below goes through StartPlaying.
            State = PlaylistSourceMeta.StateType.stop;
            _position = 0;
            // With looping, the last file wraps to the first; without it, callers only queue this
            // when the current file is not the last.
            if (_loop)
            {                
                // Compares _pathMedia, which still holds the file that just finished at this
                // point.
                if (!IsCurrentLast())
                    _pathToCurrentFile = _pathsToDownloadedFiles[Array.IndexOf(_pathsToDownloadedFiles, _pathToCurrentFile) + 1];
                else
                {
                    _pathToCurrentFile = _pathsToDownloadedFiles.First();
                }
            }
            else
            {
                _pathToCurrentFile = _pathsToDownloadedFiles[Array.IndexOf(_pathsToDownloadedFiles, _pathToCurrentFile) + 1];
            }
            // Cleared so the next Playing event releases the mutex and reports position and meta
            // again for the new file.
            Played = false;
            started = false;
            // A new media object replaces the old one; StartPlaying assigns it because started is
            // now false.
            _pathMedia = new Vlc.DotNet.Core.Medias.PathMedia(_pathToCurrentFile.Replace('/', '\\'));
            State = PlaylistSourceMeta.StateType.start;
        }

        /// <summary>
        /// Переключение видео назад по плэйлисту
        /// </summary>
        private void PlayPrevVideo()
        {
            State = PlaylistSourceMeta.StateType.stop;
            _position = 0;
            // Callers only queue this when the current file is not the first, so the index stays
            // at zero or above.
            _pathToCurrentFile = _pathsToDownloadedFiles[Array.IndexOf(_pathsToDownloadedFiles, _pathToCurrentFile) - 1];
            Played = false;
            started = false;
            _pathMedia = new Vlc.DotNet.Core.Medias.PathMedia(_pathToCurrentFile.Replace('/', '\\'));
            State = PlaylistSourceMeta.StateType.start;
        }

        /// <summary>
        /// Переход в конец плэйлиста
        /// </summary>
        private void GoToEndPlayList()
        {
            // Returns early when already on the last file and stopped, so a repeated end event
            // does nothing.
            if (IsCurrentLast() && _currentState == PlaylistSourceMeta.StateType.stop) return;
            State = PlaylistSourceMeta.StateType.stop;
            // Cleared so the next Playing event is treated as a first start again.
            Played = false;
            started = false;
        }

        /// <summary>
        /// Переход в начало плэйлиста
        /// </summary>
        private void GoToBeginPlayList()
        {
            if (IsCurrentFirst() && _currentState == PlaylistSourceMeta.StateType.stop) return;
            // Rewinds before stopping; the Position setter seeks to 0 anyway when the last file is
            // stopped.
            Position = 0;
            State = PlaylistSourceMeta.StateType.stop;
            Played = false;
            started = false;
        }

        /// <summary>
        /// Проверка является ли текущее видео последним в листе
        /// </summary>
        /// <returns></returns>
        private bool IsCurrentLast()
        {
            // Checks the loaded media's path against the last list entry after the same slash
            // conversion.
            return _pathMedia.Path == _pathsToDownloadedFiles.Last().Replace('/', '\\');
        }

        /// <summary>
        /// Проверка является ли текущее видео первым в листе
        /// </summary>
        /// <returns></returns>
        private bool IsCurrentFirst()
        {
            return _pathMedia.Path == _pathsToDownloadedFiles.First().Replace('/', '\\');
        }

        #region Обработка событий видеомодуля VLC
        /// <summary>
        /// At the end of a file: without looping, a later file is queued and the last one shows the
        /// placeholder and stops; with looping, the next file is always queued, wrapping to the
        /// first.
        /// </summary>
        void _vlcControl_EndReached(VlcControl sender, Vlc.DotNet.Core.VlcEventArgs<EventArgs> e)
        {
            if (!_loop)
            {
                if (!IsCurrentLast())
                {
                    // Reset here so the queued switch's start state takes the StartPlaying path.
                    _currentState = PlaylistSourceMeta.StateType.initial;
                    BeginInvoke((MethodInvoker)PlayNextVideo);
                }
                else
                {
                    pictureBox1.Visible = true;
                    GoToEndPlayList();
                }
            }
            else
            {
                _currentState = PlaylistSourceMeta.StateType.initial;
                BeginInvoke((MethodInvoker)PlayNextVideo);
            }
        }

        /// <summary>
        /// Only the first Playing event after a file is loaded does this work; Played is set
        /// afterwards even if it failed.
        /// </summary>
        void _vlcControl_Playing(VlcControl sender, Vlc.DotNet.Core.VlcEventArgs<EventArgs> e)
        {
            if (!Played)
            {
                try
                {
                    _videoMutex.ReleaseMutex();
                }
                catch { }

                try
                {
                    // Duration is kept only when positive and truncated to whole seconds, so 90.7
                    // s becomes 90.
                    if (_vlcControl.Duration.TotalSeconds > 0)
                    {
                        _duration = (Int32)_vlcControl.Duration.TotalSeconds;
                    }
                    MediaSize = _vlcControl.VideoProperties.Size;


                    // Reports the current position back before sending the remaining meta.
                    base.SendSourceChangeCommand(new PlaylistSourceMeta()
                    {
                        CurretPlayPosition = this.Position                        
                    });

                    SendMeta();
                }
                catch (Exception exc)
                {
                    logger.ErrorException("Error getting video length.", exc);
                }
                Played = true;
            }
        }

        #endregion
        protected override Control CreateVideoFrame()
        {
            // Null until OnInited has created the control.
            return _vlcControl;
        }

        #region Настройка поведения видеокомпонента
        public override PlaylistSourceMeta.StateType State
        {
            get
            {
                return base.State;
            }
            // Before init, only base.State is updated. From initial, any non-stop value goes to
            // StartPlaying, which plays only for start; stop only attempts a mutex release and
            // leaves _currentState at initial. Otherwise start to stop pauses and stop to start
            // resumes, while any other pair only records the value.
            set
            {
                try
                {
                    if (inited)
                    {
                        //Если плэйлиста инициализируется в первый раз то запускаем первый файл
                        if (_currentState == PlaylistSourceMeta.StateType.initial)
                        {
                            if (value != PlaylistSourceMeta.StateType.stop)
                            {                               
                                StartPlaying(value);
                            }
                            else if (value == PlaylistSourceMeta.StateType.stop)
                            {
                                try
                                {
                                    _videoMutex.ReleaseMutex();
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            //Если переключаем с запущена на остановлена то ставим на паузу
                            if (_currentState == PlaylistSourceMeta.StateType.start && value == PlaylistSourceMeta.StateType.stop)
                            {
                                _vlcControl.Pause();
                            }
                            //Если переключаем с остановлена на запущена то воспрозводим
                            else if (_currentState == PlaylistSourceMeta.StateType.stop && value == PlaylistSourceMeta.StateType.start)
                            {
                                pictureBox1.Visible = false;
                                _vlcControl.Play();
                            }
                            //Запоминаем текущий статус независимо от результата
                            _currentState = value;
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.ErrorException("Error while changing VLC state.", e);
                }
                // Runs even after an exception or before init, so the base value always follows
                // the request.
                base.State = value;
            }
        }

        private void StartPlaying(PlaylistSourceMeta.StateType value)
        {
            // The file is assigned once per file; a nonzero saved position is restored through the
            // Position setter.
            if (!started)
            {
                try
                {
                    _vlcControl.Media = _pathMedia;
                    if (_position != 0)
                        Position = _position;
                }
                catch (Exception e)
                {                    
                    // Any failure goes to Error with an empty message, so WasError below blocks
                    // playing.
                    Error(string.Empty, e);
                }
                // Set even after a failure, so the same file is not assigned again.
                started = true;
            }
            if (!WasError())
            {
                if (value == PlaylistSourceMeta.StateType.start)
                {
                    // The placeholder is hidden only after Play is called, and _currentState moves
                    // to start only here.
                    _vlcControl.Play();
                    pictureBox1.Visible = false;
                    _currentState = PlaylistSourceMeta.StateType.start;
                }
            }
        }

        public override int Position
        {
            get
            {
                try
                {
                    // Reports 0 before init or on any exception, otherwise VLC time in whole
                    // seconds.
                    if (!inited)
                        return 0;
                    return (int)_vlcControl.Time.TotalSeconds;
                }
                catch (Exception)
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
                        // On the last file while stopped, any requested position becomes 0.
                        if (IsCurrentLast() && _currentState == PlaylistSourceMeta.StateType.stop)
                        {
                            _vlcControl.Time = TimeSpan.FromSeconds(0);
                        }                            
                        else _vlcControl.Time = TimeSpan.FromSeconds(value);
                    }
                }
                catch (Exception e)
                {
                    logger.ErrorException("Error while changing VLC movie position.", e);
                }
                // Stored in the base even when VLC rejected the seek.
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
                // Once the control exists, reapplies _state so the new loop value takes effect at
                // once.
                if (_vlcControl != null)
                {
                    State = _state;
                }
            }
        }

        public override void GoNext(bool goNext)
        {
            // False is a no-op. Without looping, a request on the last file is ignored; with
            // looping it wraps to the first file.
            if (!goNext) return;
            if (!_loop)
            {
                if (!IsCurrentLast())
                {
                    _currentState = PlaylistSourceMeta.StateType.initial;
                    BeginInvoke((MethodInvoker)PlayNextVideo);
                }
            }
            else
            {
                _currentState = PlaylistSourceMeta.StateType.initial;
                BeginInvoke((MethodInvoker)PlayNextVideo);
            }
        }

        public override void GoPrevious(bool goPrevious)
        {
            if (!goPrevious) return;
            // There is no wrap backwards, so a request on the first file is ignored.
            if (!IsCurrentFirst())
            {
                _currentState = PlaylistSourceMeta.StateType.initial;
                BeginInvoke((MethodInvoker)PlayPrevVideo);
            }
        }
        #endregion

    }
}
