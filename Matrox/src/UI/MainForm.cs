/*
 * Shows one capture input of the Matrox API inside a plugin form: the API draws straight into the
 * window handle of _matroxPanel, which sits in a black _viewFrame inside the base's
 * _controlWrapper. OnInited rebuilds the layout and, when Init gave an input id, ConnectAsync
 * starts a thread that polls GetInputs until the input is available. That thread then colours the
 * panel, connects it by handle and starts another thread that polls the input's size into
 * MediaSize. Each API call is made through Invoke on the form's thread, and changes of media size,
 * wrapper size or aspect ratio run Crop to refit the panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using Matrox.MatroxAPIInterop;
using Matrox.Properties;
using Matrox.SourceCreation;
using Plugins.SourceCreation;
using Plugins.UI;
using UITools;

namespace Matrox.UI
{
    public class MainForm : BasePluginForm
    {
        /// <summary>
        /// Both polling loops try up to 10 times with 500 ms pauses, about five seconds in all.
        /// </summary>
        private const int RefreshForMatrixSourceCount = 10;
        private const int RefreshForMatrixSourceTimeOut = 500; 

        private readonly IMatroxApi _matroxProxy;
        private string _aspectRatio;
        private readonly Panel _viewFrame = new Panel { BackColor = Color.Black };
        private readonly Panel _matroxPanel = new Panel();
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        /// <summary>
        /// Reached from background threads through MediaSize, so it re-enters itself on the form's
        /// thread before touching controls.
        /// </summary>
        private void Crop()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(Crop));
            }
            else
            {
                try
                {
                    // Crops the whole media frame to the wrapper size. Aspect ratio is kept unless
                    // AspectRatio is null or exactly "no", as in the preview.
                    CropController.Crop(MediaSize, _controlWrapper.Size, new Point(0, 0), new Point(MediaSize.Width, MediaSize.Height),
                        _viewFrame, _matroxPanel, AspectRatio != null && !AspectRatio.Equals("no"));
                }
                catch (Exception) { }
            }
        }
        public IntPtr GetHandle()
        {
            return _matroxPanel.Handle;
        }

        /// <summary>
        /// The setter crops on every assignment, so assigning the current value, as the handlers
        /// below do, is how a refit is forced.
        /// </summary>
        public string AspectRatio
        {
            get
            {
                return _aspectRatio;
            }
            set
            {
                _aspectRatio = value;
                Crop();
            }
        }

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        public MainForm(IMatroxApi matroxProxy)
        {
            InitializeComponent();
            _matroxProxy = matroxProxy;
            Shown += MainFormShown;
        }

        private void MainFormShown(object sender, EventArgs e)
        {
            // Refits once the form has real sizes on screen.
            AspectRatio = _aspectRatio;
        }

        /// <summary>
        /// Zero-based index into the list GetInputs returns; set from the source meta in Init and
        /// again by ConnectSync.
        /// </summary>
        public int? InputId { get; private set; }

        public override void Init(ISourceMeta source)
        {
            base.Init(source);
            var matroxSourceMeta = (MatroxSourceMeta)source;
            InputId = matroxSourceMeta.MetaInputId;
            if (source.AspectRatio != null)
            {
                // A null aspect ratio in the source keeps the current value.
                _aspectRatio = source.AspectRatio;
            }
        }
        protected override SourceCreator CreateSourceCreator()
        {
            return new MatroxSourceCreator();
        }
      
        protected override void OnInited(string pathToDownloadedFile)
        {
            try
            {
                base.OnInited(pathToDownloadedFile);
                // Clears the base's controls and rebuilds the root panel; header state is
                // reapplied from the fields saved before the clear.
                Controls.Clear();

                InitRootPanel();
                ShowHeader = _showHeader;
                HeaderText = _headerText;

                _controlWrapper.Controls.Add(_viewFrame);

                _viewFrame.Controls.Add(_matroxPanel);
                // Docking is turned off because Crop positions and sizes both panels itself.
                _viewFrame.Dock = DockStyle.None;
                _viewFrame.Size = _controlWrapper.Size;
                _viewFrame.Top = 0;
                _viewFrame.Left = 0;

                _matroxPanel.Dock = DockStyle.None;
                _matroxPanel.Size = _viewFrame.Size;
                _matroxPanel.Top = 0;
                _matroxPanel.Left = 0;

                if(InputId.HasValue)
                {
                    // Connecting runs on its own thread, so OnInited returns without waiting for
                    // the input.
                    ConnectAsync(InputId.Value);
                }

                // Subscribed after the panels are in place, so each later resize of the wrapper
                // refits them.
                _controlWrapper.SizeChanged += ControlWrapperSizeChanged;
                AspectRatio = _aspectRatio;
            }
            catch (Exception e)
            {
                Error(string.Empty, e);
            }
        }

        private void ControlWrapperSizeChanged(object sender, EventArgs e)
        {
            AspectRatio = _aspectRatio;
        }

        public override Size MediaSize
        {
            get { return base.MediaSize; }
            set
            {
                int oldWidth = base.MediaSize.Width;
                int oldHeight = base.MediaSize.Height;
                
                base.MediaSize = value;
               
                // Crops only on a real change, so setting the same size again from the polling
                // thread does nothing.
                if (oldHeight != value.Height || oldWidth != value.Width) Crop();
            }
        }

        private void StartRefreshMediaSizeForSource()
        {
            if (!InputId.HasValue) return;

            for (int i = 0; i < RefreshForMatrixSourceCount; i++)
			{
			    try
			    {
			        List<Input> inputs = null;
			        try
			        {
                        Invoke(new Action(() =>
                        {
                            try
                            {
                                inputs = _matroxProxy.GetInputs();
                            }
                            catch (Exception)
                            {
                            }
                        }));
			        }
			        catch (Exception e)
			        {
			        }

			        // A failing GetInputs inside Invoke leaves inputs null and ends polling at
			        // once.
			        if (inputs == null) return;
			        // An id beyond the list throws here; the catch below swallows it, and the loop
			        // sleeps and tries again.
			        int width = (int)inputs[InputId.Value].Width;
			        int height = (int)inputs[InputId.Value].Height;
			        // Stops after the first size change; while the size matches, polling goes on
			        // for all ten tries. With the fixed inputs of the API class above, 600 by 800
			        // replaces a different size on the first pass.
			        if (width != MediaSize.Width || height != MediaSize.Height)
			        {
			            MediaSize = new Size(width, height);
			            break;
			        }
			    }
			    catch (Exception e)
			    {
			    }
				
				Thread.Sleep(RefreshForMatrixSourceTimeOut);
			}
        }

        private bool WaitForActiveInput(int inputId)
        {
            bool result = false;

            for (int i = 0; i < RefreshForMatrixSourceCount; i++)
            {
                try
                {
                    List<Input> inputs = null;
                    try
                    {
                        Invoke(new Action(() =>
                        {
                            try
                            {
                                inputs = _matroxProxy.GetInputs();
                            }
                            catch (Exception)
                            {
                            }
                        }));
                    }
                    catch (Exception e)
                    {
                    }
                    // A null list or an id out of range throws here; the catch treats that as not
                    // yet available, and the loop waits and retries.
                    if (inputs[inputId].Available)
                    {
                        result = true;
                        break;
                    }
                }
                catch
                {
                }

                Thread.Sleep(RefreshForMatrixSourceTimeOut);
            }

            return result;

        }

        public uint StreamId { get; private set; }
        private void ConnectSync(int inputId)
        {
            try
            {
                if (!WaitForActiveInput(inputId)) return;


                // Runs only once the input is available, painting the panel in the colour the API
                // reports.
                Invoke(new Action(() => _matroxPanel.BackColor = _matroxProxy.GetMatroxColor()));

                if (inputId >= 0) InputId = inputId; else return;
          
                try
                {
                    bool enableSuccess = false;
                    // The panel handle is passed as a 32-bit int; the returned id is stored in
                    // StreamId even when enableSuccess comes back false.
                    Invoke(new Action(() => { StreamId = _matroxProxy.ConnectForm((uint)inputId, GetHandle().ToInt32(), out enableSuccess); }));
                    if (!enableSuccess) return;

                    // Size polling starts only after a successful connection, so MediaSize follows
                    // the connected input.
                    Thread t = new Thread(StartRefreshMediaSizeForSource) { IsBackground = true };
                    t.Start();
                }
                catch (Exception e)
                {
                }
            }
            catch
            {
            }
        }

        public void ConnectAsync(int inputId)
        {
            // Keeps the wait of up to five seconds off the form's thread; ConnectSync's Invoke
            // calls need that thread free to run them.
            new Thread(() => ConnectSync(inputId)).Start();
        }

    }
}
