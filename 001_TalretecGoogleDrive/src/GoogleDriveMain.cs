/*
 * The class the host creates (ProgId Talretec.GoogleDrive.Main). Open signs in through
 * Talretec.OAuth when no token is kept, builds the DriveService on the token (at the address of
 * Util.GetDriveApiUrl), reads the account and the root folder id, and hands the service on to
 * GoogleDriveCurrent, CrawlingList and FileTransfer. The token and the account's e-mail are kept
 * between runs in a FileDataStore; Close drops them.
 */
using System;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Talretec.OAuth;

namespace Talretec.GoogleDrive
{
    /// <summary>
    /// The COM-visible entry class. driveService, current and crawlingList are set together by
    /// OpenGoogleService and cleared together by Close, while the token can outlive them.
    /// </summary>
    [ComVisible(true)]
    [Guid("5C0E4B1D-7A1F-4E0B-9D3C-2B8F6A41C7E2")]
    [ComSourceInterfaces((typeof(ITalretecGoogleDriveMain)))]
    [ProgId("Talretec.GoogleDrive.Main")]
    public class GoogleDriveMain : ITalretecGoogleDriveMain
    {
        /// <summary>
        /// The single key under which both the token and the e-mail are stored and read; each call
        /// names the type it reads or writes.
        /// </summary>
        private const string TokenKey = "user";
        private ITalretecOAuth talretecOAuth;
        /// <summary>
        /// Set by IsOpen's reread and by a successful OpenGoogleService. Close resets it to
        /// MinValue so the next IsOpen rereads the store at once.
        /// </summary>
        private DateTime lastUpdateStamp;
        /// <summary>
        /// Time RunGoogleResponseDlg last closed its dialog; keeps the dialog from reappearing
        /// within 5 seconds.
        /// </summary>
        private DateTime lastWaitResponseStamp;
        private DriveService driveService;
        private GoogleDriveCurrent current;
        private CrawlingList crawlingList;
        private FileTransfer filetransfer;
        private MessageCode messageCode;
        private TokenResponse token;
        private string accountEmail;
        private readonly FileDataStore tokenStore = new FileDataStore("Talretec.GoogleDrive");

        public GoogleDriveMain()
        {
            // Loads a token kept from an earlier run, so IsOpen can report one before Open has
            // run; only Open builds the service.
            token = tokenStore.GetAsync<TokenResponse>(TokenKey).Result;
            accountEmail = tokenStore.GetAsync<string>(TokenKey).Result;
            // Resource strings start in English (0x409 is en-US) until the host calls SetLCID.
            this.SetLCID(0x409);
        }

        //--------------------------------------------------
        // ITalretecGoogleDriveMain
        //--------------------------------------------------

        public bool Open()
        {
            messageCode = MessageCode.None;

            if (IsOpenNoUpdate())
            {
                return true;
            }

            // Offline only drops the built service and keeps the token (Close(false)), so a later
            // Open can reconnect without signing in.
            if (!Util.IsReadyToInternet() || !Util.CheckConnectedToGoogleDrive())
            {
                Close(false);
                return false;
            }

            // A stored token the service refuses is dropped by OpenGoogleService, and signing in
            // again follows.
            bool isOpen = token != null && OpenGoogleService();
            // SignIn runs only when no token remains. A kept token that failed with anything but
            // 401 stays, and Open returns false without prompting.
            if (!isOpen && token == null && SignIn())
            {
                isOpen = OpenGoogleService();
            }

            if (isOpen)
            {
                // Saves the token, including one just got from SignIn, together with the e-mail
                // that OpenGoogleService read.
                tokenStore.StoreAsync(TokenKey, token).Wait();
                tokenStore.StoreAsync(TokenKey, accountEmail).Wait();
            }
            return isOpen;
        }

        public void Close()
        {
            Close(true);
        }

        public void Abort()
        {
            // Cancels a connectivity check in progress, then a running sign-in; talretecOAuth is
            // non-null only while SignIn runs.
            Util.AbortkConnectedToGoogleDrive();

            talretecOAuth?.Abort();
        }

        public bool IsOpen()
        {
            if (!Util.IsReadyToInternet())
            {
                Close(false);
            }

            if (this.IsOpenNoUpdate())
            {
                return true;
            }

            DateTime now = DateTime.Now;
            // When not open, rereads the store at most once per 5 seconds. With the stamp at
            // 10:00:00, a call at 10:00:04 reads nothing and one at 10:00:06 rereads.
            if (lastUpdateStamp.AddSeconds(5.0) < now)
            {
                lastUpdateStamp = now;
                token = tokenStore.GetAsync<TokenResponse>(TokenKey).Result;
                accountEmail = tokenStore.GetAsync<string>(TokenKey).Result;
            }

            // True means a token is kept, not that the service is built; GetCurrent and
            // GetFileTransfer deal with that gap.
            return token != null;
        }

