/*
 * Host form that plays the source URL through the SQXEasy library. Init stores the URL and
 * optional aspect ratio before the base init. OnInited then loads the library, reopens the stream
 * into the control wrapper's window and starts it, passing failure codes to the host's Error.
 * Dispose closes the stream and frees the library.
 */
using ManagedSQX;
using System;
using System.Windows.Forms;

namespace NordeviaStreamVideoPlugin.UI
{
    public class MainForm : Plugins.UI.BasePluginForm
    {

        #region Fields (8)

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Held in a field so the delegate given to SetErrorFn stays referenced for the life of the
        /// form.
        /// </summary>
        private readonly SQXERRORFN _errorCallback;

        /// <summary>
        /// Set by SQX.Load and released in FreeResources; it is zero until OnInited runs.
        /// </summary>
        private IntPtr _libraryHandle = IntPtr.Zero;

        private readonly SQXEasy SQX = new SQXEasy();

        private string _url;

        /// <summary>
        /// OnInited closes any previous handle before reopening, so the form holds at most one open
        /// stream.
        /// </summary>
        private IntPtr _sqxOpenHandle = IntPtr.Zero;

        #endregion Fields

        #region Constructors (1)

        public MainForm()
        {
            InitializeComponent();
            // Decoding progress comes through the same callback as the errors.
            _errorCallback = (hSQX, error, userData) => { if (error != SQXERROR.SQXERROR_DECODED_FIRST_FRAME) ReportIfError(error, "SQX"); };
        }

        #endregion Constructors

        #region Methods (6)

        // Protected Methods (3) 

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            FreeResources();
            base.Dispose(disposing);
        }

        public override void Init(Interfaces.ISourceMeta source)
        {
            NordeviaStreamVideoSourceMeta streamVideoSource = (NordeviaStreamVideoSourceMeta)source;
            _url = source.ContentURL;

            if (streamVideoSource.AspectRatio != null)
                AspectRatio = streamVideoSource.AspectRatio;

            base.Init(source);
        }

        protected override Plugins.SourceCreation.SourceCreator CreateSourceCreator()
        {
            return new SourceCreation.NordeviaStreamVideoSourceCreator();
        }

        protected override void OnInited(string pathToDownloadedFile)
        {
            try
            {
                // A failed load is reported, but execution still goes on to Open.
                var loadError = SQX.Load(out _libraryHandle);
                if (loadError != SQXERROR.SQXERROR_NO_ERROR)
                    ReportIfError(loadError, "SQX.Load");

                if (_sqxOpenHandle != IntPtr.Zero)
                {
                    SQX.Close(_sqxOpenHandle);
                    _sqxOpenHandle = IntPtr.Zero;
                }
                // When Open fails, no callback, window or start is set up and only the open error
                // is reported.
                var openError = SQX.Open(_url, ref _sqxOpenHandle);
                if (openError == SQXERROR.SQXERROR_NO_ERROR)
                {
                    SQX.SetErrorFn(_sqxOpenHandle, _errorCallback, IntPtr.Zero);
                    SQX.SetWindow(_sqxOpenHandle, _controlWrapper.Handle);
                    ReportIfError(SQX.Start(_sqxOpenHandle), "SQX.Start");
                }
                else
                    ReportIfError(openError, "SQX.Open");

                // This runs even after reported load, open or start errors; only a thrown
                // exception skips it.
                base.OnInited(pathToDownloadedFile);
            }
            catch (Exception e)
            {
                Error("SQXEasy error", e);
            }
        }

        /// <summary>
        /// Reports any non-OK code to the host, using the enum name as the message. SQXERROR_NO_ERROR is
        /// ignored.
        /// </summary>
        private void ReportIfError(SQXERROR error, string caller)
        {
            if (error != SQXERROR.SQXERROR_NO_ERROR)
                Error("SQXEasy error", new Exception(error.ToString()));
        }

        // Private Methods (2) 

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        private void FreeResources()
        {
            try
            {
                // Close and Free are called with whatever handles are held, zero included. Any
                // exception is swallowed so that Dispose still reaches the base.
                SQX.Close(_sqxOpenHandle);

                SQX.Free(_libraryHandle);
            }
            catch
            {
            }
        }

        #endregion Methods

        #region Properties (2)

        private string _aspectRatio;
        /// <summary>
        /// Written by Init and by the controller on each source change that carries a ratio.
        /// </summary>
        public string AspectRatio
        {
            get { return _aspectRatio; }
            set { _aspectRatio = value; }
        }

        public virtual string Url
        {
            get { return _url; }
        }

        #endregion Properties
    }
}
