/*
 * Shows a text source as an HTML page in an embedded CEF browser. SetText builds the page from a
 * TextSourceMeta into _html. Either the BrowserCreated handler or SetText itself then loads it,
 * whichever comes later. After each load, script hides the scrollbars, and a size handler keeps
 * the browser filling the wrapper control.
 */
using Plugins.ProcessCommunication;
using Plugins.UI;
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Interfaces;
using Plugins.SourceCreation;
using NLog;
using Xilium.CefGlue.WindowsForms;
using Xilium.CefGlue;

namespace Text.UI
{
    public partial class TextForm : BasePluginForm
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private string guid = Guid.NewGuid().ToString();
        /// <summary>
        /// Stays empty until SetText runs, so a browser created before then loads an empty page.
        /// </summary>
        private string _html = string.Empty;

        public TextForm()
        {
            InitializeComponent();
            // The page is loaded only once the browser exists; HTML built after that is loaded by
            // SetText itself.
            cefWebBrowser.BrowserCreated += new EventHandler(TextForm_BrowserCreated);
            cefWebBrowser.LoadEnd += new EventHandler<LoadEndEventArgs>(TextForm_LoadEnd);
        }
        /// <summary>
        /// Also called directly by SetText to reload the page whenever the HTML changes after
        /// creation.
        /// </summary>
        private void TextForm_BrowserCreated(object sender, EventArgs e)
        {
            try
            {
                // Loads the HTML as a string under a fixed URL instead of navigating to a file. A
                // failure is logged, not thrown.
                cefWebBrowser.Browser.GetMainFrame().LoadString(_html, @"http:\\text");
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error navigate web page.", ex);
            }
        }
        private void TextForm_LoadEnd(object sender, LoadEndEventArgs e)
        {
            try
            {
                // Runs after every page load to hide scrollbars on the body. Any error is ignored.
                cefWebBrowser.Browser.GetMainFrame().ExecuteJavaScript("document.body.style.overflow = 'hidden';", "", 0);
            }
            catch (Exception)
            { }
        }

        protected override Plugins.SourceCreation.SourceCreator CreateSourceCreator()
        {
            return new SourceCreation.TextSourceCreator();
        }

        public override void Init(Interfaces.ISourceMeta source)
        {
            // The page is built before base initialisation, and a meta that is not a
            // TextSourceMeta throws here.
            SetText((TextSourceMeta)source);
            base.Init(source);
        }

        public void SetText(TextSourceMeta textSource)
        {
            string tickerClassName = "";
            // A null Ticker counts as off, so only an explicit true adds the scrolling class.
            if(textSource.Ticker.HasValue && textSource.Ticker.Value)
                tickerClassName = "marquee";

            // The marquee rules slide the span from one container width to the right across to the
            // left and repeat. Colours and font are HTML-encoded, and a null Size leaves
            // "font-size: px". For example, Size 24 gives "font-size: 24px". The text is
            // percent-decoded, then encoded, so "a%20b" shows as "a b". The script sizes the
            // heading to the window on load and resize. Its line height equals the height, which
            // centres one line vertically.
            this._html = @"
                    <head>
                    <meta charset='UTF-8'>
                    </head>
                    <style>
                      @-webkit-keyframes scroll {
                        0% {
                            -webkit-transform: translate(0, 0);
                            transform: translate(0, 0);
                        }
                        100% {
                            -webkit-transform: translate(-100%, 0);
                            transform: translate(-100%, 0)
                        }
                    }
                    @-moz-keyframes scroll {
                        0% {
                            -moz-transform: translate(0, 0);
                            transform: translate(0, 0);
                        }
                        100% {
                            -moz-transform: translate(-100%, 0);
                            transform: translate(-100%, 0)
                        }
                    }
                    @keyframes scroll {
                        0% {
                            transform: translate(0, 0);
                        }
                        100% {
                            transform: translate(-100%, 0)
                        }
                    }
                    .marquee {
                        display: block;
                        width: 100%;
                        white-space: nowrap;
                        overflow: hidden;
                    }
                    .marquee span {
                        display: inline-block;
                        padding-left: 100%;
                        -webkit-animation: scroll 5s infinite linear;
                        -moz-animation: scroll 5s infinite linear;
                        animation: scroll 10s infinite linear;
                    }
            </style>
            <h1 class='" + tickerClassName + @"'  id='wrapper' 
                style='
                background-color: " + WebUtility.HtmlEncode(textSource.Backcolor) + @";
                color: " + WebUtility.HtmlEncode(textSource.Color) + @";
                font-family: " + WebUtility.HtmlEncode(textSource.Font) + @";
                font-size: " + textSource.Size + @"px;
                text-align: center;
                margin: 0px;
                pading: 0px;
                position: absolute;
                top: 0px;
                left: 0px;'>
                <span>" + WebUtility.HtmlEncode(Uri.UnescapeDataString(textSource.TextString)) + @"</span>
            </h1>
            <script>
                function ready() {
                    var wrapper = document.getElementById('wrapper');
                    wrapper.style.width = window.innerWidth + 'px';
                    wrapper.style.height = window.innerHeight + 'px';
                    wrapper.style.lineHeight = window.innerHeight + 'px';
                }
                document.addEventListener('DOMContentLoaded', ready);
                window.addEventListener('resize', ready);
            </script>";

            // A browser that already exists shows the new page at once.
            if (cefWebBrowser.Browser != null) TextForm_BrowserCreated(this, EventArgs.Empty);
        }
        protected override void OnInited(string pathToDownloadedFile)
        {
            base.OnInited(pathToDownloadedFile);
            // Registered after base initialisation so that every later resize of the wrapper is
            // copied to the browser, which is kept at the origin.
            _controlWrapper.SizeChanged += (object sender, EventArgs args) => 
            {
                this.cefWebBrowser.Size = this._controlWrapper.Size;
                this.cefWebBrowser.Location = new Point(0, 0);
            };
        }
    }
}