        public void SeParentWin32Handle(Int64 handle)
        {
            Util.SetWin32Handle(handle);
        }

        public void SetLCID(long lcid)
        {
            switch (lcid)
            {
                // LCID 1034 is mapped to es-AR instead of CultureInfo(1034). Every other value
                // goes to CultureInfo, which throws on an LCID it does not know.
                case 1034:
                    Properties.Resources.Culture = new CultureInfo("es-AR");
                    break;
                default:
                    Properties.Resources.Culture = new CultureInfo((int)lcid);
                    break;
            }
        }

        public string GetAccountEMail()
        {
            return accountEmail;
        }

        public MessageCode GetErrorCode()
        {
            return messageCode;
        }

        public string GetRootURL()
        {
            return Define.RootURL;
        }

        public bool IsExist(string path)
        {
            if (string.IsNullOrEmpty(path) || !IsOpenNoUpdate())
            {
                return false;
            }

            // A path naming the current location is answered without a request.
            if (current.IsCurrnetPath(path))
            {
                return true;
            }

            try
            {
                // A path that carries an item id is checked with one Files.Get asking only for the
                // id; a missing item throws and ends as false below.
                string id = Util.GetItemIdFromPath(path);
                if (!string.IsNullOrEmpty(id))
                {
                    var getRequest = driveService.Files.Get(id);
                    getRequest.Fields = "id";
                    return getRequest.Execute() != null;
                }

                // By path: the folders of the parent path from the crawling list, then the name in
                // them.
                string slashedPath = Util.ConvertGooglePath(path);
                if (string.IsNullOrEmpty(slashedPath))
                {
                    return false;
                }
                if (slashedPath == Define.RootPath)
                {
                    return true;
                }

                // For "/a/b.txt" lastSplit is 2, so the folders found for "/a" become the parents
                // and "b.txt" the name. For "/b.txt" lastSplit is 0, so the root id stays the only
                // parent.
                int lastSplit = slashedPath.LastIndexOf("/");
                string query = string.Format("'{0}' in parents", Define.RootFileId);
                if (0 < lastSplit)
                {
                    var parents = crawlingList.SearchFolderId(slashedPath.Substring(0, lastSplit), 0);
                    if (parents.Count == 0)
                    {
                        return false;
                    }
                    // The crawling list can match several folders for the parent path, so the
                    // query accepts a parent in any of them.
                    query = string.Join(" or ", parents.ConvertAll(item => string.Format("'{0}' in parents", item.Id)));
                }

                var listRequest = driveService.Files.List();
                // Backslashes are doubled before quotes are escaped, so the backslash added in
                // front of a quote is not doubled again.
                listRequest.Q = string.Format("({0}) and name='{1}' and trashed=false", query,
                    slashedPath.Substring(lastSplit + 1).Replace("\\", "\\\\").Replace("'", "\\'"));
                listRequest.Fields = "files(id)";
                return listRequest.Execute().Files.Count > 0;
            }
            catch (Exception)
            {
                // Any failure, network errors included, reads as "does not exist".
                return false;
            }
        }

        public ITalretecGoogleDriveCurrent GetCurrent()
        {
            RunGoogleResponseDlg();

            if (!IsOpenNoUpdate())
            {
                return null;
            }
            return current;
        }

        public ITalretecGoogleDriveFileTransfer GetFileTransfer()
        {
            RunGoogleResponseDlg();

            // Built once per opened service. Close clears it, so the next call binds a new
            // FileTransfer to the new service and current.
            if (filetransfer == null && IsOpenNoUpdate())
            {
                filetransfer = new FileTransfer(driveService, current);
            }
            return filetransfer;
        }

        //--------------------------------------------------
        //--------------------------------------------------

