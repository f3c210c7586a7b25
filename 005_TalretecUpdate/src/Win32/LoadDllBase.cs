/*
 * The Windows calls the engine makes after an update: tell the windows that fonts and file
 * associations changed, and add or remove a font. Off Windows there is nothing to tell: they do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Talretec.Win32
{
	public static partial class LoadDllBase
	{
		public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);
		public const int WM_FONTCHANGE = 0x1D;
		public const int SHCNE_ASSOCCHANGED = 0x08000000;
		public const int SHCNF_FLUSH = 0x1000;

		private static readonly bool s_isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

		[DllImport("user32.dll", EntryPoint = "PostMessage")]
		private static extern bool PostMessageW(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
		private static extern void SHChangeNotifyW(int eventId, int flags, IntPtr item1, IntPtr item2);

		[DllImport("gdi32.dll", EntryPoint = "AddFontResource", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int AddFontResourceW(string fileName);

		[DllImport("gdi32.dll", EntryPoint = "RemoveFontResource", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool RemoveFontResourceW(string fileName);

		public static bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			return s_isWindows && PostMessageW(hWnd, msg, wParam, lParam);
		}

		public static void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2)
		{
			if (s_isWindows)
				SHChangeNotifyW(eventId, flags, item1, item2);
		}

		public static int AddFontResource(string fileName)
		{
			return s_isWindows ? AddFontResourceW(fileName) : 1;
		}

		public static bool RemoveFontResource(string fileName)
		{
			return s_isWindows ? RemoveFontResourceW(fileName) : true;
		}
	}
}
