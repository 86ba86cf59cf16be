/*
 * Imports user32 entry points through P/Invoke and names the flag values they take. Only
 * SetWindowLongPtr adds logic: it picks the 64-bit or the 32-bit entry point by pointer size, then
 * writes the owner window through GWL_HWNDPARENT.
 */
using System;
using System.Runtime.InteropServices;

namespace Vector.PopupList {
	/// <summary>
	/// The user32 calls and constants that show the popup without activating it and find the
	/// editor's parent windows.
	/// </summary>
	internal static class WinAPI {
		/// <summary>
		/// An extended window style: a window that has it does not become the active window when it
		/// is clicked.
		/// </summary>
		public const int WS_EX_NOACTIVATE = 0x08000000;

		public const uint SWP_NOSIZE = 0x0001;
		public const uint SWP_NOMOVE = 0x0002;
		public const uint SWP_NOACTIVATE = 0x0010;
		public const uint SWP_SHOWWINDOW = 0x0040;

		public const int SW_SHOWNA = 8;

		public const int GWL_HWNDPARENT = -8;

		/// <summary>
		/// Answering WM_MOUSEACTIVATE with MA_NOACTIVATE keeps a mouse click from activating the
		/// window.
		/// </summary>
		public const int WM_MOUSEACTIVATE = 0x0021;
		public const int MA_NOACTIVATE = 3;

		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr GetActiveWindow();

		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

		/// <summary>
		/// A 32-bit user32 exports only SetWindowLong, while a 64-bit one also exports
		/// SetWindowLongPtr, so both are declared under private names.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong32(HandleRef hWnd, int nIndex, int dwNewLong);

		[DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
		private static extern IntPtr SetWindowLongPtr64(HandleRef hWnd, int nIndex, IntPtr dwNewLong);

		/// <summary>
		/// Makes owner the owner window of hWnd.
		/// </summary>
		public static IntPtr SetWindowLongPtr(HandleRef hWnd, IntPtr owner) {
			// IntPtr.Size is 8 in a 64-bit process. There the pointer-sized call is needed so the
			// owner handle is not cut to 32 bits.
			if (IntPtr.Size == 8) {
				return SetWindowLongPtr64(hWnd, GWL_HWNDPARENT, owner);
			}
			// In a 32-bit process a handle fits in an int, so ToInt32 loses nothing.
			return new IntPtr(SetWindowLong32(hWnd, GWL_HWNDPARENT, owner.ToInt32()));
		}
	}
}
