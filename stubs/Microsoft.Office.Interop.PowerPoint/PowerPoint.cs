// Stand-in for PowerPoint's interop assembly (PowerPoint itself, a host program, is not here): a
// plain PowerPoint with the members the PowerPoint plugin calls. It counts a presentation's slides
// in its .pptx package and runs the slide show in a window of its own, whose handle the code may
// re-parent, painting there the presentation's name and the show's state. Sizes and positions are
// in points (72 to the inch; the screen has 96 pixels to the inch).
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);

    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);

    public enum PpSlideShowType
    {
        ppShowTypeSpeaker = 1,
        ppShowTypeWindow = 2,
        ppShowTypeKiosk = 3
    }

    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
        }

        public Presentations Presentations { get; private set; }

        /// <summary>
        /// Kept only: the presentations here have no macros.
        /// </summary>
        public MsoAutomationSecurity AutomationSecurity { get; set; }

        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;

        internal void OnAfterPresentationOpen(Presentation presentation)
        {
            var handler = AfterPresentationOpen;
            if (handler != null) handler(presentation);
        }

        internal void OnSlideShowBegin(SlideShowWindow window)
        {
            var handler = SlideShowBegin;
            if (handler != null) handler(window);
        }
    }

    public class Presentations
    {
        private readonly Application _application;

        internal Presentations(Application application)
        {
            _application = application;
        }

        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            var presentation = new Presentation(_application, FileName);
            _application.OnAfterPresentationOpen(presentation);
            return presentation;
        }
    }

    public class Presentation
    {
        internal SlideShowWindow Show;

        internal Presentation(Application application, string fileName)
        {
            using (var package = ZipFile.OpenRead(fileName))
                Slides = new Slides { Count = package.Entries.Count(e => Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$")) };
            FullName = fileName;
            SlideShowSettings = new SlideShowSettings(application, this);
        }

        public string FullName { get; private set; }
        public Slides Slides { get; private set; }
        public SlideShowSettings SlideShowSettings { get; private set; }

        /// <summary>
        /// Ends the slide show, if one runs.
        /// </summary>
        public void Close()
        {
            if (Show != null) Show.End();
        }
    }

    public class Slides
    {
        public int Count { get; internal set; }
    }

    public class Slide
    {
        public int SlideNumber { get; internal set; }
    }

    public class SlideShowSettings
    {
        private readonly Application _application;
        private readonly Presentation _presentation;

        internal SlideShowSettings(Application application, Presentation presentation)
        {
            _application = application;
            _presentation = presentation;
            ShowType = PpSlideShowType.ppShowTypeSpeaker;
            LoopUntilStopped = MsoTriState.msoFalse;
        }

        public PpSlideShowType ShowType { get; set; }
        public MsoTriState LoopUntilStopped { get; set; }

        /// <summary>
        /// Starts the show on the first slide, in a window created on the calling thread.
        /// </summary>
        public SlideShowWindow Run()
        {
            var window = new SlideShowWindow(_presentation, this);
            _presentation.Show = window;
            _application.OnSlideShowBegin(window);
            return window;
        }
    }

    public class SlideShowWindow
    {
        private readonly Control _window = new Control { BackColor = Color.White, Bounds = Screen.PrimaryScreen.Bounds };
        private readonly string _show;
        private float _left, _top, _width, _height;

        internal SlideShowWindow(Presentation presentation, SlideShowSettings settings)
        {
            Presentation = presentation;
            View = new SlideShowView(this, settings.LoopUntilStopped == MsoTriState.msoTrue);
            _show = settings.ShowType.ToString().Substring("ppShowType".Length) + " show" + (View.Loops ? ", looping" : "");
            _window.Paint += (sender, e) => e.Graphics.DrawString(Path.GetFileName(Presentation.FullName) + "\nSlide " +
                View.Slide.SlideNumber + " of " + Presentation.Slides.Count + "\n" + _show, _window.Font, Brushes.Black, 10, 10);
        }

        public Presentation Presentation { get; private set; }
        public SlideShowView View { get; private set; }

        public int HWND
        {
            get { return _window.Handle.ToInt32(); }
        }

        public float Left
        {
            get { return _left; }
            set { _left = value; OnWindowThread(() => MoveOnScreen(Pixels(value), null)); }
        }

        public float Top
        {
            get { return _top; }
            set { _top = value; OnWindowThread(() => MoveOnScreen(null, Pixels(value))); }
        }

        public float Width
        {
            get { return _width; }
            set { _width = value; OnWindowThread(() => _window.Width = Pixels(value)); }
        }

        public float Height
        {
            get { return _height; }
            set { _height = value; OnWindowThread(() => _window.Height = Pixels(value)); }
        }

        /// <summary>
        /// As the plugin expects of PowerPoint once the window is re-parented: Left and Top are
        /// places on the screen; a setter reads the window's place on the screen, puts its value
        /// in and, if that changed it, moves the window there, which a child window takes as a
        /// place in its parent. So Top = -(parent's top on the screen) then Left = 0 bring the
        /// window to its parent's corner, and for a parent at x = 0, Top = 0 alone does.
        /// </summary>
        private void MoveOnScreen(int? left, int? top)
        {
            var onScreen = _window.PointToScreen(Point.Empty);
            var place = new Point(left ?? onScreen.X, top ?? onScreen.Y);
            if (place != onScreen) _window.Location = place;
        }

        private static int Pixels(float points)
        {
            return (int)Math.Round(points * 96 / 72);
        }

        internal void Repaint()
        {
            OnWindowThread(_window.Invalidate);
        }

        internal void End()
        {
            OnWindowThread(_window.Dispose);
        }

        private void OnWindowThread(Action action)
        {
            if (_window.InvokeRequired) _window.BeginInvoke(action);
            else action();
        }
    }

    public class SlideShowView
    {
        private readonly SlideShowWindow _window;

        internal SlideShowView(SlideShowWindow window, bool loops)
        {
            _window = window;
            Loops = loops;
            Slide = new Slide { SlideNumber = 1 };
        }

        internal bool Loops { get; private set; }

        public Slide Slide { get; private set; }

        /// <summary>
        /// A looping show goes on from the last slide to the first; another stays on the last.
        /// </summary>
        public void Next()
        {
            var count = _window.Presentation.Slides.Count;
            GotoSlide(Slide.SlideNumber < count ? Slide.SlideNumber + 1 : Loops ? 1 : count);
        }

        public void Previous()
        {
            GotoSlide(Slide.SlideNumber > 1 ? Slide.SlideNumber - 1 : Loops ? _window.Presentation.Slides.Count : 1);
        }

        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoFalse)
        {
            if (Index < 1 || Index > _window.Presentation.Slides.Count) throw new ArgumentOutOfRangeException("Index");
            Slide = new Slide { SlideNumber = Index };
            _window.Repaint();
        }
    }
}
