/*
 * Drives real appbars on the primary screen with pointer input, message pumping and screen
 * captures, checking docking, frame painting, dragging, border sizing, the close button, saved
 * settings and child layout. Bars come from Ui.Bar already shown and filled, and expected bounds
 * follow from the screen rectangle plus a frame of 4 pixels on the sides and bottom and 23 on top
 * around a client area 150 wide.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MeldaRel.AppBars;
using Microsoft.Win32;
using Xunit;

namespace BarInterface.Tests
{
	public class AppBarTests
	{
		/// <summary>
		/// Every expected position is worked out from the primary screen's bounds.
		/// </summary>
		Rectangle screen = Screen.PrimaryScreen.Bounds;

		/// <summary>
		/// Copies real screen pixels, so the checks see what was actually drawn, frame included.
		/// </summary>
		static Bitmap Shot(Rectangle r)
		{
			Bitmap shot = new Bitmap(r.Width, r.Height);
			using (Graphics g = Graphics.FromImage(shot)) g.CopyFromScreen(r.Location, Point.Empty, r.Size);
			return shot;
		}

		[Fact]
		public void DocksOnTheRightEdgeWhereTheShellReservesItsSpace()
		{
			using (MainBar first = Ui.Bar(1, 1, 1))
			{
				// 158 is the 150-pixel client width plus the 4-pixel frame on each side.
				Assert.Equal(new Rectangle(screen.Right - 158, screen.Top, 158, screen.Height), first.Bounds);
				using (MainBar second = Ui.Bar(1, 1, 1))
					Assert.Equal(screen.Right - 316, second.Left);
				first.Close();
				using (MainBar third = Ui.Bar(1, 1, 1))
					Assert.Equal(screen.Right - 158, third.Left);
			}
		}

		[Fact]
		public void PaintsFrameAndBandAroundTheClientArea()
		{
			using (MainBar bar = Ui.Bar(1, 1, 1))
			{
				Assert.Equal(new Rectangle(bar.Left + 4, bar.Top + 23, 150, bar.Height - 27), bar.RectangleToScreen(bar.ClientRectangle));
				using (Bitmap shot = Shot(bar.Bounds))
				{
					// Pixel (60, 6) lies in the top band, painted in the background colour.
					Assert.Equal(SystemColors.Control.ToArgb(), shot.GetPixel(60, 6).ToArgb());
					// Row 21 sits just above the client area's top at 23, where a dark shade is
					// expected.
					Assert.Equal(SystemColors.ControlDark.ToArgb(), shot.GetPixel(60, 21).ToArgb());
					Assert.NotEqual(Color.Black.ToArgb(), shot.GetPixel(1, 400).ToArgb());
				}
			}
		}

		[Fact]
		public void DraggingTheGripMovesTheBarToTheEdgeUnderThePointer()
		{
			using (MainBar bar = Ui.Bar(1, 1, 1))
			{
				int docks = 0, orientations = 0;
				bar.DockChanged += delegate { docks++; };
				bar.OrientationChanged += delegate { orientations++; };
				bar.Movable = true;
				// Without Reorientable the top edge is refused and the opposite edge taken.
				Ui.Drag(new Point(bar.Left + 60, 12), new Point(screen.Width / 2, 5));
				Assert.Equal(DockStyle.Right, bar.Edge);
				Ui.Drag(new Point(bar.Left + 60, 12), new Point(5, screen.Height / 2));
				Assert.Equal(DockStyle.Left, bar.Edge);
				Assert.Equal(new Rectangle(0, 0, 158, screen.Height), bar.Bounds);
				bar.Reorientable = true;
				Ui.Drag(new Point(60, 12), new Point(screen.Width / 2, screen.Height - 5));
				Assert.Equal(DockStyle.Bottom, bar.Edge);
				Assert.Equal(new Rectangle(0, screen.Height - 158, screen.Width, 158), bar.Bounds);
				// The refused first drag raised no DockChanged, so only right-to-left and
				// left-to-bottom count; only the move to the bottom turned the bar horizontal.
				Assert.Equal(2, docks);
				Assert.Equal(1, orientations);
			}
		}

		[Fact]
		public void DraggingTheBorderSizesTheBarSnappedAndHeldBetweenMinimumAndMaximum()
		{
			using (MainBar bar = Ui.Bar(1, 1, 1))
			{
				bar.Sizable = true;
				bar.MinimumSize = new Size(100, 0);
				bar.MaximumSize = new Size(200, 0);
				// Pulling the left border out 43 pixels asks for 193, which comes out as 190; the
				// bounds add the 8-pixel frame, giving 198.
				Ui.Drag(new Point(bar.Left + 2, 300), new Point(bar.Left + 2 - 43, 300));
				Assert.Equal(190, bar.BarSize.Width);
				Assert.Equal(new Rectangle(screen.Right - 198, 0, 198, screen.Height), bar.Bounds);
				Ui.Drag(new Point(bar.Left + 2, 300), new Point(bar.Left - 100, 300));
				// The request past the maximum stops at 200.
				Assert.Equal(200, bar.BarSize.Width);
				Ui.Drag(new Point(bar.Left + 2, 300), new Point(screen.Right - 5, 300));
				Assert.Equal(100, bar.BarSize.Width);
				// The minimum of 100 plus the 8-pixel frame leaves the bar 108 wide at the right
				// edge.
				Assert.Equal(screen.Right - 108, bar.Left);
			}
		}

		[Fact]
		public void TheCloseButtonLightsUnderThePointerAndClosesTheBar()
		{
			// Not in a using, since clicking the close button disposes the bar.
			MainBar bar = Ui.Bar(1, 1, 1);
			Rectangle button = new Rectangle(bar.Left + 5, 5, 15, 15);
			Bitmap cold = Shot(button);
			Ui.Xdo(string.Format("mousemove {0} 12", bar.Left + 12));
			Bitmap hot = Shot(button);
			// Hot and cold buttons are drawn in different states, so a pixel inside the button
			// changes as the pointer enters.
			Assert.NotEqual(cold.GetPixel(14, 14), hot.GetPixel(14, 14));
			Ui.Click(new Point(bar.Left + 12, 12));
			Assert.True(bar.IsDisposed);
		}

		[Fact]
		public void SettingsAreSavedUnderTheKeyAndLoadedWhenItIsSet()
		{
			string key = @"Software\BarInterfaceTests";
			// Passing false lets the delete succeed when the key does not exist yet.
			Registry.CurrentUser.DeleteSubKeyTree(key, false);
			using (MainBar bar = Ui.Bar(1, 1, 1))
			{
				bar.AutoSaveSettingsKey = key;
				bar.Edge = DockStyle.Left;
				bar.BarSize = new Size(180, 150);
			}
			using (MainBar bar = new MainBar())
			{
				bar.AutoSaveSettingsKey = key;
				// The second bar reads the values back once its key is set, so they were stored
				// before the first bar's disposal finished.
				Assert.Equal(DockStyle.Left, bar.Edge);
				Assert.Equal(new Size(180, 150), bar.BarSize);
			}
		}

		[Fact]
		public void AlignedChildControlsAreDockedAlongTheBarAndSizedByAspectRatio()
		{
			using (AppBar bar = new AppBar())
			{
				bar.Edge = DockStyle.Right;
				bar.Show();
				Ui.Pump(300);
				bar.ChildControlAlignment = ChildControlAlignment.LeftFar;
				Panel panel = new Panel();
				panel.Size = new Size(40, 20);
				bar.Controls.Add(panel);
				// The panel's own 2:1 shape is kept while its width fills the 150-pixel bar: 150 /
				// 2 gives 75.
				Assert.Equal(new Size(150, 75), panel.Size);
				Assert.Equal(DockStyle.Top, panel.Dock);
				// Only the far flag of the bar's own edge reverses the order.
				bar.ChildControlAlignment = ChildControlAlignment.RightFar;
				Assert.Equal(DockStyle.Bottom, panel.Dock);
				bar.SetAspectRatio(panel, 3.0);
				bar.BarSize = new Size(90, 150);
				Ui.Pump(300);
				// With a ratio of 3 and a bar 90 wide, the height is 90 / 3 = 30.
				Assert.Equal(new Size(90, 30), panel.Size);
			}
		}
	}
}
