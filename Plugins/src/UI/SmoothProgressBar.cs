/*
 * A custom-drawn bar whose fill width is Value percent of the control's width.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Plugins.UI {
	/// <summary>
	/// Download progress drawn as a filled bar, 0 to 100.
	/// </summary>
	public class SmoothProgressBar : Control {
		private int _value;

		public SmoothProgressBar() {
			// Double-buffered user painting keeps frequent repaints from flickering.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
			BackColor = Color.Black;
			ForeColor = Color.FromArgb(245, 245, 245);
		}

		public int Value {
			get { return _value; }
			set {
				// The value is clamped, so -5 gives 0 and 150 gives 100.
				_value = value < 0 ? 0 : value > 100 ? 100 : value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			using (var brush = new SolidBrush(ForeColor))
				e.Graphics.FillRectangle(brush, 0, 0, Width * _value / 100, Height);
			using (var pen = new Pen(ForeColor))
				e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
		}
	}
}
