/*
 * Shows a borderless, always-on-top overlay across the whole virtual desktop and draws incoming
 * line commands on it. Fuchsia is both the back color and the transparency key, so undrawn areas
 * and eraser strokes show what lies beneath. Public operations move themselves onto the UI thread
 * with Invoke before touching the form. Each stroke is drawn at once and also stored with its pen,
 * and OnPaint replays the stored strokes so drawings survive repaints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using NLog;
using Persistence.XSD.Command;

namespace ShowAgent.UI
{
    public partial class DrawingForm : Form
    {
        private bool _isVisible;

        private delegate void CloseFormDelegate();

        private delegate void DrawLineDelegate(lineType line);

        private delegate void MinimizedMaximizedDelegate();

        private delegate void SetTopMostDelegate();

        /// <summary>
        /// Stays zero until the HandleCreated handler below stores the handle; GetHandle returns
        /// this cached value rather than reading Handle.
        /// </summary>
        private nint _handle = 0;
        /// <summary>
        /// Set by the FormClosed handler so that CloseForm returns early for a form that has
        /// already closed.
        /// </summary>
        private bool _isClosed;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds strokes in drawing order for OnPaint to replay. Eraser strokes are stored too,
        /// with a fuchsia pen, so a replay keeps erased areas transparent.
        /// </summary>
        private List<PointWithPen> _pointsList = new List<PointWithPen>();

        public DrawingForm()
        {
            // needed to show drawings
            InitializeComponent();

            FormClosed += DrawingForm_FormClosed;

            //Default value
            BackColor = Color.Fuchsia;
            // Pixels in exactly this color are rendered transparent, so only drawn strokes cover
            // the screen beneath.
            TransparencyKey = Color.Fuchsia;
            TopMost = true;
            _isVisible = true;

            var screenSize = SystemInformation.VirtualScreen.Size;
            Left = SystemInformation.VirtualScreen.Location.X;
            Top = SystemInformation.VirtualScreen.Location.Y;
            Width = screenSize.Width;
            Height = screenSize.Height;
            HandleCreated += (sender, args) => {
                _handle = Handle;
            };
        }

        /// <summary>
        /// Sealed so that the assignment in the constructor cannot reach an override in a derived
        /// class.
        /// </summary>
        public override sealed Color BackColor
        {
            get => base.BackColor;
            set => base.BackColor = value;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= (int)Win32Helper.ExtendedWindowStyles.WS_EX_TOOLWINDOW;  // turn on WS_EX_TOOLWINDOW
                return cp;
            }
        }
        
        public bool IsVisible()
        {
            return _isVisible;
        }
        
        public IntPtr GetHandle()
        {
            return _handle;
        }

        /// <summary>
        /// Can be called from any thread; off the UI thread it calls itself again through Invoke,
        /// which blocks until the UI thread has run it.
        /// </summary>
        public void SetVisible()
        {
            if (InvokeRequired)
            {
                var @delegate = new MinimizedMaximizedDelegate(SetVisible);
                Invoke(@delegate);
            }
            else
            {
                _isVisible = true;
                Visible = true;
            }
        }

        public void SetInvisible()
        {
            if (InvokeRequired)
            {
                var @delegate = new MinimizedMaximizedDelegate(SetInvisible);
                Invoke(@delegate);
            }
            else
            {
                _isVisible = false;
                Visible = false;
            }
        }

        private void DrawingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _isClosed = true;
        }

        /// <summary>
        /// Invoke needs a window handle, so a call from another thread before one exists exits the
        /// whole application instead of closing just this form.
        /// </summary>
        internal void CloseForm()
        {
            if (_isClosed) return;
            if (InvokeRequired)
            {
                if (IsHandleCreated)
                {
                    var @delegate = new CloseFormDelegate(CloseForm);
                    Invoke(@delegate);
                }
                else Application.Exit();

            }
            else Close();
        }

        internal void DrawLine(lineType line)
        {
            if (InvokeRequired)
            {
                var delegateObject = new DrawLineDelegate(DrawLine);
                Invoke(delegateObject, new object[] { line });
            }
            else
            {
                // Tools other than marker and eraser are ignored. An eraser with no points clears
                // every stored stroke, and an eraser with points paints them in the fuchsia key
                // color, which makes those pixels transparent again.
                switch (line.tool)
                {
                    case "marker":
                        DrawLine(line.point, line.thickness, line.color);
                        break;
                    case "eraser":
                        if (line.point == null)
                        {
                            Erase(line.point, line.thickness);
                        }
                        else
                        {
                            DrawLine(line.point, line.thickness, ColorTranslator.ToHtml(Color.Fuchsia));
                        }
                        break;
                }
            }
        }

        private void Erase(lineTypePoint[] lineTypePoint, int thickness)
        {
          _pointsList.Clear();
          _pointsList = new List<PointWithPen>();
          
          Invalidate();
        }

        /// <summary>
        /// Draws at once on a temporary Graphics, then records the points with the pen for OnPaint.
        /// Null or fewer than two points draws and records nothing; the points (0,0), (10,0) and
        /// (10,10) give two segments that share the middle point.
        /// </summary>
        private void DrawLine(lineTypePoint[] lineTypePoint, int thickness, string color)
        {
            var pen = new Pen(ColorTranslator.FromHtml(color), thickness)
            {
                EndCap = LineCap.Round,
                StartCap = LineCap.Round,
                DashCap = DashCap.Round
            };
            
            var graphics = CreateGraphics();
            graphics.SmoothingMode = SmoothingMode.None;

            if (lineTypePoint is { Length: > 1 })
            {
                var startpoint = lineTypePoint[0];
                for (var i = 1; i < lineTypePoint.Length; i++)
                {
                    graphics.DrawLine(pen, startpoint.x, startpoint.y, lineTypePoint[i].x, lineTypePoint[i].y);
                    startpoint = lineTypePoint[i];
                }
                var pointsToDraw = Array.ConvertAll(lineTypePoint, a => new Point(a.x,a.y));
                var pointWithPen = new PointWithPen(pointsToDraw, pen);
                _pointsList.Add(pointWithPen);
            }

            graphics.Dispose();
        }

        /// <summary>
        /// Turning TopMost off and back on applies the setting again, since assigning the value it
        /// already has may change nothing.
        /// </summary>
        internal void SetTopMost()
        {
            if (InvokeRequired)
            {
                var d = new SetTopMostDelegate(SetTopMost);
                Invoke(d);
            }
            else
            {
                TopMost = false;
                TopMost = true;
            }
        }

        /// <summary>
        /// Replays every stored stroke in order as connected segments and skips entries with a null
        /// pen or fewer than two points. Any exception is logged, not thrown out of the paint
        /// handler.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var graphics = e.Graphics;
            try
            {
                if(_pointsList!=null)
                {
                    foreach (var pointsPenPair in _pointsList)
                    {
                        var points = pointsPenPair.Points;
                        var pen = pointsPenPair.Pen;
                        if (points != null && points.Length > 1 && pen != null)
                        {
                            var startPoint = points[0];
                            for (var i = 1; i < points.Length; i++)
                            {
                                graphics.DrawLine(pen, startPoint.X, startPoint.Y, points[i].X, points[i].Y);
                                startPoint = points[i];
                            }
                        }
                    }
                }
            }
            catch(Exception exception)
            {
                Logger.ErrorException("Error while drawing line on onpaint.", exception);
            }
        }
    }

    /// <summary>
    /// Keeps a stroke's points together with the pen that drew it, so OnPaint can redraw the stroke
    /// with the same color and width.
    /// </summary>
    class PointWithPen
    {
        readonly Point[] _points;
        readonly Pen _pen;
        public Point[] Points => _points;
        public Pen Pen => _pen;
        public PointWithPen(Point[] points, Pen pen)
        {
            _points = points;
            _pen = pen;
        }
    }
}
