/*
 * Shows a remote desktop through an embedded VNC viewer control, displaying only a chosen
 * rectangle of it scaled into the host area. Init keeps the source meta, and OnInited wires
 * events, parses the address and connects asynchronously. The connected handler reports the remote
 * screen size and fills in a missing cut. The cut runs between the corners RgbPosition and
 * RgbSize. SetCut fits the panel to the host area, letterboxed to the stored ratio unless it is
 * "no", then scales and shifts the viewer so only the cut shows.
 */
using System;
using System.Windows.Forms;
using VNC.SourceCreation;
using Plugins.ProcessCommunication;
using Interfaces;
using System.Drawing;
using NLog;

namespace VNC.UI
{
    public partial class VNCForm : Plugins.UI.BasePluginForm
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kept from Init so that OnInited, which runs later, can read the address and password;
        /// OnInited does nothing while it is null.
        /// </summary>
        private ISourceMeta initSourceMeta;
        /// <summary>
        /// Holds either "no", meaning fill the host area, or a ratio written with double.ToString
        /// that SetCut reads back with double.Parse.
        /// </summary>
        private string _aspectRatio;

	    public VNCForm()
	    {
	        InitializeComponent();
        }

        private void VNCForm_SizeChanged(object sender, EventArgs e)
        {
            // Reassigning the ratio recomputes it from the current cut and lays the panel out
            // again.
            AspectRatio = _aspectRatio;
        }

        protected override Plugins.SourceCreation.SourceCreator CreateSourceCreator()
        {
            return new VNCSourceCreator();
        }

        public override void Init(ISourceMeta source)
        {
            initSourceMeta = source;
            _aspectRatio = initSourceMeta.AspectRatio;
            base.Init(source);
        }

        protected override void OnInited(string pathToDownloadedFile)
        {
            base.OnInited(pathToDownloadedFile);
            if (initSourceMeta != null)
            {
                try
                {
                    _controlWrapper.SizeChanged += (sender, args) =>
                        {
                            // The panel first takes the whole host area; SetCut then shrinks and
                            // centres it as the ratio requires.
                            panel1.Size = _controlWrapper.Size;
                            panel1.Location = new Point(0, 0);
                            SetCut();
                        };

                    viewerX.StretchMode = ViewerX.ScreenStretchMode.ssmStretch;
					viewerX.MessageBoxes = false;
					viewerX.Password = initSourceMeta.ContentURLPassword;
                    viewerX.ConnectedEvent += viewerX_ConnectedEvent;
                    viewerX.Disconnected += viewerX_Disconnected;
                    if (initSourceMeta.ContentURL.IndexOf(':') != -1)
                    {
						viewerX.HostIP = initSourceMeta.ContentURL.Split(':')[0];
						viewerX.Port = int.Parse(initSourceMeta.ContentURL.Split(':')[1]);
                    }
                    else
                    {
						viewerX.HostIP = initSourceMeta.ContentURL;
						viewerX.Port = 5900;
                    }
                }
                catch (Exception e)
                {
                    logger.ErrorException("Error while init VNC.", e);
                }

                try
                {
                    viewerX.ConnectAsync();
                }
                catch (Exception e)
                {
                    logger.Error("При соединении с удаленным рабочим столом по адресу " + initSourceMeta.ContentURL +
                                 " произошла ошибка: " + e.Message);
                }
            }
        }

        private void viewerX_Disconnected(object sender, EventArgs e)
        {
            Error("ViewerX VNC disconnected.", null);
        }

