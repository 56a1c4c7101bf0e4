/*
 * Shows a downloaded image inside the plugin window. A picture box is stretched inside an inner
 * frame, and the shared crop routine lays them out. OnInited reads the file, defaults the region,
 * records the media size, reports the metadata, then shows and crops the image. After that,
 * wrapper resizes, aspect-ratio changes and region changes each run the crop again, except the
 * resize and region paths skip it once an error has been reported.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using NLog;

using Image.SourceCreation;
using Plugins.UI;
using Plugins.ProcessCommunication;
using Plugins;
using Interfaces;
using Image.ProcessCommunication;
using PluginsSourceCreation = Plugins.SourceCreation;

namespace Image.UI
{
    public partial class MainForm : BasePluginForm
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed to the crop routine together with the picture box, which lays both out inside the
        /// wrapper.
        /// </summary>
        private readonly Control _viewFrame = new Control
        {
            BackColor = Color.Black,
            Location = new Point(0, 0)
        };

        /// <summary>
        /// Read by Crop. It is set without cropping in Init, and with cropping through the
        /// AspectRatio property.
        /// </summary>
        private string _aspectRatio;

        public MainForm()
        {
            InitializeComponent();
            // The frame fills the whole wrapper until the first crop resizes it.
            _controlWrapper.Controls.Add(_viewFrame);
            _viewFrame.Width = _controlWrapper.Width;
            _viewFrame.Height = _controlWrapper.Height;
            _viewFrame.Controls.Add(contentImageBox);
            // StretchImage makes the picture follow whatever size the crop gives the box.
            contentImageBox.SizeMode = PictureBoxSizeMode.StretchImage;

        }

        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            if (!(this.WasError()))
            {
                Crop();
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

        public string AspectRatio
        {
            get { return _aspectRatio; }
            set 
            { 
                _aspectRatio = value;
                // Cropping runs right away, even before an image is loaded, and Crop logs any
                // failure instead of throwing.
                Crop();
            }
        }

        public override void Init(ISourceMeta source)
        {
            // This sets the field, not the property, so no crop runs before the base init.
            _aspectRatio = source.AspectRatio;
            base.Init(source);
        }

        PictureBox contentImageBox = new PictureBox();
        System.Drawing.Image image = null;
        private void SetImage()
        {
            if (image != null)
            {
                contentImageBox.Image = image;
            }
        }

        /// <summary>
        /// Hands the media size, the wrapper size and the selected region to the shared routine.
        /// Exceptions are logged and swallowed, so a failed crop leaves the form open.
        /// </summary>
        private void Crop()
        {
            try
            {
                // A null ratio keeps the aspect, as any value other than "no" does.
                UITools.CropController.Crop(MediaSize, new Size(_controlWrapper.Width, _controlWrapper.Height),
                    RgbPosition, RgbSize, _viewFrame, contentImageBox, !"no".Equals(_aspectRatio));
            }
            catch (Exception ex)
            {
                logger.ErrorException("Не удалось обрезать границы окна. Плагин Image.", ex);
            }
        }
        protected override PluginsSourceCreation.SourceCreator CreateSourceCreator()
        {
            return new ImageSourceCreator();
        }

        protected override void OnInited(string pathToDownloadedFile)
        {
            try
            {
                image = System.Drawing.Image.FromFile(pathToDownloadedFile);
                // A zero dimension means no region was given, so it falls back to the full image.
                // For example, a 1920x1080 file with rgbSize (0,0) shows the whole 1920x1080.
                if (rgbSize.X == 0) rgbSize.X = image.Width;
                if (rgbSize.Y == 0) rgbSize.Y = image.Height;
                MediaSize = new Size(image.Width, image.Height);
                try
                {
                    ImageSourceMeta newMeta = new ImageSourceMeta();
                    newMeta.MediaSize = MediaSize;
                    newMeta.RGBSize = RgbSize;
                    // If the metadata cannot be sent, this is logged, and the image is still
                    // shown.
                    this.SendSourceChangeCommand(newMeta);
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error sending meta data. Image plugin.", ex);
                }
                SetImage();
                Crop();
                // Subscribing only after the first crop means resizes recrop only an image that
                // loaded successfully.
                _controlWrapper.SizeChanged += MainForm_SizeChanged;
                base.OnInited(pathToDownloadedFile);
            }
            catch (Exception ex)
            {
                // Any failure, including an unreadable file, goes to Error instead of being
                // thrown.
                Error("Error in initing image.", ex);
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
                // Out-of-range positions are dropped silently. With an 800x600 image, (900,0) is
                // ignored, while (800,600) is accepted because the check uses <=.
                if (value.X <= MediaSize.Width && value.Y <= MediaSize.Height)
                {
                    base.RgbPosition = value;
                    if (!this.WasError())
                    {
                        Crop();
                    }
                }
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
                // The size is checked on its own against the media size, regardless of the current
                // position.
                if (value.X <= MediaSize.Width && value.Y <= MediaSize.Height)
                {
                    base.RgbSize = value;
                    if (!this.WasError())
                    {
                        Crop();
                    }
                }
            }
        }
    }
}
