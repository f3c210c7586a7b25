/*
 * Opens and closes the Dropbox session behind the COM interfaces and hands out the folder browser
 * and file transfer objects bound to it. Open authorizes through the OAuth component, builds the
 * client from its access token and reads the account e-mail; Close drops all of it. The client and
 * the last error message are static, so every DropboxMain instance and the DropboxCurrent it
 * creates see the same session and the same error text.
 */
using System;
using System.Runtime.InteropServices;
using Dropbox.Api;
using Talretec.OAuth;

namespace Talretec.Vfs.DropboxWrap
{
    [ComVisible(true)]
    [Guid("9A4F2C61-5B3E-4D8A-B7C2-1E6D0F3A8B95")]
    [ComSourceInterfaces((typeof(ITalretecDropboxMain)))]
    [ProgId("Talretec.Vfs.DropboxWrap.Main")]
    public class DropboxMain : ITalretecDropboxMain, ITalretecDropboxCertify
    {
        // FileTransferDlg reads the open client here.
        internal static DropboxClient dropboxClient;
        internal static string lastErrorMessage = "";

        private DropboxCurrent current;
        private FileTransfer filetransfer;
        private string accountEMail;
        private string productInfo;

        //-------------------------------------------------- 
        // ITalretecDropboxMain
        //-------------------------------------------------- 

        public bool Open()
        {
            // An open session is kept as is; the error message is only cleared on a new attempt.
            if (IsOpen())
            {
                return true;
            }

            lastErrorMessage = "";
            if (!Util.IsConnectedToInternet())
            {
                return false;
            }

            try
            {
                ITalretecOAuth talretecOAuth = new OAuthMain();
                talretecOAuth.SetService("Dropbox");
                if (!talretecOAuth.RunAuthorization())
                {
                    // The OAuth error code, as text, becomes the last error message.
                    lastErrorMessage = talretecOAuth.GetErrorCode().ToString();
                    return false;
                }

                dropboxClient = new DropboxClient(talretecOAuth.GetToken().AccessToken);
                // Reading the account is the first call made with the token, so a bad token ends
                // in the catch below, where Close undoes the half-open state.
                accountEMail = dropboxClient.Users.GetCurrentAccountAsync().Result.Email;
                current = new DropboxCurrent();
                return true;
            }
            catch (Exception e)
            {
                SetLastError(e);
                Close();
                return false;
            }
        }

        public void Close()
        {
            dropboxClient?.Dispose();
            dropboxClient = null;
            current = null;
            filetransfer = null;
            accountEMail = null;
        }

        public bool IsOpen()
        {
            // Open means the static client is set, whichever instance opened it.
            return dropboxClient != null;
        }

        public void SeParentWin32Handle(long handle)
        {
            Util.SetWin32Handle(handle);
        }

        public string GetAccountEMail()
        {
            return accountEMail;
        }

        public string GetLastErrorMessage()
        {
            return lastErrorMessage;
        }

        public string GetRootURL()
        {
            return "https://www.dropbox.com/home";
        }

        public bool IsExist(string path)
        {
            if (!IsOpen())
            {
                return false;
            }
            return current.GetItemFromPath(path) != null;
        }

        public ITalretecDropboxCurrent GetCurrent()
        {
            return current;
        }

        public ITalretecDropboxFileTransfer GetFileTransfer()
        {
            if (!IsOpen())
            {
                return null;
            }
            // Made once per open session around the current browser; Close drops it.
            if (filetransfer == null)
            {
                filetransfer = new FileTransfer(current);
            }
            return filetransfer;
        }

        //-------------------------------------------------- 
        // ITalretecDropboxCertify
        //-------------------------------------------------- 

        public bool SetValidProduct(string productInfo)
        {
            this.productInfo = productInfo;
            // Only reports whether the product text is non-empty; the text is stored either way.
            return !string.IsNullOrEmpty(productInfo);
        }

        public void ClearValidProduct(string productInfo, string account)
        {
            this.productInfo = null;
        }

        //-------------------------------------------------- 
        //-------------------------------------------------- 

        internal static void SetLastError(Exception e)
        {
            // GetBaseException unwraps the AggregateException that blocking on Result or Wait
            // throws, so the Dropbox message itself is kept.
            lastErrorMessage = e.GetBaseException().Message;
        }
    }
}
