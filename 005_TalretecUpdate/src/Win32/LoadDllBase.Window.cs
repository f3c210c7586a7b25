/*
 * The user32 window calls the updater window (007) makes: show and bring forward the window of a
 * running copy, flash the taskbar button, and list the top-level windows with the path of the
 * program that owns each; and the gdi32 call that frees the bitmaps it turns into images.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Talretec.Win32
{
    public static partial class LoadDllBase
    {
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool FlashWindow(IntPtr hWnd, int bInvert);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }

    public static class WinHandle
    {
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// The path of the program whose process owns hWnd, or "" when it cannot be read.
        /// </summary>
        public static string GetWindowModuleFileName(IntPtr hWnd)
        {
            uint processId;
            GetWindowThreadProcessId(hWnd, out processId);
            try
            {
                return Process.GetProcessById((int)processId).MainModule.FileName;
            }
            catch
            {
                return "";
            }
        }
    }

    /// <summary>
    /// The top-level windows at the time it was made.
    /// </summary>
    public class EnumWindowsList : IEnumerable
    {
        public class EnWindow
        {
            public IntPtr hWnd;
        }

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        private readonly ArrayList m_windows = new ArrayList();

        public EnumWindowsList()
        {
            EnumWindows(delegate(IntPtr hWnd, IntPtr lParam)
            {
                EnWindow window = new EnWindow();
                window.hWnd = hWnd;
                m_windows.Add(window);
                return true;
            }, IntPtr.Zero);
        }

        public IEnumerator GetEnumerator()
        {
            return m_windows.GetEnumerator();
        }
    }
}
