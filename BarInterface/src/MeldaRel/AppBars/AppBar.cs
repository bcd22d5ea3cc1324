/*
 * Docks a borderless, top-most form to one screen edge as a shell application desktop toolbar,
 * registered in OnLoad and removed when the handle is destroyed. ComputeGeometry turns screen,
 * edge and bar size into window bounds plus window-relative grip, sizer, close and client
 * rectangles. ReDock stores those rectangles and negotiates the bar's place with the shell.
 * WndProc uses the same rectangles to shrink the client area, hit-test, paint the frame and run
 * grip drags (edge changes) or sizer drags (size changes), which ReDock commits on button release.
 * Children are scaled by stored width-to-height ratios, and edge, size and position can round-trip
 * through a registry key.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace MeldaRel.AppBars
{
	public partial class AppBar : System.Windows.Forms.Form
	{
		/// <summary>
		/// Starts as DockStyle.None, which ComputeGeometry and ReDock lay out as the bottom edge
		/// and Orientation reports as horizontal.
		/// </summary>
		DockStyle dock;
		Size barSize;
		Size minimumBarSize;
		Size maximumBarSize;
		/// <summary>
		/// The current drag. WM_NCLBUTTONDOWN sets it, the mouse-move handler reads it, and button
		/// release resets it to None.
		/// </summary>
		MoveSizeMode movesize;
		/// <summary>
		/// Step that interactive sizing rounds to, and also a divisor there; the constructor fixes
		/// it at 10 by 10.
		/// </summary>
		Size barSizeIncrement;
		ChildControlAlignment childControlAlign;
		bool sizable; // Indicates if the bar can be sized
		bool movable;
		bool closeIsHot; // Indicates that the close button is highlighted
		bool reorientable;
		/// <summary>
		/// Width divided by height, enforced while sizing; 0 leaves the two dimensions independent.
		/// </summary>
		float aspectRatio;
		/// <summary>
		/// Window-relative hit and paint areas, refreshed by ComputeGeometry on each ReDock and
		/// each sizing step.
		/// </summary>
		Rectangle moverBounds, sizerBounds, closerBounds, clientBounds;
		/// <summary>
		/// Non-zero only between ABM_NEW in OnLoad and ABM_REMOVE in OnHandleDestroyed. ReDock and
		/// WM_WINDOWPOSCHANGED talk to the shell only while it is set.
		/// </summary>
		IntPtr appBarHandle;
		/// <summary>
		/// Pointer position and bar size captured when a sizer drag starts; each move measures from
		/// these rather than from the previous move.
		/// </summary>
		Point moveSizeClickLocation;
		Size originalBarSize;
		/// <summary>
		/// Screen chosen before load, by the Screen setter or by saved settings. OnLoad clears it
		/// after the first ReDock, so the property then follows the window.
		/// </summary>
		Screen screen;
		/// <summary>
		/// Width-to-height ratio for each child control, used to scale children to the bar's
		/// thickness.
		/// </summary>
		Hashtable aspectRatios;
		string autoSaveSettingsKey;

		public AppBar()
		{
			// A borderless form with no taskbar button: the frame, band and grip are painted in
			// the non-client area that WM_NCCALCSIZE leaves around the client area.
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
			barSize = new Size(150, 150);
			barSizeIncrement = new Size(10, 10);
			aspectRatios = new Hashtable();
		}
		
		#region Public Properties

		[DescriptionAttribute("Gets or sets the key in the HKEY_CURRENT_USER hive in which Edge, BarSize and Screen settings are automatically loaded and saved.")]
		public string AutoSaveSettingsKey 
		{
			get { return autoSaveSettingsKey; }
			// Setting a non-null key immediately applies the edge, size and screen stored under
			// it.
			set {
				autoSaveSettingsKey = value;
				if (null != autoSaveSettingsKey) GetSettings(autoSaveSettingsKey);
			}
		}

		/// <summary>
		/// Only clamps interactive sizing; a zero component sets no floor.
		/// </summary>
		[DescriptionAttribute("Gets or sets the minimum size of the client area that the user is allowed to size this appbar.")]
		public Size MinimumSize 
		{
			get
			{
				return minimumBarSize;
			}
			set
			{
				minimumBarSize = value;
			}
		}

		[BrowsableAttribute(false)]
		public System.Windows.Forms.Screen Screen
		{
			get
			{
				// A stored screen wins; otherwise this is the screen holding most of the window.
				if (DesignMode || screen != null) return screen;
				return Screen.FromControl(this);
			}
			set
			{
				// Once a screen is stored, a new one is only recorded and reported. The stored
				// screen gets laid out by the ReDock in OnLoad.
				if (DesignMode || screen != null)
				{
					if (screen.Bounds != value.Bounds)
					{
						screen = value;
						OnScreenChanged(EventArgs.Empty);
					}
				}
				else if (Screen.Bounds != value.Bounds)
				{
					// Otherwise the value is compared with the window's current screen, stored,
					// and applied through ReDock.
					screen = value;
					ReDock();
					OnScreenChanged(EventArgs.Empty);
				}
			}
		}

		private DockStyle GetDockStyleForAlignment()
		{
			// Vertical bars stack children from the top and horizontal bars from the left. The
			// alignment flag matching the docked edge flips that to bottom or right; for example,
			// a Top edge with AlignTop docks children Right.
			DockStyle align = (Orientation.Vertical == Orientation ? DockStyle.Top : DockStyle.Left);
			switch (Edge)
			{
				case DockStyle.Top:
					if (0 < (ChildControlAlignment.AlignTop & childControlAlign)) align = DockStyle.Right;
					break;
				case DockStyle.Left:
					if (0 < (ChildControlAlignment.AlignLeft & childControlAlign)) align = DockStyle.Bottom;
					break;
				case DockStyle.Bottom:
					if (0 < (ChildControlAlignment.AlignBottom & childControlAlign)) align = DockStyle.Right;
					break;
				case DockStyle.Right:
					if (0 < (ChildControlAlignment.AlignRight & childControlAlign)) align = DockStyle.Bottom;
					break;
			}
			return align;
		}

		[DescriptionAttribute("Gets or sets a flag that determines how child controls are arranged and sized.")]
		public ChildControlAlignment ChildControlAlignment
		{
			get { return childControlAlign; }
			set
			{
				if (value == childControlAlign) return;
				childControlAlign = value;
				// Switching to NoAlignment leaves children docked and sized as they are.
				if (ChildControlAlignment.NoAlignment == childControlAlign) return;

				ReAlign();
			}
		}

		private void ReAlign()
		{
			if (ChildControlAlignment.NoAlignment != childControlAlign)
			{
				DockStyle align = GetDockStyleForAlignment();
				Size size;
				double aspectRatio;
				foreach (System.Windows.Forms.Control control in Controls)
				{
					size = control.Size;
					aspectRatio = GetAspectRatio(control);
					// Children with no stored ratio keep the size docking gives them. With a ratio
					// of 2.0 on a 150-wide vertical bar, a child becomes 150 by 75.
					if (0.0 != aspectRatio)
					{
						if (Orientation.Vertical == Orientation) size = new Size(BarSize.Width, (int) (BarSize.Width/aspectRatio));
						else size = new Size((int) (aspectRatio*BarSize.Height), BarSize.Height);
						Debug.WriteLine(string.Format("{0} -> {1}", control.Name, size));
					}
					control.Dock = align;
					if (0.0 != aspectRatio) control.Size = size;
				}
			}
		}

		/// <summary>
		/// A zero component means no maximum in that direction during interactive sizing.
		/// </summary>
		[DescriptionAttribute("Gets or sets the maximum size the user is allowed to size this appbar.")]
		public Size MaximumSize 
		{
			get { return maximumBarSize; }
			set { maximumBarSize = value; }
		}

		[DescriptionAttribute("Gets or sets the edge of the screen to which this appbar is docked.")]
		public DockStyle Edge
		{
			get { return dock; }
			set
			{
				if (value != dock)
				{
					// True only for a switch between the top/bottom pair and the left/right pair,
					// so a change away from DockStyle.None never counts.
					bool orientationChanged =
						((DockStyle.Top == dock || DockStyle.Bottom == dock) && (DockStyle.Left == value || DockStyle.Right == value))
						|| ((DockStyle.Left == dock || DockStyle.Right == dock) && (DockStyle.Top == value || DockStyle.Bottom == value));
					dock = value;
					// In design mode the edge is only stored, with no layout and no events.
					if (!DesignMode)
					{
						ReDock();
						OnDockChanged(EventArgs.Empty);
						if (orientationChanged) OnOrientationChanged(EventArgs.Empty);
					}
				}
			}
		}

		[BrowsableAttribute(false)]
		public Orientation Orientation
		{
			get { return (DockStyle.Left == Edge || DockStyle.Right == Edge) ? Orientation.Vertical : Orientation.Horizontal; }
		}

		[DescriptionAttribute("Gets or sets the aspect ratio used during interactive sizing of this appbar.")]
		public float AspectRatio
		{
			get { return aspectRatio; }
			set
			{
				// Zero is accepted and turns off ratio locking while sizing.
				if (value < 0f) throw new ArgumentOutOfRangeException("AspectRatio");
				aspectRatio = value;
			}
		}

		[DescriptionAttribute("Gets or sets the size of this appbar.")]
		public Size BarSize
		{
			get { return barSize; }
			set
			{
				bool changed = barSize != value;
				barSize = value;
				if (changed) ReDock();
			}
		}

		[DescriptionAttribute("Gets or sets a flag that, when true, allows the user to interactively size this appbar.")]
		public bool Sizable
		{
			get { return sizable; }
			set
			{
				sizable = value;
				// Re-laid out on every assignment, even when the value is unchanged.
				ReDock();
			}
		}

		[DescriptionAttribute("Gets or sets a flag that, when true, allows the user to interactively move this appbar from one edge of the screen to another.")]
		public virtual bool Movable
		{
			get { return movable; }
			set
			{
				movable = value;
				ReDock();
			}
		}

		[DescriptionAttribute("Gets or sets a flag that, when true, allows the user to interactively move this appbar from a top/bottom edge to a left/right edge, and vice versa.")]
		public bool Reorientable
		{
			get { return reorientable; }
			set { reorientable = value; }
		}

		#endregion

		/// <summary>
		/// None means idle, Move means dragging the grip to another edge, and Size means dragging
		/// the sizer.
		/// </summary>
		private enum MoveSizeMode
		{
			None = 0,
			Move,
			Size
		}

		private void OnNonClientMouseUp(MouseEventArgs e)
		{
			movesize = MoveSizeMode.None;
			Capture = false;
			// Commits the final size or edge to the shell; during sizing, the window was only
			// moved with SetWindowPos.
			ReDock();
		}

		private void OnNonClientMouseMove(MouseEventArgs e)
		{
			if (MouseButtons.Left == e.Button)
			{
				if (MoveSizeMode.Move == movesize)
				{
					// Nothing happens until the pointer leaves the bar. The target edge then comes
					// from which triangle of the working area, cut by its two diagonals, holds the
					// pointer.
					if (!Bounds.Contains(Control.MousePosition))
					{
						Screen thisScreen = Screen.FromPoint(Control.MousePosition);
						Screen current = Screen.FromControl(this);
						// Slope of the diagonals (working-area height over width); this local
						// shadows the aspectRatio field.
						float aspectRatio = (float) thisScreen.WorkingArea.Height/thisScreen.WorkingArea.Width;
						DockStyle newDockStyle = dock;
						// Bit 1 is set above the top-left-to-bottom-right diagonal, and bit 2
						// below the bottom-left-to-top-right one. In a 1000 by 500 area at the
						// origin (slope 0.5), pointer (100, 250) is below 50 and above 450, giving
						// 0 (left); pointer (900, 250) gives 1 + 2 = 3 (right).
						switch (((thisScreen.WorkingArea.Top + ((Control.MousePosition.X-thisScreen.WorkingArea.Left)*aspectRatio) > Control.MousePosition.Y) ? 1 : 0)
								+ ((thisScreen.WorkingArea.Bottom - ((Control.MousePosition.X-thisScreen.WorkingArea.Left)*aspectRatio)  < Control.MousePosition.Y) ? 2 : 0))
						{
							case 0: // left
								newDockStyle = DockStyle.Left;
								break;
							case 1: // top
								newDockStyle = DockStyle.Top;
								break;
							case 2: // bottom
								newDockStyle = DockStyle.Bottom;
								break;
							case 3: // right
								newDockStyle = DockStyle.Right;
								break;
						}
						// A non-reorientable bar refuses an edge of the other orientation and
						// keeps its current one.
						if (!reorientable)
						{
							if (DockStyle.Left == Edge || DockStyle.Right == Edge)
							{
								if (DockStyle.Top == newDockStyle || DockStyle.Bottom == newDockStyle) newDockStyle = Edge;
							}
							else if (DockStyle.Left == newDockStyle || DockStyle.Right == newDockStyle) newDockStyle = Edge;
						}
						if (thisScreen.Bounds != current.Bounds)
						{
							// Hidden while its top-left corner moves into the new screen's working
							// area. This way the Screen property, which follows the window after
							// load, resolves to the new screen before Edge is set.
							Hide();
							Win32.SetWindowPos(Handle, IntPtr.Zero, thisScreen.WorkingArea.Left, thisScreen.WorkingArea.Top,
								0, 0, SetWindowPosFlag.SWP_NOSIZE | SetWindowPosFlag.SWP_NOZORDER | SetWindowPosFlag.SWP_NOSENDCHANGING);
							Edge = newDockStyle;
							Show();
							// Capture is taken again after Show so the drag keeps receiving mouse
							// input.
							Capture = true;
							OnScreenChanged(EventArgs.Empty);
						}
						else Edge = newDockStyle;
					}
				}
				else if (MouseButtons.Left == e.Button && MoveSizeMode.Size == movesize)
				{
					// Thickness grows with pointer travel toward the screen centre: rightward for
					// Left, downward for Top, leftward for Right and upward otherwise. A locked
					// aspect ratio then derives the other dimension.
					int width = originalBarSize.Width;
					int height = originalBarSize.Height;
					switch (Edge)
					{
						case DockStyle.Left:
							width += Control.MousePosition.X - moveSizeClickLocation.X;
							if (0.0f != aspectRatio) height = (int) (width/aspectRatio);
							break;
						case DockStyle.Top:
							height += Control.MousePosition.Y - moveSizeClickLocation.Y;
							if (0.0f != aspectRatio) width = (int) (height*aspectRatio);
							break;
						case DockStyle.Right:
							width += moveSizeClickLocation.X - Control.MousePosition.X;
							if (0.0f != aspectRatio) height = (int) (width/aspectRatio);
							break;
						default:
							height += moveSizeClickLocation.Y - Control.MousePosition.Y;
							if (0.0f != aspectRatio) width = (int) (height*aspectRatio);
							break;
					}

					// Rounded to the nearest increment, then raised to the minimum and lowered to
					// the maximum (zero means unlimited). With an increment of 10, a width of 157
					// becomes (157 + 5) / 10 * 10 = 160, and 154 becomes 150.
					Size newBarSize = new Size(
						Math.Min(maximumBarSize.Width != 0 ? maximumBarSize.Width : int.MaxValue,
						         Math.Max(minimumBarSize.Width, (width + barSizeIncrement.Width/2)/barSizeIncrement.Width*barSizeIncrement.Width)),
						Math.Min(maximumBarSize.Height != 0 ? maximumBarSize.Height : int.MaxValue,
						         Math.Max(minimumBarSize.Height, (height + barSizeIncrement.Height/2)/barSizeIncrement.Height*barSizeIncrement.Height)));
					if (barSize != newBarSize)
					{
						barSize = newBarSize;
						Rectangle windowBounds;
						// Only the window moves here; the shell learns the new size at button
						// release.
						ComputeGeometry(Screen.FromControl(this), dock, barSize, out windowBounds, out moverBounds, out sizerBounds, out clientBounds, out closerBounds);
						Win32.SetWindowPos(Handle, IntPtr.Zero,
							windowBounds.Left, windowBounds.Top,
							windowBounds.Width, windowBounds.Height,
							SetWindowPosFlag.SWP_NOZORDER | SetWindowPosFlag.SWP_NOSENDCHANGING | SetWindowPosFlag.SWP_DEFERERASE);
					}
				}
			}
			else
			{
				// The pointer arrives in screen coordinates; subtracting Location makes it
				// window-relative like the hit areas.
				Point point = new Point(e.X, e.Y) - new Size(Location.X, Location.Y);
				if (closerBounds.Contains(point))
				{
					// The close button is redrawn only when its hot state changes.
					if (!closeIsHot)
					{
						closeIsHot = true;
						Win32.DrawCloseButton(this, closerBounds, closeIsHot);
					}
					Cursor.Current = Cursors.Default;
				}
				else
				{
					if (closeIsHot)
					{
						closeIsHot = false;
						Win32.DrawCloseButton(this, closerBounds, closeIsHot);
					}
					// The grip shows the move cursor, and the sizer shows a resize cursor across
					// the bar's thickness.
					if (Movable && moverBounds.Contains(point)) Cursor.Current = Cursors.SizeAll;
					else if (Sizable && sizerBounds.Contains(point))
					{
						if (DockStyle.Left == dock || DockStyle.Right == dock) Cursor.Current = Cursors.SizeWE;
						else Cursor.Current = Cursors.SizeNS;
					}
					else Cursor.Current = Cursors.Default;
				}
			}
		}

		#region Painting

		private void OnPaintAdornments(PaintEventArgs e)
		{
			Rectangle formBounds, moverRect, sizerRect, clientRect, closerRect;
			// Drawn in window coordinates on the whole-window DC from WM_NCPAINT, with geometry
			// recomputed from the current screen, edge and size.
			ComputeGeometry(Screen.FromControl(this), dock, barSize, out formBounds, out moverRect, out sizerRect, out clientRect, out closerRect);
			
			// Entries 0, 2, 3, 4 and 6 are used: 3 for the background and gradient end, 6 and 0
			// for gradient starts and the grip's light and dark dots, and 2 and 4 for the
			// separator lines.
			Color[] colors = Win32.GetAdornmentColors();
			SolidBrush backgroundBrush = new SolidBrush(colors[3]);
			TextureBrush[, , ] cornerBrushes = new TextureBrush[2, 2, 2];
			Pen[] pens = new Pen[colors.Length];
			for (int i = 0; i < pens.Length; ++i) pens[i] = new Pen(colors[i]);
			
			#region Cornerbrush initialization
			// Each 4-by-1 gradient runs from its start colour to colors[3] and is flipped and
			// rotated into four tiles: [.,0,0] starts at the left, [.,0,1] at the right, [.,1,0]
			// at the bottom and [.,1,1] at the top. As a result, each frame strip fades inward
			// from its outer edge.
			using (LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, 4, 1), colors[6], colors[3], LinearGradientMode.Horizontal))
			{
				using (Bitmap image = new Bitmap(4, 1))
				{
					using (Graphics graphics = Graphics.FromImage(image))
					{
						graphics.FillRectangle(brush, 0, 0, 4, 1);
					}
					cornerBrushes[0, 0, 0] = new TextureBrush(image, WrapMode.Tile);
					image.RotateFlip(RotateFlipType.RotateNoneFlipX);
					cornerBrushes[0, 0, 1] = new TextureBrush(image, WrapMode.Tile);
					image.RotateFlip(RotateFlipType.Rotate90FlipNone);
					cornerBrushes[0, 1, 0] = new TextureBrush(image, WrapMode.Tile);
					image.RotateFlip(RotateFlipType.Rotate180FlipX);
					cornerBrushes[0, 1, 1] = new TextureBrush(image, WrapMode.Tile);
				}
			}
			// The second set uses colors[0] as its outer colour and marks the side against the
			// screen edge.
			using (LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, 4, 1), colors[0], colors[3], LinearGradientMode.Horizontal))
			{
				using (Bitmap image = new Bitmap(4, 1))
				{
					using (Graphics graphics = Graphics.FromImage(image))
					{
						graphics.FillRectangle(brush, 0, 0, 4, 1);
					}
					cornerBrushes[1, 0, 0] = new TextureBrush(image, WrapMode.Tile);
					image.RotateFlip(RotateFlipType.RotateNoneFlipX);
					cornerBrushes[1, 0, 1] = new TextureBrush(image, WrapMode.Tile);
					image.RotateFlip(RotateFlipType.Rotate90FlipNone);
					cornerBrushes[1, 1, 0] = new TextureBrush(image, WrapMode.Tile);
					image.RotateFlip(RotateFlipType.Rotate180FlipX);
					cornerBrushes[1, 1, 1] = new TextureBrush(image, WrapMode.Tile);
				}
			}
			#endregion
			// The variables are named by corner, but each fills one strip: topleftCorner fills the
			// left, botrightCorner the top, toprightCorner the right and botleftCorner the bottom.
			TextureBrush topleftCorner = cornerBrushes[0, 0, 0];
			TextureBrush botrightCorner = cornerBrushes[0, 1, 1];
			TextureBrush toprightCorner = cornerBrushes[0, 0, 1];
			TextureBrush botleftCorner = cornerBrushes[0, 1, 0];
			switch (dock) // Frame is highlighted on the edge sides only
			{
				case DockStyle.Left: topleftCorner = cornerBrushes[1, 0, 0]; break;
				case DockStyle.Top: botrightCorner = cornerBrushes[1, 1, 1]; break;
				case DockStyle.Right: toprightCorner = cornerBrushes[1, 0, 1]; break;
				case DockStyle.Bottom: botleftCorner = cornerBrushes[1, 1, 0]; break;
			}

			if (DesignMode) formBounds = Bounds;
			// Shifts the tile phase so the 4-pixel pattern ends on the far edge; a width of 158
			// gives 158 % 4 = 2, placing the last tile at 154 to 157.
			toprightCorner.TranslateTransform(formBounds.Width % 4, 0);
			botleftCorner.TranslateTransform(0, formBounds.Height % 4);
			
			// Draw border frame
			e.Graphics.FillPolygon(topleftCorner, new Point[] { new Point(0, 0), new Point(4, 4), new Point(4, formBounds.Height-4), new Point(0, formBounds.Height) });
			e.Graphics.FillPolygon(botrightCorner, new Point[] { new Point(0, 0), new Point(4, 4), new Point(formBounds.Width-4, 4), new Point(formBounds.Width, 0) });
			e.Graphics.FillPolygon(toprightCorner, new Point[] { new Point(formBounds.Width, 0), new Point(formBounds.Width-4, 4), new Point(formBounds.Width-4, formBounds.Height-4), new Point(formBounds.Width, formBounds.Height) });
			e.Graphics.FillPolygon(botleftCorner, new Point[] { new Point(formBounds.Width, formBounds.Height), new Point(formBounds.Width-4, formBounds.Height-4), new Point(4, formBounds.Height-4), new Point(0, formBounds.Height) });
			// Fill client region
			switch (dock)
			{
				case DockStyle.Left:
				case DockStyle.Right:
					// The 17-pixel band and the lines at 21 and 22 match the mover, closer and
					// client rectangles from ComputeGeometry, whose client area starts at 23.
					e.Graphics.FillRectangle(backgroundBrush, 4, 4, formBounds.Width - 8, 17);
					e.Graphics.DrawLine(pens[2], 4, 21, formBounds.Width - 5, 21);
					e.Graphics.DrawLine(pens[4], 4, 22, formBounds.Width - 5, 22);
					break;
				case DockStyle.Top:
				case DockStyle.Bottom:
					e.Graphics.FillRectangle(backgroundBrush, 4, 4, 17, formBounds.Height - 8);
					e.Graphics.DrawLine(pens[2], 21, 4, 21, formBounds.Height - 5);
					e.Graphics.DrawLine(pens[4], 22, 4, 22, formBounds.Height - 5);
					break;
			}
			Win32.DrawCloseButton(this, e.Graphics, closerBounds, closeIsHot);
			if (movable)
			{
				using (SolidBrush lightBrush = new SolidBrush(colors[6]))
				using (SolidBrush darkBrush = new SolidBrush(colors[0]))
				{
					switch (dock)
					{
						case DockStyle.Top:
						case DockStyle.Bottom:
							bool lolight = true;
							// Dots are placed every 3 pixels from 22 until 10 pixels before the
							// far end, alternating between two staggered columns. Each light dot
							// sits one pixel lower than its dark one and one pixel nearer the
							// band's middle. A height of 100 gives 23 pairs, the last at 88.
							for (int i = 22; i + 10 < formBounds.Height; i += 3, lolight = !lolight)
							{
								e.Graphics.FillRectangle(lightBrush, lolight ? 11 : 13, i+1, 2, 2);
								e.Graphics.FillRectangle(darkBrush, lolight ? 10 : 14, i, 2, 2);
							}
							break;
						default:
							lolight = true;
							for (int i = 22; i+10 < formBounds.Width; i += 3, lolight = !lolight)
							{
								e.Graphics.FillRectangle(lightBrush, i+1, lolight ? 11 : 13, 2, 2);
								e.Graphics.FillRectangle(darkBrush, i, lolight ? 10 : 14, 2, 2);
							}
							break;
					}
				}
			}
			
			// Every pen and brush is created for this paint and disposed here.
			for (int i = 0; i < pens.Length; ++i)
			{
				pens[i].Dispose();
				pens[i] = null;
			}

			for (int i = 0; i < 2; ++i)
			{
				for (int j = 0; j < 2; ++j)
				{
					for (int k = 0; k < 2; ++k)
					{
						cornerBrushes[i, j, k].Dispose();
						cornerBrushes[i, j, k] = null;
					}
				}
			}
			backgroundBrush.Dispose();
		}

		#endregion

		protected override void OnHandleDestroyed(System.EventArgs e)
		{
			if (IntPtr.Zero != appBarHandle)
			{
				APPBARDATA abd = new APPBARDATA(appBarHandle);
				// Settings are saved while the window still holds its docked position. The handle
				// field is cleared before ABM_REMOVE, so later ReDock calls and
				// WM_WINDOWPOSCHANGED stop reaching the shell.
				if (null != autoSaveSettingsKey) SaveSettings(autoSaveSettingsKey);
				appBarHandle = IntPtr.Zero;
				Win32.SHAppBarMessage(AppBarMessage.ABM_REMOVE, ref abd);
			}
			base.OnHandleDestroyed(e);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			if (!DesignMode)
			{
				// Reading Handle creates the window if needed; a zero return from ABM_NEW means
				// the shell refused the bar.
				appBarHandle = Handle;
				APPBARDATA abd = new APPBARDATA(appBarHandle);
				if (0 == Win32.SHAppBarMessage(AppBarMessage.ABM_NEW, ref abd)) throw new ApplicationException("Could not dock the application desktop toolbar.");
				ReDock();
				// The stored screen served this first ReDock; from now on, Screen follows the
				// window.
				screen = null;
			}
			base.OnLoad(e);
		}

		public new event System.EventHandler DockChanged;
		/// <summary>
		/// Handlers are queued with BeginInvoke, so they run after the current property change or
		/// message has finished, not inside it.
		/// </summary>
		protected new virtual void OnDockChanged(System.EventArgs e) { if (null != DockChanged) BeginInvoke(DockChanged, new object[] {this, e}); }

		public event System.EventHandler OrientationChanged;
		protected virtual void OnOrientationChanged(System.EventArgs e) { if (null != OrientationChanged) BeginInvoke(OrientationChanged, new object[] {this, e}); }

		public event System.EventHandler ScreenChanged;
		protected virtual void OnScreenChanged(System.EventArgs e) { if (null != ScreenChanged) BeginInvoke(ScreenChanged, new object[] {this, e}); }

		public virtual double GetAspectRatio(Control c)
		{
			// Zero means no stored ratio; such children keep their own size when the bar lays them
			// out.
			if (aspectRatios.Contains(c)) return (double) aspectRatios[c];
			return 0.0;
		}

		public virtual void SetAspectRatio(Control c, double r)
		{
			if (r < 0.0) throw new ArgumentOutOfRangeException("r", r, "Aspect ratio must be a non-negative number.");
			// Overwrites any ratio recorded when the control was added; zero switches scaling off
			// for that control.
			aspectRatios[c] = r;
		}

		protected override void OnControlAdded(System.Windows.Forms.ControlEventArgs e)
		{
			// Controls added under NoAlignment get no ratio, so later alignment changes leave
			// their size alone.
			if (ChildControlAlignment.NoAlignment != childControlAlign)
			{
				// The ratio comes from the child's size as added: an 80 by 40 child gives 2.0 and,
				// in a 150-wide vertical bar, becomes 150 by 75.
				double aspectRatio = e.Control.Size.Width/(double) e.Control.Size.Height;
				aspectRatios[e.Control] = aspectRatio;
				e.Control.Dock = GetDockStyleForAlignment();
				Size size = e.Control.Size;
				if (Orientation.Vertical == Orientation) size = new Size(BarSize.Width, (int) (BarSize.Width/aspectRatio));
				else size = new Size((int) (aspectRatio*BarSize.Height), BarSize.Height);
				e.Control.Size = size;
			}
			base.OnControlAdded (e);
		}

		protected override void OnControlRemoved(System.Windows.Forms.ControlEventArgs e)
		{
			// Drops the ratio so the table holds no removed controls.
			aspectRatios.Remove(e.Control);
			base.OnControlRemoved (e);
		}

		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize (e);
			// Children are only rescaled to the bar's thickness here; their docking is left as it
			// is.
			if (ChildControlAlignment.NoAlignment != childControlAlign)
			{
				double aspectRatio;
				if (Orientation.Vertical == Orientation)
				{
					foreach (System.Windows.Forms.Control control in Controls)
					{
						aspectRatio = GetAspectRatio(control);
						if (0.0 != aspectRatio) control.Size = new Size(BarSize.Width, (int) (BarSize.Width/aspectRatio));
					}
				}
				else
				{
					foreach (System.Windows.Forms.Control control in Controls)
					{
						aspectRatio = GetAspectRatio(control);
						if (0.0 != aspectRatio) control.Size = new Size((int) (aspectRatio*BarSize.Height), BarSize.Height);
					}
				}
			}
		}

		/// <summary>
		/// Lays the bar out for its edge and size on its screen. Once the bar is registered, the
		/// shell is asked for that place on the edge, keeping the bar's thickness, and the window is
		/// moved there; before that, the window is left alone.
		/// </summary>
		private void ReDock()
		{
			Rectangle windowBounds;
			// Hit areas are refreshed even before registration, so painting and hit-testing match
			// the latest edge and size.
			ComputeGeometry(Screen, dock, barSize, out windowBounds, out moverBounds, out sizerBounds, out clientBounds, out closerBounds);
			if (IntPtr.Zero == appBarHandle) return;
			APPBARDATA abd = new APPBARDATA(appBarHandle);
			// Any edge other than Left, Top and Right, including None, is sent as the bottom edge.
			abd.uEdge = (int) (DockStyle.Left == dock ? AppBarEdge.ABE_LEFT : DockStyle.Top == dock ? AppBarEdge.ABE_TOP
				: DockStyle.Right == dock ? AppBarEdge.ABE_RIGHT : AppBarEdge.ABE_BOTTOM);
			abd.rc = new RECT(windowBounds);
			// The shell may shift the proposed rectangle away from other bars. The thickness is
			// then restored from the side the shell kept; for Left, right = left + width.
			Win32.SHAppBarMessage(AppBarMessage.ABM_QUERYPOS, ref abd);
			switch (dock)
			{
				case DockStyle.Left: abd.rc.right = abd.rc.left + windowBounds.Width; break;
				case DockStyle.Top: abd.rc.bottom = abd.rc.top + windowBounds.Height; break;
				case DockStyle.Right: abd.rc.left = abd.rc.right - windowBounds.Width; break;
				default: abd.rc.top = abd.rc.bottom - windowBounds.Height; break;
			}
			Win32.SHAppBarMessage(AppBarMessage.ABM_SETPOS, ref abd);
			Win32.SetWindowPos(Handle, IntPtr.Zero, abd.rc.left, abd.rc.top, abd.rc.right - abd.rc.left, abd.rc.bottom - abd.rc.top,
				SetWindowPosFlag.SWP_NOZORDER | SetWindowPosFlag.SWP_NOACTIVATE);
		}

		/// <summary>
		/// The window spans the screen along the edge and is the bar size plus the 4-pixel frame
		/// across it. Inside the frame, a 17-pixel band at the start holds the close button and then
		/// the grip, two separator lines follow it, and the client area takes the rest. The sizer is
		/// the frame side facing the screen centre. All but the window are window-relative.
		/// </summary>
		private static void ComputeGeometry(Screen screen, DockStyle dock, Size barSize, out Rectangle window, out Rectangle mover,
			out Rectangle sizer, out Rectangle client, out Rectangle closer)
		{
			// Uses full screen bounds, not the working area. A 150-wide bar on the right of a 1920
			// by 1080 screen gives window (1762, 0, 158, 1080), mover (22, 4, 132, 17), client (4,
			// 23, 150, 1053) and a sizer at x 0.
			Rectangle area = screen.Bounds;
			closer = new Rectangle(5, 5, 15, 15);
			if (DockStyle.Left == dock || DockStyle.Right == dock)
			{
				window = new Rectangle(DockStyle.Left == dock ? area.Left : area.Right - barSize.Width - 8, area.Top, barSize.Width + 8, area.Height);
				mover = new Rectangle(22, 4, window.Width - 26, 17);
				client = new Rectangle(4, 23, barSize.Width, window.Height - 27);
				sizer = new Rectangle(DockStyle.Left == dock ? window.Width - 4 : 0, 0, 4, window.Height);
			}
			else
			{
				window = new Rectangle(area.Left, DockStyle.Top == dock ? area.Top : area.Bottom - barSize.Height - 8, area.Width, barSize.Height + 8);
				mover = new Rectangle(4, 22, 17, window.Height - 26);
				client = new Rectangle(23, 4, window.Width - 27, barSize.Height);
				sizer = new Rectangle(0, DockStyle.Top == dock ? window.Height - 4 : 0, window.Width, 4);
			}
		}

		/// <summary>
		/// The pointer in screen coordinates, as the non-client handlers take it.
		/// </summary>
		private static MouseEventArgs PointerArgs()
		{
			// Control.MouseButtons reports the buttons held now, which lets the move handler tell
			// a drag from a hover.
			return new MouseEventArgs(Control.MouseButtons, 0, Control.MousePosition.X, Control.MousePosition.Y, 0);
		}

		protected override void WndProc(ref Message m)
		{
			switch ((WindowMessage) m.Msg)
			{
				case WindowMessage.WM_NCCALCSIZE:
					// Only the NCCALCSIZE_PARAMS form is handled. The proposed rectangle is shrunk
					// by the client offset on the left and top and by the 4-pixel frame on the
					// right and bottom, so the client width or height equals the bar size.
					if (IntPtr.Zero == m.WParam) break;
					NCCALCSIZE_PARAMS ncp = (NCCALCSIZE_PARAMS) Marshal.PtrToStructure(m.LParam, typeof(NCCALCSIZE_PARAMS));
					ncp.r0.left += clientBounds.Left;
					ncp.r0.top += clientBounds.Top;
					ncp.r0.right -= 4;
					ncp.r0.bottom -= 4;
					Marshal.StructureToPtr(ncp, m.LParam, false);
					m.Result = (IntPtr) NCCalcSizeRedrawFlag.WVR_REDRAW;
					return;
				case WindowMessage.WM_NCHITTEST:
					// lParam packs the screen point as signed 16-bit x and y, so monitors left of
					// or above the origin give negative values. Every point outside the client
					// area reports border, so presses on frame, band and grip return as non-client
					// messages handled below.
					m.Result = (IntPtr) (clientBounds.Contains(new Point((short) (int) m.LParam, (short) ((int) m.LParam >> 16)) - new Size(Location)) ? 1 : 18); // HTCLIENT, HTBORDER
					return;
				case WindowMessage.WM_NCPAINT:
					// Default painting runs first; the adornments are drawn over it on the
					// whole-window DC, which is then released.
					base.WndProc(ref m);
					IntPtr hdc = Win32.GetWindowDC(Handle);
					using (Graphics graphics = Graphics.FromHdc(hdc)) OnPaintAdornments(new PaintEventArgs(graphics, new Rectangle(Point.Empty, Size)));
					Win32.ReleaseDC(Handle, hdc);
					return;
				case WindowMessage.WM_NCMOUSEMOVE:
					OnNonClientMouseMove(PointerArgs());
					return;
				case WindowMessage.WM_NCLBUTTONDOWN:
					// The hit areas are window-relative.
					Point point = Control.MousePosition - new Size(Location);
					// The close button takes precedence over the grip and sizer. A sizer press
					// records the starting size and pointer position for later moves.
					if (closerBounds.Contains(point)) Close();
					else if (movable && moverBounds.Contains(point)) movesize = MoveSizeMode.Move;
					else if (sizable && sizerBounds.Contains(point))
					{
						movesize = MoveSizeMode.Size;
						originalBarSize = barSize;
						moveSizeClickLocation = Control.MousePosition;
					}
					// Capture delivers the rest of the drag as client WM_MOUSEMOVE and
					// WM_LBUTTONUP messages, which are routed back to the handlers only while a
					// drag is active.
					if (MoveSizeMode.None != movesize) Capture = true;
					return;
				case WindowMessage.WM_MOUSEMOVE:
					if (MoveSizeMode.None == movesize) break;
					OnNonClientMouseMove(PointerArgs());
					return;
				case WindowMessage.WM_LBUTTONUP:
				case WindowMessage.WM_NCLBUTTONUP:
					if (MoveSizeMode.None == movesize) break;
					OnNonClientMouseUp(PointerArgs());
					return;
				case WindowMessage.WM_WINDOWPOSCHANGED:
					// Part of the shell's appbar protocol; the message still goes on to the base
					// handler.
					if (IntPtr.Zero == appBarHandle) break;
					APPBARDATA abd = new APPBARDATA(appBarHandle);
					Win32.SHAppBarMessage(AppBarMessage.ABM_WINDOWPOSCHANGED, ref abd);
					break;
				case WindowMessage.WM_APPBAR:
					// Another bar moved: take this bar's place again; a full-screen window opening
					// (lParam true) lowers the bar, and its closing raises it again.
					if (AppBarNotification.ABN_POSCHANGED == (AppBarNotification) (int) m.WParam) ReDock();
					else if (AppBarNotification.ABN_FULLSCREENAPP == (AppBarNotification) (int) m.WParam) TopMost = IntPtr.Zero == m.LParam;
					return;
			}
			base.WndProc(ref m);
		}

		protected void GetSettings(Microsoft.Win32.RegistryKey key)
		{
			try
			{
				// Values are applied in order, and a missing value makes its cast throw. Settings
				// before it stay applied, and later ones are skipped. Left and Top only select the
				// screen holding that point.
				Edge = (DockStyle) (int) key.GetValue("Edge");
				BarSize = new Size((int) key.GetValue("Width"), (int) key.GetValue("Height"));
				Screen = Screen.FromPoint(new Point((int) key.GetValue("Left"), (int) key.GetValue("Top")));
			}
			catch (Exception ex)
			{
					Debug.WriteLine ("Error loading settings: " + ex.Message) ;
			}
		}

		protected void GetSettings(string key)
		{
			Microsoft.Win32.RegistryKey rk = null;
			try
			{
				// Opened read-only. A missing subkey yields null, which fails in the overload
				// above and is only logged.
				rk = Registry.CurrentUser.OpenSubKey(key);
				GetSettings(rk);
			}
			catch (Exception ex)
			{
				Debug.WriteLine ("Error loading settings: " + ex.Message) ;
			}
			finally
			{ 
				if (null != rk) rk.Close();
			}
		}

		protected void SaveSettings(Microsoft.Win32.RegistryKey key)
		{
			try
			{
				// Stored as integers; Left and Top are the window's position, which GetSettings
				// turns back into a screen. Failures are ignored.
				key.SetValue("Edge", (int) Edge);
				key.SetValue("Width", BarSize.Width);
				key.SetValue("Height", BarSize.Height);
				key.SetValue("Left", Left);
				key.SetValue("Top", Top);
			}
			catch (Exception)
			{
			}
		}

		protected void SaveSettings(string key)
		{
			Microsoft.Win32.RegistryKey rk = null;
			try
			{
				// Opened writable, or created when missing; the key is closed even if writing
				// fails.
				rk = Registry.CurrentUser.OpenSubKey(key, true);
				if(null == rk) rk = Registry.CurrentUser.CreateSubKey(key);
				SaveSettings(rk);
			}
			catch (Exception)
			{
			}
			finally
			{ 
				if (null != rk) rk.Close();
			}
		}
	}
}
