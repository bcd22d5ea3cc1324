using System;
using System.Drawing;
using System.Windows.Forms;

namespace MeldaRel.AppBars
{
	/// <summary>
	/// A borderless, top-most window without a taskbar button that shows one control beside an
	/// appbar and does not take the focus.
	/// </summary>
	public class ToolTip : System.Windows.Forms.Form
	{
		public ToolTip()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
		}

		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		/// <summary>
		/// The control becomes the whole content, and the window takes its size.
		/// </summary>
		public void SetDisplay(AppBar bar, Control control)
		{
			Controls.Clear();
			control.Location = Point.Empty;
			ClientSize = control.Size;
			Controls.Add(control);
		}

		/// <summary>
		/// Places the window beside the bar on the side facing the screen, at the pointer, and
		/// keeps it on the bar's screen.
		/// </summary>
		public void MoveToCursor(AppBar bar)
		{
			Rectangle area = Screen.FromControl(bar).Bounds;
			Point cursor = Cursor.Position;
			int x = Math.Max(area.Left, Math.Min(cursor.X, area.Right - Width));
			int y = Math.Max(area.Top, Math.Min(cursor.Y, area.Bottom - Height));
			switch (bar.Edge)
			{
				case DockStyle.Left: x = bar.Right; break;
				case DockStyle.Right: x = bar.Left - Width; break;
				case DockStyle.Top: y = bar.Bottom; break;
				case DockStyle.Bottom: y = bar.Top - Height; break;
			}
			Location = new Point(x, y);
		}
	}
}
