/*
 * Declares the shell appbar messages, window-positioning flags and native structs that cross into
 * shell32 and user32, together with drawing helpers for a caption close button and a set of frame
 * shades. The structs use sequential layout so their fields reach native code in the declared
 * order.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MeldaRel.AppBars
{
	internal enum AppBarMessage
	{
		ABM_NEW = 0,
		ABM_REMOVE = 1,
		ABM_QUERYPOS = 2,
		ABM_SETPOS = 3,
		ABM_WINDOWPOSCHANGED = 9,
	}

	/// <summary>
	/// Flags lets the positioning options be OR-ed into one argument.
	/// </summary>
	[Flags]
	internal enum SetWindowPosFlag
	{
		SWP_NOSIZE = 0x0001,
		SWP_NOZORDER = 0x0004,
		SWP_NOACTIVATE = 0x0010,
		SWP_NOSENDCHANGING = 0x0400,
		SWP_DEFERERASE = 0x2000,
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct RECT
	{
		public int left, top, right, bottom;

		/// <summary>
		/// Converts width and height into edge coordinates: a Rectangle at (10, 20) sized 30 by 40
		/// gives right 40 and bottom 60.
		/// </summary>
		public RECT(Rectangle r)
		{
			left = r.Left;
			top = r.Top;
			right = r.Right;
			bottom = r.Bottom;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct APPBARDATA
	{
		public int cbSize;
		public IntPtr hWnd;
		public int uCallbackMessage;
		public int uEdge;
		public RECT rc;
		public IntPtr lParam;

		/// <summary>
		/// The shell answers this bar with WM_APPBAR notifications.
		/// </summary>
		public APPBARDATA(IntPtr hWnd)
		{
			// The size field tells the shell which struct layout it was given, so it is set to the
			// marshalled size of this struct.
			cbSize = Marshal.SizeOf(typeof(APPBARDATA));
			this.hWnd = hWnd;
			uCallbackMessage = (int) WindowMessage.WM_APPBAR;
			uEdge = 0;
			rc = new RECT();
			lParam = IntPtr.Zero;
		}
	}

	internal class Win32
	{
		[DllImport("shell32.dll")]
		public static extern int SHAppBarMessage(AppBarMessage dwMessage, ref APPBARDATA pData);

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlag uFlags);

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		/// <summary>
		/// Draws on the window DC, for a redraw outside of painting.
		/// </summary>
		public static void DrawCloseButton(Form form, Rectangle bounds, bool hot)
		{
			// A window DC covers the whole window, frame included, so the bounds are relative to
			// the window's top-left corner, not the client area.
			IntPtr hdc = GetWindowDC(form.Handle);
			// The Graphics is disposed at the end of the using, before the DC is released on the
			// next line.
			using (Graphics graphics = Graphics.FromHdc(hdc)) DrawCloseButton(form, graphics, bounds, hot);
			ReleaseDC(form.Handle, hdc);
		}

		/// <summary>
		/// A hot button is drawn raised, a cold one flat.
		/// </summary>
		public static void DrawCloseButton(Form form, Graphics graphics, Rectangle bounds, bool hot)
		{
			// The same routine serves painting and out-of-paint redraws, so both look alike.
			ControlPaint.DrawCaptionButton(graphics, bounds, CaptionButton.Close, hot ? ButtonState.Normal : ButtonState.Flat);
		}

		/// <summary>
		/// Dark shades first, the background at index 3, light shades after it.
		/// </summary>
		public static Color[] GetAdornmentColors()
		{
			// ControlDark appears twice, at indices 1 and 2, so seven entries hold only five
			// distinct system colours.
			return new Color[] { SystemColors.ControlDarkDark, SystemColors.ControlDark, SystemColors.ControlDark, SystemColors.Control,
				SystemColors.ControlLightLight, SystemColors.ControlLight, SystemColors.ControlLightLight };
		}
	}
}
