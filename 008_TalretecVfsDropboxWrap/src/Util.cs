/*
 * Static helpers for the Dropbox wrapper: they turn a Dropbox web URL into a path from the Dropbox
 * root, hold a parent window handle for dialogs, and check internet connectivity. The window
 * handle lives in a single static NativeWindow that SetWin32Handle and GetWin32Handle share, so
 * each SetWin32Handle call replaces the handle for every caller.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;

using System.Runtime.InteropServices;

namespace Talretec.Vfs.DropboxWrap
{
    class Util
    {
        /// <summary>
        /// Created by the first SetWin32Handle call; until then GetWin32Handle returns null.
        /// </summary>
        private static NativeWindow nativeWindow;

        #region Internet check

        /// <summary>
        /// Flag bits that InternetGetConnectedState returns; only the offline bit is tested below.
        /// </summary>
        [Flags]
        enum ConnectionState : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }

        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        #endregion


        public static string ConvertDropboxPath(string path)
        {
            if( path == null || path.Length == 0 )
            {
                return path;
            }

            const string url = "https://www.dropbox.com/home";

            if (path.Length < url.Length)
            {
                return path;
            }

            string header = path.Substring(0, url.Length);

            // The prefix comparison ignores case, so HOME and home both match.
            if (!header.Equals(url, StringComparison.InvariantCultureIgnoreCase) )
            {
                return path;
            }

            string tail = path.Substring(url.Length);

            if (tail == null || tail.Length == 0)
            {
                return "/";
            }

            // When the prefix is followed by something other than a slash, as in .../homepage, the
            // input is not a home path and is kept as given.
            if (tail[0] != '/')
            {
                return path;
            }

            return tail.Replace('\\', '/');
        }

        /// <summary>
        /// Wraps the caller's window handle so it can serve as the owner of dialogs. Any handle
        /// already held is released first, and a handle of 0 leaves the wrapper without a window.
        /// </summary>
        public static void SetWin32Handle(long handle)
        {
            System.IntPtr intPtr = new System.IntPtr(handle);

            if (nativeWindow == null)
            {
                nativeWindow = new NativeWindow();
            }
            else
            {
                nativeWindow.ReleaseHandle();
            }

            if (handle != 0)
            {
                nativeWindow.AssignHandle(intPtr);
            }
        }

        public static IWin32Window GetWin32Handle()
        {
            return (IWin32Window)nativeWindow;
        }

        /// <summary>
        /// Uses wininet where it is available and treats the offline flag as disconnected even when
        /// the call succeeds. If the DLL or entry point is missing, it falls back to
        /// NetworkInterface.GetIsNetworkAvailable.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            int Desc;
            bool result;
            try
            {
                result = InternetGetConnectedState(out Desc, 0);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // No wininet (Mono): ask the network interfaces instead.
                return NetworkInterface.GetIsNetworkAvailable();
            }

            if ((Desc & (int)ConnectionState.INTERNET_CONNECTION_OFFLINE) != 0)
            {
                result = false;
            }

            return result;
        }

    }
}
