/*
 * Plays a downloaded presentation as a looping kiosk slide show embedded in this form, and keeps
 * the shown slide in step with source-change messages. OnInited copies the file to a temp path and
 * starts a thread. That thread takes a named mutex, has the UI thread open the file, and waits on
 * _openedEvent until the show begins or opening fails, then releases the mutex, so presentations
 * open one at a time. The open and slide-show-begin events start the show and reparent its window
 * into _wrapperPanel. PrevSlide, NextSlide and the CurrentSlide setter move the show and report
 * the resulting slide through SendSourceChangeCommand.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Configuration;
using Interfaces;
using Microsoft.Office.Interop.PowerPoint;
using NLog;
using Plugins.SourceCreation;
using Plugins.UI;
using PowerPointPlugin.Common;
using PowerPointPlugin.SourceCreation;
using UITools;

namespace PowerPointPlugin.UI
{
    public partial class PowerPointForm : BasePluginForm, IPowerPointForm
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region members

        /// <summary>
        /// Named mutex that other processes can open by the same name. It is created, waited on and
        /// released only on the opening thread in OnInited, as a mutex must be released by the
        /// thread that owns it.
        /// </summary>
        private Mutex _pptMutex;

        /// <summary>
        /// Child of _controlWrapper, sized to match it, which becomes the parent window of the
        /// slide show.
        /// </summary>
        private readonly Control _wrapperPanel;

        /// <summary>
        /// Null until the slide show begins. Navigation and bounds code use it, and their failures
        /// before then are caught.
        /// </summary>
        private SlideShowWindow _slideShowWindow;

        private bool _opened;

        /// <summary>
        /// Full path of the temp copy. The application events fire for any presentation, so they
        /// compare FullName against this and ignore the rest.
        /// </summary>
        private string _pathToDownloadedFile;

        /// <summary>
        /// Set when the show begins or when opening fails. The opening thread waits on it without a
        /// timeout while holding the mutex, so every failure path must set it.
        /// </summary>
        private readonly AutoResetEvent _openedEvent;

        #region slide

        /// <summary>
        /// One-based slide number. It starts at 1 and may be replaced by Init before the show
        /// opens.
        /// </summary>
        private int _currentSlide;

        /// <summary>
        /// Lets the first assignment of 1 be recorded without calling into the slide show.
        /// </summary>
        private bool _firstCurrentSlideSetted = false;
        #endregion


        #endregion

        #region Constructor

        public PowerPointForm()
        {
            _openedEvent = new AutoResetEvent(false);
            _currentSlide = 1;
            InitializeComponent();
            this._wrapperPanel = new Control();
            #region bind events

            // Closing the presentation when the form closes ends its slide show. Failures are only
            // written to the console.
            this.Closing += (sender, args) =>
                {
                    if (_slideShowWindow != null)
                    {
                        try {
                            _slideShowWindow.Presentation.Close();
                        } catch(Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                };
            
            // The panel follows the wrapper at once, while the slide-show window is resized 200 ms
            // later on a pool thread.
            _controlWrapper.SizeChanged += (sender, args) =>
                {
                    _wrapperPanel.Width = _controlWrapper.Width;
                    _wrapperPanel.Height = _controlWrapper.Height;
                    ThreadPool.QueueUserWorkItem(a =>
                    {
                        Thread.Sleep(200);
                        UpdatePresentationBounds();
                    });
                };

            #endregion

            // The panel sits at the wrapper's origin with the wrapper's size, matching the resize
            // handler above.
            this._controlWrapper.Controls.Add(this._wrapperPanel);
            this._wrapperPanel.Size = this._controlWrapper.Size;
            this._wrapperPanel.Location = new System.Drawing.Point(0, 0);
        }

        #endregion

        #region Utility functions

        private void UpdatePresentationBounds()
        {
            if (_slideShowWindow == null) return;
            // The window gets three quarters of the wrapper's size. For example, an 800×600
            // wrapper gives a 600×450 show window.
            _slideShowWindow.Height = _controlWrapper.Height * 0.75f;
            _slideShowWindow.Width = _controlWrapper.Width * 0.75f;
            if (this.Left == 0)
            {
                _slideShowWindow.Top = 0;
            }
            else
            {
                // With the form's Top at 100 and the wrapper's Top at 20, the window's Top becomes
                // -(100 + 20) × 0.75 = -90.
                _slideShowWindow.Top = -(Top + _controlWrapper.Top) * 0.75f;
            }
            _slideShowWindow.Left = 0;
        }

        /// <summary>
        /// Opens the presentation read-only and without a window; the slide show starts from the
        /// open event and is taken into the form when it begins.
        /// </summary>
        private void OpenPresentation(string path)
        {
            var application = new Microsoft.Office.Interop.PowerPoint.Application();
            // Files opened from code run their macros unless told otherwise, trusted location or not.
            application.AutomationSecurity = Microsoft.Office.Core.MsoAutomationSecurity.msoAutomationSecurityForceDisable;
            application.AfterPresentationOpen += OnPresentationOpen;
            application.SlideShowBegin += OnPresentationSlideShowBegin;
            application.Presentations.Open(path, Microsoft.Office.Core.MsoTriState.msoTrue,
                Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
            _opened = true;
        }

        #endregion

        #region Overrides

        public override void Init(ISourceMeta source)
        {
            var powerPointSourceMeta = (PowerPointSourceMeta) source;
            // A null CurrentSlide keeps the default of 1. This runs before base.Init, so the value
            // is in place before the show opens.
            if (powerPointSourceMeta.CurrentSlide!= null) _currentSlide = powerPointSourceMeta.CurrentSlide.Value;
            base.Init(source);
        }

        protected override SourceCreator CreateSourceCreator()
        {
            return new PowerPointSourceCreator();
        }

        private void SendPresentationInfo()
        {
            try
            {
                if (WasError()) return;
                // 0 is treated as slide 1.
                if (_currentSlide == 0) _currentSlide = 1;
                // Goes through the setter, so the first value of 1 is only recorded, and any other
                // value moves the show and is clamped to the slide range.
                CurrentSlide = _currentSlide;

                try
                {
                    // Reports both the slide and the deck's slide count, which the slide-show
                    // window is needed to read.
                    SendSourceChangeCommand(new PowerPointSourceMeta
                    {
                        CurrentSlide = _currentSlide,
                        SlidesCount = _slideShowWindow.Presentation.Slides.Count,
                    });
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error sending PowerPoint meta.", ex);
                }
            }
            catch (Exception e)
            {

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnInited(string pathToDownloadedFile)
        {
            try
            {
                // The base handling runs first. The copy below then works on the downloaded file's
                // path.
                base.OnInited(pathToDownloadedFile);
                try
                {
					string pathToTempFolder = ConfigurationManager.Instance.GetPathToTempFolder().Replace('/', '\\');
                    if (!System.IO.Directory.Exists(pathToTempFolder))
                    {
                        System.IO.Directory.CreateDirectory(pathToTempFolder);
                    }
					// The presentation is opened from a copy in the temp folder. File.Copy throws
					// if the target already exists, and the outer catch then ends OnInited with
					// nothing opened.
					string pathToTempFile = ConfigurationManager.Instance.GeneratePathToTempFile(pathToDownloadedFile).Replace('/', '\\');
                    System.IO.File.Copy(pathToDownloadedFile, pathToTempFile);
                    pathToDownloadedFile = pathToTempFile;
                    _pathToDownloadedFile = pathToDownloadedFile;
                    // A separate thread does the blocking waits, so the UI thread stays free to
                    // run the Invoke below and the PowerPoint events.
                    new Thread(delegate()
                    {
                        try
                        {
                            _pptMutex = new Mutex(false, "ZENLETOR.PPMutex");

                            // The result of the wait is not checked, so after 10 seconds without
                            // the mutex the presentation is opened anyway.
                            _pptMutex.WaitOne(10000);
                            // Invoke runs OpenPresentation on the form's UI thread and blocks this
                            // thread until it returns.
                            Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        OpenPresentation(pathToDownloadedFile);
                                    }
                                    catch
                                    {
                                        // No slide show will begin, so the wait below ends and
                                        // the mutex is released.
                                        _openedEvent.Set();
                                    }
                                }));
                            // Holds the mutex until the slide show has begun or opening has
                            // failed.
                            _openedEvent.WaitOne();
                        }
                        catch
                        {
                        }
                        finally
                        {
                            try
                            {
                                // A release that throws, as when the 10-second wait ended without
                                // ownership, is swallowed.
                                if (_pptMutex != null) _pptMutex.ReleaseMutex();
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }).Start();
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
            catch
            {
                logger.Error("Проблемы COM при работе с officeviewer");
            }
        }

        #region IPowerPointForm

        public void PrevSlide()
        {
            try
            {
                // With no slide show yet, the null reference is caught and nothing moves or is
                // reported.
                _slideShowWindow.View.Previous();
                // The number is read back from the view rather than decremented, so the report
                // matches the slide actually shown.
                _currentSlide = _slideShowWindow.View.Slide.SlideNumber;
                SendSourceChangeCommand(new PowerPointSourceMeta
                {
                    CurrentSlide = _currentSlide,
                });
            }
            catch (Exception e)
            {
            }
        }

        public void NextSlide()
        {
            try
            {
                _slideShowWindow.View.Next();
                // As in PrevSlide, the reported slide is the one the view actually landed on.
                _currentSlide = _slideShowWindow.View.Slide.SlideNumber;
                SendSourceChangeCommand(new PowerPointSourceMeta
                {
                    CurrentSlide = _currentSlide,
                });
            }
            catch (Exception e)
            {
            }
        }
        #region slide
        public int CurrentSlide
        {
            get
            {
                return _currentSlide;
            }
            set
            {
                // The first assignment of 1 only records it, without calling GotoSlide and without
                // sending anything back.
                if(!_firstCurrentSlideSetted && value == 1)
                {
                    _currentSlide = 1;
                    _firstCurrentSlideSetted = true;
                    return; 
                }
                try
                {
                    int slidesCount = _slideShowWindow.Presentation.Slides.Count;
                    bool outOfRange = value < 1 || value > slidesCount;
                    if (outOfRange)
                    {
                        // Out-of-range values are clamped, and the clamped value is sent back so
                        // the sender learns the real slide. With 10 slides, 15 becomes 10 and 0
                        // becomes 1.
                        int valueToSet = value < 1 ? 1 : slidesCount;
                        _slideShowWindow.View.GotoSlide(valueToSet);
                        try {
                            SendSourceChangeCommand(new PowerPointSourceMeta
                            {
                                CurrentSlide = valueToSet,
                            });
                        }
                        catch(Exception ee) {

                        }
                        _currentSlide = valueToSet;
                    }
                    else
                    {
                        // An in-range value is applied without sending a change back.
                        _slideShowWindow.View.GotoSlide(value);
                        _currentSlide = value;
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // On any failure, such as no slide show yet, the last known slide is
                        // reported so the sender's value is corrected, and the error is logged.
                        SendSourceChangeCommand(new PowerPointSourceMeta
                        {
                            CurrentSlide = _currentSlide
                        });
                        logger.ErrorException("Error while changing current powerpoint slide.", ex);
                    }
                    catch { }
                }
                // Any assignment that reaches the slide show ends the first-value shortcut, even
                // one that failed.
                _firstCurrentSlideSetted = true;
            }
        }
        #endregion

        #endregion

        #endregion

        #region EVENTS

        private void OnPresentationOpen(Presentation pres)
        {
            // Other presentations opened in the same PowerPoint instance are ignored.
            if (pres.FullName != _pathToDownloadedFile) return;
            try
            {
                var slideShowSettings = pres.SlideShowSettings;
                // Kiosk mode with looping, so the show runs until stopped.
                slideShowSettings.ShowType = PpSlideShowType.ppShowTypeKiosk;
                slideShowSettings.LoopUntilStopped = Microsoft.Office.Core.MsoTriState.msoTrue;
                slideShowSettings.Run();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // The show does not begin: the opening thread stops waiting for it.
                _openedEvent.Set();
            }
        }

        private void OnPresentationSlideShowBegin(SlideShowWindow window)
        {
            if (window.Presentation.FullName != _pathToDownloadedFile) return;

            // From here on, navigation and bounds code can reach the show through this field.
            _slideShowWindow = window;
            var hwnd = (IntPtr) _slideShowWindow.HWND;

            var slideShowFormWrapper = new WindowWrapper(hwnd);
            // Reparents the show's top-level window into the panel, embedding it in the form.
            WinAPI.SetParent(slideShowFormWrapper.Handle, _wrapperPanel.Handle);
            UpdatePresentationBounds();
            // After 200 ms the bounds are applied again on the UI thread, then the slide number
            // and count are sent from the pool thread.
            ThreadPool.QueueUserWorkItem(a =>
                {
                    Thread.Sleep(200);
                    Invoke(new Action(UpdatePresentationBounds));
                    SendPresentationInfo();
                });
            // Lets the opening thread release the mutex.
            _openedEvent.Set();
        }

        #endregion

        /// <summary>
        /// Presents a raw window handle as an IWin32Window.
        /// </summary>
        private class WindowWrapper : IWin32Window
        {
            private readonly IntPtr _hwnd;

            public WindowWrapper(IntPtr handle)
            {
                _hwnd = handle;
            }

            public IntPtr Handle
            {
                get { return _hwnd; }
            }
        }
    }
}
