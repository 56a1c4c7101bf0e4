/*
 * Hosts an external program inside a plugin form. Init splits the source's ContentURL into an
 * executable and its arguments, starts the process, waits for its main window, and lays that
 * window over the source's position and size. After that, every move or resize of the form
 * repositions the program's window through MoveWindow, which hides the form itself. Closing the
 * form kills the program.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using UITools;

namespace ApplicationPlugin.UI
{
    public class MainForm : Plugins.UI.BasePluginForm
    {
        /// <summary>Инициализация формы</summary>
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Инициализация формы
        /// </summary>
        /// <param name="source">Данные для инициализации</param>
        public override void Init(ISourceMeta source)
        {
            try
            {
                base.Init(source);
                var appCom = ParseCommandLine(source.ContentURL);
                _applicationProc = Process.Start(appCom.Item1, appCom.Item2);

                // Process.Start can return null when no new process is started, and the form then
                // closes without hosting anything.
                if (_applicationProc == null)
                {
                    Close();
                    return;
                }

                // Программа, завершившаяся без окна, закрывает источник в MoveWindow.
                while (_applicationProc.MainWindowHandle == IntPtr.Zero && !_applicationProc.HasExited)
                {
                    // Polls every 500 ms. Refresh is required because Process caches
                    // MainWindowHandle, and without it the loop would keep seeing the first value
                    // it read.
                    Thread.Sleep(500);
                    _applicationProc.Refresh();
                }

                MoveWindow(source.XYPosition.Value.X, source.XYPosition.Value.Y, source.Size.Value.Width,
                    source.Size.Value.Height);
            }
            catch (Exception ex)
            {
                Error("Error", ex);
            }            
        }

        private Process _applicationProc;
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        /// <summary>
        /// Falls back to the form's own handle only when no process was started; a started process
        /// with no window yet yields IntPtr.Zero.
        /// </summary>
        public IntPtr AppWindowHandle => _applicationProc?.MainWindowHandle ?? Handle;

        #region Внутренние методы

        /// <summary>
        /// Очищает ресурсы, используемые формой.
        /// </summary>
        /// <param name="disposing">Признак того, что управляемые ресурсы должны быть удалены; иначе false</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Методы

        private static Tuple<string, string> ParseCommandLine(string commandLine)
        {
            // Takes the first run of text in single or double quotes, allowing backslash-escaped
            // characters inside it.
            var appPath = Regex.Match(commandLine, "([\"'])(?:(?=(\\\\?))\\2.)*?\\1").Value;

            string app;
            // For example, "\"C:\Tools\app.exe\" -x" gives app "\"C:\Tools\app.exe\"" with its
            // quotes and arguments " -x". An unquoted "notepad.exe a.txt" has no quoted .exe, so
            // it splits at the first space into "notepad.exe" and " a.txt".
            if (!string.IsNullOrEmpty(appPath) && (appPath.EndsWith(".exe\"") || appPath.EndsWith(".exe'")))
            {
                app = appPath;
            }
            else
            {
                app = commandLine.Split(' ').FirstOrDefault();                
            }

            if (app == null)
                throw new Exception("app is null");

            var arg = commandLine.Replace(app, string.Empty);

            return new Tuple<string, string>(app, arg);
        }

        /// <summary>
        /// SizeChanged shares the location handler, so both moving and resizing the form reposition
        /// the hosted window.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "MainForm";
            this.Text = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(MainForm_FormClosing);
            this.LocationChanged += new System.EventHandler(MainForm_LocationChanged);
            this.SizeChanged += new System.EventHandler(MainForm_LocationChanged);
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }


        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_applicationProc != null)
            {
                try
                {
                    // Kill throws if the program has already exited, and that is ignored here.
                    _applicationProc.Kill();
                }
                catch
                {
                    // ignored
                }
            }
        }

        #region MoveWindow


        private void MainForm_LocationChanged(object sender, EventArgs e)
        {
            MoveWindow(Left, Top, Width, Height);
        }

        private void MoveWindow(int x, int y, int width, int height)
        {
            try
            {
                _applicationProc.Refresh();

                // When isShown holds and the program no longer has a main window, the form closes
                // instead of positioning it.
                if (isShown && (_applicationProc.MainWindowHandle == IntPtr.Zero))
                {
                    Close();
                    return;
                }

                // The form hides itself so that only the program's window occupies its bounds.
                Visible = false;

                // Moves, resizes and shows the program's window at the given rectangle, which the
                // move handlers take from the form's Left, Top, Width and Height.
                if (_applicationProc != null && _applicationProc.MainWindowHandle != IntPtr.Zero)
                    WinAPI.SetWindowPos(_applicationProc.MainWindowHandle, HWND_TOPMOST, x, y, width,
                        height, WinAPI.SetWindowPosFlags.IgnoreZOrder | WinAPI.SetWindowPosFlags.ShowWindow);
            }
            catch (Exception)
            {
                
            }
        }
        

        #endregion


        #endregion

        #endregion

        private System.ComponentModel.IContainer components = null;
    }
}
