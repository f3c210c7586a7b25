/*
 * Static helpers of the Yandex Disk plug-in: the service addresses (settings under
 * HKCU Software\Talretec\CloudStorage, defaulting to Yandex's own), paths given as web URLs under the
 * root URL, the requests with the stored token, the connectivity checks, and one shared NativeWindow
 * that wraps the host's window handle.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Talretec.YandexDisk
{
    class Util
    {
        static NativeWindow nativeWindow = null;
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        static extern bool InternetGetConnectedState(out int Description, int ReservedValue);
        const int INTERNET_CONNECTION_OFFLINE = 32;

        static public string GetSetting(string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Talretec\CloudStorage"))
            {
                string value = key?.GetValue(name) as string;
                return (string.IsNullOrEmpty(value) ? defaultValue : value).TrimEnd('/');
            }
        }

        static public bool IsYandexUrl(string url)
        {
            return !string.IsNullOrEmpty(url) && url.IndexOf(Define.RootURL) == 0;
        }

        // "https://disk.yandex.com/client/disk/a/b/" gives "/a/b", the root URL gives "/", a foreign URL "".
        static public string ConvertYandiskPath(string url)
        {
            if (!IsYandexUrl(url))
                return "";

            string path = url.Substring(Define.RootURL.Length).TrimEnd('/');
            if (path.Length == 0)
                return Define.RootPath;
            if (path[0] != '/')
                return "";
            return path;
        }

        static public HttpWebRequest CreateHttpWebRequest(string method, string url, Token token)
        {
            if (token == null || string.IsNullOrEmpty(token.AccessToken))
                return null;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ProtocolVersion = HttpVersion.Version11;
            request.Method = method;
            request.ContentType = "application/x-www-form-urlencoded";
            request.Headers.Add(string.Format("Authorization: OAuth {0}", token.AccessToken));
            if (method != "GET")
                request.ContentLength = 0; // sent by .NET on Windows for a request without body; not by Mono
            return request;
        }

        static public void SetWin32Handle(Int64 handle)
        {
            if (nativeWindow == null)
                nativeWindow = new NativeWindow();
            else
                nativeWindow.ReleaseHandle();

            if (handle != 0)
                nativeWindow.AssignHandle((IntPtr)handle);
        }

        static public IWin32Window GetWin32Handle()
        {
            return nativeWindow;
        }

        static public bool IsReadyToInternet()
        {
            try
            {
                int status;
                bool ret = InternetGetConnectedState(out status, 0);
                if ((status & INTERNET_CONNECTION_OFFLINE) != 0)
                    ret = false;
                return ret;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // No wininet (Mono on Linux): ask the network interfaces instead.
                return NetworkInterface.GetIsNetworkAvailable();
            }
        }

        /// <summary>
        /// Set only while a check runs, so that AbortkConnectedToYandexDisk can cancel it.
        /// </summary>
        static HttpWebRequest httpYandexRequest;

        // Asks the disk with the token; a refused token is marked revoked and dropped.
        static public bool CheckConnectedToYandexDisk(Token token)
        {
            HttpWebRequest request = CreateHttpWebRequest("GET", Define.ApiURL + "/v1/disk/", token);
            if (request == null)
                return false;

            httpYandexRequest = request;
            try
            {
                request.GetResponse().Close();
                return true;
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    token.IsRevoke = true;
                    token.AccessToken = null;
                }
                return false;
            }
            finally
            {
                httpYandexRequest = null;
            }
        }

        static public void AbortkConnectedToYandexDisk()
        {
            httpYandexRequest?.Abort();
        }
    }
}
