/*
 * Win32 functions, structures and constants used for window placement, window styles, icons and
 * the HTML help viewer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Platform invoke declarations of user32 and hhctrl.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>Show states of a window (SW_*).</summary>
		internal enum ShowWindowCommand
		{
			SW_SHOWNORMAL = 1,
			SW_SHOWMAXIMIZED = 3
		}

		/// <summary>Indexes for GetWindowLong/SetWindowLong.</summary>
		internal enum WindowLongIndex
		{
			GWL_STYLE = -16,
			GWL_EXSTYLE = -20
		}

		/// <summary>Window styles (WS_*).</summary>
		[Flags]
		internal enum WindowStyle : uint
		{
			WS_MAXIMIZEBOX = 0x00010000,
			WS_MINIMIZEBOX = 0x00020000
		}

		/// <summary>Extended window styles (WS_EX_*).</summary>
		[Flags]
		internal enum WindowStyleEx : uint
		{
			WS_EX_DLGMODALFRAME = 0x00000001
		}

		/// <summary>SetWindowPos flags (SWP_*).</summary>
		[Flags]
		internal enum ShowWindowFlags : uint
		{
			SWP_NOSIZE = 0x0001,
			SWP_NOMOVE = 0x0002,
			SWP_NOZORDER = 0x0004,
			SWP_FRAMECHANGED = 0x0020
		}

		/// <summary>Window messages.</summary>
		internal enum Message : uint
		{
			WM_SETICON = 0x0080
		}

		/// <summary>HtmlHelp commands.</summary>
		internal enum HtmlHelpCommand : uint
		{
			DisplayTableOfContents = 0x0001
		}

		/// <summary>The Win32 POINT structure.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct POINT
		{
			public int x;
			public int y;
		}

		/// <summary>The Win32 RECT structure.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>The Win32 WINDOWPLACEMENT structure, in its exact layout.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct WINDOWPLACEMENT
		{
			public int length;
			public int flags;
			public ShowWindowCommand showCmd;
			public POINT ptMinPosition;
			public POINT ptMaxPosition;
			public RECT rcNormalPosition;
		}

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetWindowPlacement(HandleRef hWnd, out WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SetWindowPlacement(HandleRef hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll", SetLastError = true)]
		internal static extern int GetWindowLong(HandleRef hWnd, WindowLongIndex nIndex);

		[DllImport("user32.dll", SetLastError = true)]
		internal static extern int SetWindowLong(HandleRef hWnd, WindowLongIndex nIndex, WindowStyle dwNewLong);

		[DllImport("user32.dll", SetLastError = true)]
		internal static extern int SetWindowLong(HandleRef hWnd, WindowLongIndex nIndex, WindowStyleEx dwNewLong);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SetWindowPos(HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, ShowWindowFlags uFlags);

		[DllImport("user32.dll")]
		internal static extern IntPtr SendMessage(HandleRef hWnd, Message msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		internal static extern IntPtr GetDesktopWindow();

		[DllImport("hhctrl.ocx", CharSet = CharSet.Auto)]
		internal static extern IntPtr HtmlHelp(IntPtr hwndCaller, string pszFile, HtmlHelpCommand uCommand, string dwData);
	}
}