        void viewerX_ConnectedEvent(object sender, EventArgs e)
        {
            // The remote screen size is read here, once connected, and reported to the other
            // process as the media size.
            MediaSize = new Size(viewerX.ScreenWidth, viewerX.ScreenHeight);

            VNCSourceMeta vncSourceMeta;
            try
            {
                vncSourceMeta = new VNCSourceMeta();
                vncSourceMeta.MediaSize = MediaSize;
                SendSourceChangeCommand(vncSourceMeta);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error sending VNC meta.", ex);
            }

            // A zero corner component means no cut was given, so the full remote width or height
            // is used; writing the field bypasses the setter's range check.
            if (RgbSize.X == 0)
                rgbSize.X = viewerX.ScreenWidth;
            if (RgbSize.Y == 0)
                rgbSize.Y = viewerX.ScreenHeight;
            
            AspectRatio = _aspectRatio;
        }

        public override Point RgbPosition
        {
            get
            {
                return base.RgbPosition;
            }
            set
            {
                // A corner beyond the remote screen is dropped silently, and the previous value
                // stays.
                if (value.X > viewerX.ScreenWidth || value.Y > viewerX.ScreenHeight)
                    return;

                base.RgbPosition = value;

                if (viewerX.Connected)
                    SetCut();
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
                if (value.X > viewerX.ScreenWidth || value.Y > viewerX.ScreenHeight)
                    return;

                base.RgbSize = value;

                if (viewerX.Connected)
                    SetCut();
            }
        }

        public string AspectRatio
        {
            get
            {
                return _aspectRatio;
            }
            // Apart from "no", the value given is not stored: the ratio comes from the cut, so
            // position (0,0) with corner (1600,1000) stores "1.6".
            set
            {
                // A null value keeps the aspect, as any value other than "no" does.
                if(!"no".Equals(value))
                    _aspectRatio = ((double)(RgbSize.X - RgbPosition.X) / (double)(RgbSize.Y - RgbPosition.Y)).ToString();
                else
                    _aspectRatio = "no";

                SetCut();
            }
        }

        /// <summary>
        /// Example: with a host area of 800x400, ratio 1.6 is below 2.0, so the panel becomes
        /// 640x400 at (80,0). A cut from (400,250) to (1200,750) on a 1600x1000 screen makes the
        /// viewer 1280x800 at (-320,-200), so the cut exactly fills the panel. A zero-size cut
        /// makes the integer division throw, and the catch logs it.
        /// </summary>
        private void SetCut()
        {
            try
            {
                if (AspectRatio.Equals("no"))
                {
                    panel1.Width = _controlWrapper.Width;
                    panel1.Height = _controlWrapper.Height;
                    panel1.Location = new Point(0, 0);
                }
                else
                {
                    double vncAR = double.Parse(AspectRatio);
                    double currentAR = (double)_controlWrapper.Width / (double)_controlWrapper.Height;

                    // A target wider than the host area fills its width and is centred vertically;
                    // otherwise it fills the height and is centred horizontally.
                    if (vncAR > currentAR)
                    {
                        panel1.Width = _controlWrapper.Width;
                        panel1.Height = (int)(panel1.Width / vncAR);
                        panel1.Location = new Point(0, (_controlWrapper.Height - panel1.Height) / 2);
                    }
                    else
                    {
                        panel1.Height = _controlWrapper.Height;
                        panel1.Width = (int)(panel1.Height * vncAR); ;
                        panel1.Location = new Point((_controlWrapper.Width - panel1.Width) / 2, 0);
                    }
                }

                viewerX.Width = panel1.Width * viewerX.ScreenWidth / (RgbSize.X - RgbPosition.X);
                viewerX.Height = panel1.Height * viewerX.ScreenHeight / (RgbSize.Y - RgbPosition.Y);
                viewerX.Location = new Point(-RgbPosition.X * viewerX.Width / viewerX.ScreenWidth, -RgbPosition.Y * viewerX.Height / viewerX.ScreenHeight);
            }
            catch (Exception e)
            {
                logger.ErrorException("Error set cut. VNC.", e);
            }
        }

        private void VNCForm_Resize(object sender, EventArgs e)
        {
            // SetCut runs only once connected, since its scaling uses the viewer's screen size.
            if (viewerX.Connected)
                SetCut();
        }
    }
}
