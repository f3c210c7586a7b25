/*
 * Declares the user32 functions the controls in this namespace use to walk windows, show and focus
 * them and send or post messages. It also defines the WINDOWPOS layout read from
 * WM_WINDOWPOSCHANGED and a SendMessage wrapper with a fallback.
 */
using System;
using System.Runtime.InteropServices;

namespace FensaFen
{
	internal static class NativeMethods
	{
		/// <summary>
		/// Field order and sizes follow the Win32 WINDOWPOS structure, so cx and cy can be read
		/// straight from a message's LParam pointer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public uint flags;
		}

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool IsWindowVisible(IntPtr hWnd);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		public static extern IntPtr SetFocus(IntPtr hWnd);

		[DllImport("user32.dll", EntryPoint = "PostMessageW")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "SendMessageW")]
		private static extern IntPtr SendMessageW(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		// Without user32 (Mono), the message goes to the control's own handling of it.
		public static unsafe IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			// Only a missing entry point or library is caught, and only at call time. The fallback
			// gets the same arguments, with wParam narrowed to uint.
			try { return SendMessageW(hWnd, msg, wParam, lParam); }
			catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
			{
				return (IntPtr)global::Module1.SendMessageW((HWND__*)hWnd, (uint)msg, (uint)wParam, (void*)lParam);
			}
		}
	}
}
