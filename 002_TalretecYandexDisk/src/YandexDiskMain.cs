/*
 * Implements the COM entry object for a Yandex Disk session. Open reuses or checks a stored access
 * token and runs an OAuth authorization when no token is usable. It then looks up the account
 * email and creates the YandexDiskCurrent that marks the session as open. The one Token instance
 * is shared with the current-location and file-transfer objects, and Close discards both and can
 * also delete the token. Token refreshes and wait dialogs are limited to one per five seconds, and
 * messageCode keeps the last failure of Open.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Talretec.OAuth;
using static Talretec.YandexDisk.FileTransfer;
using System.Globalization;

namespace Talretec.YandexDisk
{
    [ComVisible(true)]
    [Guid("7E55D669-F3BB-46E5-97C5-E2A277F1586E")]
    [ComSourceInterfaces((typeof(ITalretecYandexDiskMain)))]
    [ProgId("Talretec.YandexDisk.Main")]
    public class YandexDiskMain : ITalretecYandexDiskMain
    {
        /// <summary>
        /// Held only while Open runs an authorization, so Abort can cancel it, and cleared once the
        /// attempt ends.
        /// </summary>
        private ITalretecOAuth talretecOAuth;
        /// <summary>
        /// Time of the last successful open or token refresh. Close sets it to MinValue, which
        /// makes the next IsOpen refresh at once.
        /// </summary>
        private DateTime lastUpdateStamp;
        /// <summary>
        /// Time the wait dialog last closed. RunYandexResponseDlg uses it to show at most one
        /// dialog per five seconds.
        /// </summary>
        private DateTime lastWaitResponseStamp;
        /// <summary>
        /// A non-null value together with a non-empty access token is what IsOpenNoUpdate treats as
        /// open.
        /// </summary>
        private YandexDiskCurrent current;
        private Token token;
        private FileTransfer filetransfer;
        /// <summary>
        /// Reset by each Open and set only when an OAuth attempt fails with an abort or a timeout.
        /// </summary>
        private MessageCode messageCode;

        // Constructor

        public YandexDiskMain()
        {
            token = new Token();
            token.Init();
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Removing the handler before adding it keeps this static handler registered at most
            // once per AppDomain, even when several instances are created.
            currentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
            currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
            this.SetLCID(0x409);
        }

        /// <summary>
        /// Only drops references and releases nothing else.
        /// </summary>
        ~YandexDiskMain()
        {
            talretecOAuth = null;
            token = null;
        }


        //-------------------------------------------------- 
        // ITalretecYandexDiskMain
        //-------------------------------------------------- 

        public bool Open()
        {
            // Cleared first so that GetErrorCode reports only the failure of this call.
            messageCode = MessageCode.None;

            if (IsOpenNoUpdate())
            {
                return true;
            }

            bool isReady = Util.IsReadyToInternet();
            if (!isReady)
            {
                // Without internet the session is dropped, but the stored token is kept for a
                // later attempt.
                Close(false);
                return false;
            }

            if (!string.IsNullOrEmpty(token.AccessToken))
            {
                isReady = Util.CheckConnectedToYandexDisk(token);
                if (!isReady)
                {
                    // A failed check ends the open, unless the token was revoked and its access
                    // token cleared. In that case control falls through to authorize again.
                    if (!(token.IsRevoke && string.IsNullOrEmpty(token.AccessToken)))
                    {
                        Close(false);
                        return false;
                    }
                }
            }

            // Reached with an empty token either on first use or after the revoke case above.
            if (string.IsNullOrEmpty(this.token.AccessToken))
            {
                if (talretecOAuth == null)
                {
                    talretecOAuth = new OAuthMain();
                }
                talretecOAuth.SetService("Yandex");
                talretecOAuth.AddScopes("cloud_api:disk.info");
                talretecOAuth.AddScopes("cloud_api:disk.app_folder");
                talretecOAuth.AddScopes("cloud_api:disk.read");
                talretecOAuth.AddScopes("cloud_api:disk.write");
                talretecOAuth.AddScopes("login:email");

                YandexOAuthClient oauthClient = new YandexOAuthClient();
                talretecOAuth.SetClient(oauthClient);

                // On success the token fields are copied from the OAuth result. On failure only
                // abort and timeout are mapped, and any other OAuth error leaves messageCode at
                // None.
                bool result = talretecOAuth.RunAuthorization();
                if (result)
                {
                    ITokenInfo tokenInfo = talretecOAuth.GetToken();
                    this.token.AccessToken = tokenInfo.AccessToken;
                    this.token.RefreshToken = tokenInfo.RefreshToken;
                    this.token.TokenType = tokenInfo.TokenType;
                    this.token.ExpiresInSeconds = tokenInfo.ExpiresInSeconds;
                }
                else
                {
                    Talretec.OAuth.MessageCode errorOAuth = talretecOAuth.GetErrorCode();
                    switch (errorOAuth)
                    {
                        case Talretec.OAuth.MessageCode.Abort:
                            messageCode = MessageCode.Abort;
                            break;
                        case Talretec.OAuth.MessageCode.Error_TimeOut:
                            messageCode = MessageCode.Error_TimeOut;
                            break;
                    }
                }
                // Dropped after each attempt, so a later Abort no longer targets a finished
                // authorization.
                talretecOAuth = null;
            }

            if (token != null)
            {
                // Looked up before the session opens. GetAccount returns null when the token is
                // empty or the request fails.
                token.AccountEmail = GetAccount();
            }

            // Fails when no access token was obtained, and SetToken runs only on success.
            bool isOpen = OpenYandexService();
            if (isOpen)
            {
                token.SetToken();
            }

            return isOpen;
        }

        public void Close()
        {
            Close(true);
        }

        public void Abort()
        {
            // Cancels a connection check in progress, and also an authorization if one is running.
            Util.AbortkConnectedToYandexDisk();

            talretecOAuth?.Abort();
        }

        public bool IsOpen()
        {
            // Going offline drops current but keeps the token, so the fallback below can still
            // return true from the token alone.
            bool isReady = Util.IsReadyToInternet();
            if (!isReady)
            {
                Close(false);
            }

            if (this.IsOpenNoUpdate())
            {
                return true;
            }

            DateTime current = DateTime.Now;
            // Refreshes at most once per five seconds. After Close the MinValue stamp makes the
            // first call refresh immediately.
            DateTime limitTokenUpdate = lastUpdateStamp.AddSeconds(5.0);
            if (limitTokenUpdate < current)
            {
                lastUpdateStamp = DateTime.Now;
                token.UpdateToken();
            }

            // Reports open whenever an access token exists, even though current may still be null.
            if (!string.IsNullOrEmpty(this.token.AccessToken))
            {
                return true;
            }

            return false;
        }

        public void SeParentWin32Handle(Int64 handle)
        {
            Util.SetWin32Handle(handle);
        }

        public void SetLCID(long lcid)
        {
            // Identifier 1034 is mapped to the es-AR culture. Any other value goes to
            // CultureInfo(int) after an int cast, which throws for an unknown identifier.
            switch (lcid)
            {
                case 1034:
                    Properties.Resources.Culture = new System.Globalization.CultureInfo("es-AR");
                    break;
                default:
                    Properties.Resources.Culture = new System.Globalization.CultureInfo((int)lcid);
                    break;
            }
        }

        public string GetAccountEMail()
        {
            return token.AccountEmail;
        }

        public MessageCode GetErrorCode()
        {
            return messageCode;
        }

        public string GetRootURL()
        {
            return "https://disk.yandex.com/client/disk";
        }

        public bool IsExist(string url)
        {
            // Because current is created here, the open check below depends only on the access
            // token.
            if (current == null)
            {
                current = new YandexDiskCurrent(token);
            }

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            if (!IsOpenNoUpdate() || (current == null))
            {
                return false;
            }

            // A match with the current location answers without a network request.
            bool isCurrent = current.IsCurrnetPath(url);
            if (isCurrent)
            {
                return true;
            }

            string path = Util.ConvertYandiskPath(url);
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // Queries the resource by its converted path with a listing limit of 0. Any
            // WebException, such as a not-found reply, counts as absent.
            UrlParameters urlParams = new UrlParameters();
            urlParams.Add("path", path);
            urlParams.Add("limit", "0");
            string requestString = Define.ApiURL + string.Format("/v1/disk/resources/?{0}",
                urlParams.GetUrlParametrs());

            HttpWebRequest hwRequest = Util.CreateHttpWebRequest("GET", requestString, this.token);
            if (hwRequest == null)
            {
                return false;
            }

            JObject jsonObj = null;

            try
            {
                WebResponse hwRes = hwRequest.GetResponse();
                using (StreamReader responseReader = new StreamReader(hwRes.GetResponseStream()))
                {
                    string sReadData = responseReader.ReadToEnd();
                    jsonObj = (JObject)JsonConvert.DeserializeObject(sReadData);
                }
            }
            catch (WebException)
            {
                return false;
            }

            // The returned path loses its prefix up to the first colon, as in YandexDiskItem, and
            // must then match the requested path ignoring case. For example, disk:/Docs against
            // /docs matches.
            string searchPath = jsonObj["path"].ToString();
            int index = searchPath.IndexOf(":");
            if (0 <= index)
            {
                searchPath = searchPath.Substring(index + 1);
            }
            if (string.IsNullOrEmpty(searchPath))
            {
                return false;
            }

            if (!searchPath.Equals(path, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }

            // It's exist !!!
            return true;
        }

        public ITalretecYandexDiskCurrent GetCurrent()
        {
            // May show the wait dialog first when a token exists but the session is not open.
            // Returns null unless the session is open afterwards.
            RunYandexResponseDlg();

            if (!IsOpenNoUpdate())
            {
                return null;
            }
            return current;
        }

        public ITalretecYandexDiskFileTransfer GetFileTransfer()
        {
            RunYandexResponseDlg();

            // Created once with the shared token, even when the session is not open, and reused
            // until Close discards it.
            if (filetransfer == null)
            {
                filetransfer = new FileTransfer(token);
            }
            return filetransfer;
        }


        //-------------------------------------------------- 
        //-------------------------------------------------- 

        private bool OpenYandexService()
        {
            // current is created only here and in IsExist, each time with the shared token.
            if (string.IsNullOrEmpty(this.token.AccessToken))
            {
                return false;
            }

            current = new YandexDiskCurrent(this.token);
            lastUpdateStamp = System.DateTime.Now;
            return true;
        }

        #region Basic API

        /// <summary>
        /// Posts format=json to the login info endpoint with the token and reads default_email from
        /// the reply. Web and I/O errors give null.
        /// </summary>
        private string GetAccount()
        {
            if (string.IsNullOrEmpty(token.AccessToken))
            {
                return null;
            }

            string consString = string.Format("format=json");
            string retAccount = null;

            string postUrl = Define.LoginURL + "/info";
            HttpWebRequest hwRequest = Util.CreateHttpWebRequest("POST", postUrl, this.token);
            if (hwRequest == null)
            {
                return null;
            }

            // ContentLength is set before the request stream is opened, because HttpWebRequest
            // rejects the change after that.
            byte[] _postData = Encoding.ASCII.GetBytes(consString);
            hwRequest.ContentLength = _postData.Length;
            try
            {
                using (Stream _stream = hwRequest.GetRequestStream())
                {
                    _stream.Write(_postData, 0, _postData.Length);
                }

                WebResponse hwRes = hwRequest.GetResponse();
                using (StreamReader responseReader = new StreamReader(hwRes.GetResponseStream()))
                {
                    string sReadData = responseReader.ReadToEnd();
                    dynamic cons = JsonConvert.DeserializeObject(sReadData);
                    retAccount = cons.default_email;
                }
            }
            catch (WebException)
            {
            }
            catch (IOException)
            {
            }

            return retAccount;
        }

        #endregion Basic API

        private void Close(bool deleteToken)
        {
            current = null;
            filetransfer = null;

            // MinValue makes the next IsOpen refresh the token immediately.
            lastUpdateStamp = DateTime.MinValue;
            // Only the public Close deletes the token. Internal closes on lost connectivity keep
            // it.
            if (deleteToken)
            {
                token.DeleteToken();
            }
        }

        private bool IsOpenNoUpdate()
        {
            // Open means both an access token and a current-location object exist. Nothing is
            // refreshed or requested here.
            if (token != null && !string.IsNullOrEmpty(this.token.AccessToken)
                && (current != null)
                )
            {
                return true;
            }

            return false;
        }

        [ComVisible(false)]
        private void RunYandexResponseDlg()
        {
            // Shown only when a token exists but the session is not open, and at most once per
            // five seconds counted from when the last dialog closed.
            if (!this.IsOpenNoUpdate() && !string.IsNullOrEmpty(token.AccessToken))
            {

                DateTime current = DateTime.Now;
                DateTime limitBrowserTime = lastWaitResponseStamp.AddSeconds(5.0);
                if (limitBrowserTime < current)
                {
                    WaitResponseDlg dlg = new WaitResponseDlg(this);

                    DialogResult dlgResult;
                    // Uses the parent window set through SeParentWin32Handle as the owner when one
                    // is stored.
                    if (Util.GetWin32Handle() != null)
                    {
                        dlgResult = dlg.ShowDialog(Util.GetWin32Handle());
                    }
                    else
                    {
                        dlgResult = dlg.ShowDialog();
                    }

                    // A result other than OK that was not a user abort is reported as a connection
                    // problem. Literal \n sequences in the resource text become real line breaks.
                    if ((dlgResult != DialogResult.OK) && !dlg.IsAbort())
                    {
                        string message = Properties.Resources.IDS_Error_InternetConnection.Replace(@"\n", Environment.NewLine);
                        MessageBox.Show(message, Properties.Resources.IDS_ConnectionStatus);
                    }

                    lastWaitResponseStamp = DateTime.Now;
                }
            }
        }

        [ComVisible(false)]
        private static System.Reflection.Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // Keeps the simple name before the first comma, so a full name such as
            // Newtonsoft.Json, Version=... leads to a probe for Newtonsoft.Json.dll.
            int commaIndex = args.Name.IndexOf(",");
            string shortAssemblyName = commaIndex < 0 ? args.Name : args.Name.Substring(0, commaIndex);
            string startPath = Application.StartupPath;
            // Probes a subfolder of the startup directory first, then the startup directory
            // itself.
            string[] addSubPath = { @"\VFS\GoogleDrive\", @"\" };

            System.Reflection.Assembly memberAssembly = null;
            foreach (string subPath in addSubPath)
            {
                string path = string.Format(@"{0}{1}{2}.dll", startPath, subPath, shortAssemblyName);
                // Load failures are ignored so that the next folder is tried. Null is returned
                // when no folder yields an assembly, and the runtime then reports it as missing.
                try
                {
                    memberAssembly = System.Reflection.Assembly.LoadFrom(path);
                }
                catch (Exception)
                {
                }

                if (memberAssembly != default(System.Reflection.Assembly))
                {
                    return memberAssembly;
                }
            }
            return memberAssembly;

        }

        /// <summary>
        /// Supplies fixed client values to the OAuth library through GetPrimary, GetSecondary and
        /// GetLow. Open passes a new instance to SetClient before each authorization.
        /// </summary>
        [ComVisible(false)]
        private class YandexOAuthClient : ITalretecOAuthClient
        {
            private const string clientId = @"YOUR_ENCRYPTED_CLIENT_ID";
            private const string clientSecret = @"YOUR_ENCRYPTED_CLIENT_SECRET";
            private const string low = @"YOUR_ENCRYPTION_KEY";

            public string GetPrimary()
            {
                return clientId;
            }

            public string GetSecondary()
            {
                return clientSecret;
            }

            public string GetLow()
            {
                return low;
            }
        }
    }
}