        private bool SignIn()
        {
            if (talretecOAuth == null)
            {
                talretecOAuth = new OAuthMain();
            }
            talretecOAuth.SetService("Google");
            talretecOAuth.AddScopes(DriveService.Scope.Drive);
            talretecOAuth.AddScopes("email");
            talretecOAuth.SetClient(new GoogleOAuthClient());

            // RunAuthorization blocks until the user finishes, and Abort can reach it meanwhile
            // through the talretecOAuth field.
            if (talretecOAuth.RunAuthorization())
            {
                ITokenInfo tokenInfo = talretecOAuth.GetToken();
                token = new TokenResponse
                {
                    AccessToken = tokenInfo.AccessToken,
                    RefreshToken = tokenInfo.RefreshToken,
                    TokenType = tokenInfo.TokenType,
                    ExpiresInSeconds = tokenInfo.ExpiresInSeconds
                };
            }
            else
            {
                // Only abort and timeout are passed on; any other failure leaves messageCode at
                // the None that Open set.
                switch (talretecOAuth.GetErrorCode())
                {
                    case Talretec.OAuth.MessageCode.Abort:
                        messageCode = MessageCode.Abort;
                        break;
                    case Talretec.OAuth.MessageCode.Error_TimeOut:
                        messageCode = MessageCode.Error_TimeOut;
                        break;
                }
            }
            talretecOAuth = null;
            // Open calls this only while token is null, so a non-null token here means sign-in
            // succeeded.
            return token != null;
        }

        private bool OpenGoogleService()
        {
            // The credential carries only the access token; the refresh token is not handed to the
            // service.
            DriveService service = new DriveService(new BaseClientService.Initializer
            {
                HttpClientInitializer = GoogleCredential.FromAccessToken(token.AccessToken),
                BaseUri = Util.GetDriveApiUrl(),
                ApplicationName = "Talretec.GoogleDrive"
            });

            try
            {
                var aboutRequest = service.About.Get();
                aboutRequest.Fields = "user(emailAddress)";
                accountEmail = aboutRequest.Execute().User.EmailAddress;

                // Drive names the root by its own id in parents, never by the alias.
                var rootRequest = service.Files.Get("root");
                rootRequest.Fields = "id";
                // Kept in Define for IsExist, whose parent queries need the root's real id.
                Define.RootFileId = rootRequest.Execute().Id;
            }
            catch (GoogleApiException e)
            {
                // A refused token is dropped along with the store; other errors keep it for a
                // later retry.
                if (e.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    Close(true);
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            // Fields are assigned only after both requests succeed, so a failure leaves the object
            // closed.
            driveService = service;
            current = new GoogleDriveCurrent(driveService);
            crawlingList = new CrawlingList(driveService);
            current.SetCrawlingList(crawlingList);
            lastUpdateStamp = DateTime.Now;
            return true;
        }

        private void Close(bool deleteToken)
        {
            current = null;
            crawlingList = null;
            filetransfer = null;
            driveService = null;

            lastUpdateStamp = DateTime.MinValue;
            // With false, the token and e-mail survive in memory and in the store.
            if (deleteToken)
            {
                token = null;
                accountEmail = null;
                tokenStore.ClearAsync().Wait();
            }
        }

        private bool IsOpenNoUpdate()
        {
            // current is set only by a successful OpenGoogleService, so this is true only after a
            // completed open.
            return token != null && current != null;
        }

        [ComVisible(false)]
        private void RunGoogleResponseDlg()
        {
            // Runs only when a token is kept but the service isn't built (for example after
            // Close(false) or IsOpen's reread), and at most once per 5 seconds.
            if (!this.IsOpenNoUpdate() && token != null)
            {
                DateTime now = DateTime.Now;
                if (lastWaitResponseStamp.AddSeconds(5.0) < now)
                {
                    WaitResponseDlg dlg = new WaitResponseDlg(this);

                    DialogResult dlgResult;
                    if (Util.GetWin32Handle() != null)
                    {
                        dlgResult = dlg.ShowDialog(Util.GetWin32Handle());
                    }
                    else
                    {
                        dlgResult = dlg.ShowDialog();
                    }

                    // A user cancel shows no message; any other non-OK result does.
                    if ((dlgResult != DialogResult.OK) && !dlg.IsAbort())
                    {
                        // The resource holds a literal backslash-n, which is turned into real line
                        // breaks.
                        string message = Properties.Resources.IDS_Error_InternetConnection.Replace(@"\n", Environment.NewLine);
                        MessageBox.Show(message, Properties.Resources.IDS_ConnectionStatus);
                    }

                    // Stamped after the dialog closes, so the 5 seconds count from its end.
                    lastWaitResponseStamp = DateTime.Now;
                }
            }
        }

        [ComVisible(false)]
        private class GoogleOAuthClient : ITalretecOAuthClient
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
