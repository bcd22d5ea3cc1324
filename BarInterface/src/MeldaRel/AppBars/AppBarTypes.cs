/*
 * Declares Win32 app-bar, window-message and non-client sizing constants, a child-alignment flag
 * set and a sizing struct; they hold no behavior, so only the enum values and the struct's field
 * order carry meaning.
 */
using System;
using System.Windows.Forms;

namespace MeldaRel.AppBars {
	internal enum AppBarStates {
		ABS_ALWAYSONTOP = 2,
	}

	internal enum AppBarNotification {
		ABN_STATECHANGE = 0,
		ABN_POSCHANGED,
		ABN_FULLSCREENAPP,
		ABN_WINDOWARRANGE,
	}

	internal enum AppBarEdge {
		ABE_LEFT = 0,
		ABE_TOP,
		ABE_RIGHT,
		ABE_BOTTOM,
	}

    /// <summary>
    /// Every Near member equals 0x0010, so Near alignments cannot be told apart; each Far member
    /// adds edge bits to it, e.g. VerticalFar 0x15 is 0x10|AlignLeft|AlignRight, and AllFar is
    /// 0x1F.
    /// </summary>
    [Flags]
    public enum ChildControlAlignment {
		None = 0,
		LeftNear = 0x0010,
		TopNear = 0x0010,
		RightNear = 0x0010,
		BottomNear = 0x0010,
		VerticalNear = 0x0010,
		HorizontalNear = 0x0010,
		AllNear = 0x0010,
		LeftFar = 0x0011,
		TopFar = 0x0012,
		RightFar = 0x0014,
		BottomFar = 0x0018,
		VerticalFar = 0x0015,
		HorizontalFar = 0x001A,
		AllFar = VerticalFar | HorizontalFar,
		NoAlignment = None,
		/// <summary>
		/// The Far bit of each edge alone, without the shared 0x0010.
		/// </summary>
		AlignLeft = 0x0001,
		AlignTop = 0x0002,
		AlignRight = 0x0004,
		AlignBottom = 0x0008,
    }

	internal enum WindowMessage {
		WM_NCCALCSIZE = 0x0083,
		WM_NCHITTEST = 0x0084,
		WM_NCPAINT = 0x0085,
		WM_NCMOUSEMOVE = 0xA0,
		WM_NCLBUTTONDOWN = 0xA1,
		WM_NCLBUTTONUP = 0xA2,
		WM_WINDOWPOSCHANGING = 0x0046,
		WM_WINDOWPOSCHANGED = 0x0047,
		WM_MOUSEMOVE = 0x0200,
		WM_LBUTTONUP = 0x0202,
		WM_APPBAR = 0xABB0,
	}

	[Flags]
	internal enum NCCalcSizeRedrawFlag {
		WVR_HREDRAW = 0x0100,
		WVR_VREDRAW = 0x0200,
		/// <summary>
		/// Both bits together give 0x0300.
		/// </summary>
		WVR_REDRAW = (WVR_HREDRAW | WVR_VREDRAW),
	}

	/// <summary>
	/// Default sequential layout keeps the three rectangles before the pointer, in declared order,
	/// for native marshaling.
	/// </summary>
	internal struct NCCALCSIZE_PARAMS {
		public RECT r0, r1, r2;
		public IntPtr wp;
	}
}
