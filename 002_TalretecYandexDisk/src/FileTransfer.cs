/*
 * Uploads and downloads single files to and from Yandex Disk on behalf of a shared Token. Each
 * operation builds a query string with UrlParameters and sends an authorized GET to the disk API's
 * upload or download resource. The JSON reply's href field is the transfer link, which is handed
 * with the local path to a modal FileTransferDlg that does the actual transfer. Only a dialog
 * result of OK counts as success. The Token given to the constructor is read at call time, so its
 * AccessToken must be set before either method runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Talretec.YandexDisk
{
    [ComVisible(false),
        ComSourceInterfaces(typeof(ITalretecYandexDiskFileTransfer))]
    class FileTransfer : ITalretecYandexDiskFileTransfer
    {
        public enum UploadResponseCode // ResponseCode Enum
        {
            OK = 200,
            Accepted = 202,
            PreconditionFailed = 412,
            PayloadTooLarge = 413,
            InternalServerError = 500,
            ServiceUnavailable = 503,
            InsufficientStorage = 507
        }
        /// <summary>
        /// Kept by reference, so later changes the caller makes to the token's values apply to the
        /// next request.
        /// </summary>
        private Token token;

        public FileTransfer(Token token)
        {
            this.token = token;
        }

        /// <summary>
        /// Returns true only when the API hands back an upload link and the dialog ends with OK. A
        /// missing local file, an empty access token, a failed copy, a failed request or a reply
        /// without a link all give false. uploadURL is the remote disk path.
        /// </summary>
        public bool Upload(string localPath, string fileId, string uploadURL, bool overwrite)
        {
            if (string.IsNullOrEmpty(localPath))
                return false;

            if (!File.Exists(localPath) || string.IsNullOrEmpty(token.AccessToken))
                return false;

            bool ret = false;

            FileInfo fileInfo = null;

            // 파일 이름에 *이 있는 경우 GetFileItem에서 목록 획득이
            // 작동하지 않아 파일이 2중으로 업로드되는 문제가 있어 
            // 파일 이름에  *가 있는 경우는
            // 접근하기 위해 임시로 _숫자로 파일 이름을 변경
            bool isSpecialChar = false;
            // Opening the file for read is only a probe: the stream is closed at once, and any
            // exception marks the path as one to be read through a copy.
            try
            {
                FileStream fileStream = null;
                fileStream = new FileStream(localPath, FileMode.Open, FileAccess.Read);
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
            }
            catch (Exception)
            {
                isSpecialChar = true;
            }

            if (isSpecialChar == true)
            {
                // 중복 파일 존재 여부 검사
                int i = 1;
                string talretecUniqueFileName;
                // Finds the first free name by appending _(n) to the whole path, starting at 1.
                // For example, report.txt becomes report.txt_(1), or report.txt_(2) if that
                // already exists.
                while (true)
                {
                    talretecUniqueFileName = string.Format("{0}_({1})", localPath, i);

                    if (!File.Exists(talretecUniqueFileName))
                        break;

                    i++;
                }

                FileInfo tempFileInfo = new FileInfo(localPath);

                try
                {
                    // The copy's FileInfo is kept so that the temporary file can be deleted after
                    // the transfer. If copying fails, the method returns false before any request
                    // is made.
                    fileInfo = tempFileInfo.CopyTo(talretecUniqueFileName, true);
                    localPath = talretecUniqueFileName;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            UrlParameters parms = new UrlParameters();
            // UrlParameters.Add drops empty values. overwrite is sent as lowercase true or false.
            parms.Add("path", Util.ConvertYandiskPath(uploadURL));
            parms.Add("overwrite", overwrite.ToString().ToLower());
            string url = Define.ApiURL + string.Format("/v1/disk/resources/upload?{0}", parms.GetUrlParametrs());

            HttpWebRequest httpWebRequest = Util.CreateHttpWebRequest("GET", url, token);

            dynamic json = null;
            if (httpWebRequest != null)
            {
                // The WebException is swallowed so that control still reaches the cleanup below
                // and the temporary copy is deleted; json stays null and the result is false.
                try
                {
                    WebResponse webResponse = httpWebRequest.GetResponse();
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string infoData = streamReader.ReadToEnd();
                        json = JsonConvert.DeserializeObject(infoData);
                    }
                }
                catch (WebException)
                {
                }
            }

            if (json != null)
            {
                FileTransferDlg transfer = new FileTransferDlg(FileTransferDlg.TransType.Upload);
                string tempUrl = json.href;
                transfer.Uri = new Uri(tempUrl);
                transfer.LocalPath = localPath;

                System.Windows.Forms.DialogResult dlgRet;
                // The dialog is owned by the host window when Util.GetWin32Handle gives one, and
                // is shown without an owner otherwise.
                if (Util.GetWin32Handle() != null)
                    dlgRet = transfer.ShowDialog(Util.GetWin32Handle());
                else
                    dlgRet = transfer.ShowDialog();
                transfer.Dispose();

                if (dlgRet == System.Windows.Forms.DialogResult.OK)
                    ret = true;
            }

            // Deletes the temporary copy made above, whether the dialog succeeded or the request
            // failed.
            if (fileInfo != null)
                fileInfo.Delete();

            return ret;
        }

        /// <summary>
        /// Refuses to replace an existing local file unless overwrite is true. downloadURL is the
        /// remote disk path, sent as the path query parameter.
        /// </summary>
        public bool Download(string downloadURL, string localPath, bool overwrite)
        {
            if (string.IsNullOrEmpty(downloadURL) || string.IsNullOrEmpty(localPath))
                return false;

            if (File.Exists(localPath))
            {
                if (overwrite == false)
                    return false;
            }

            UrlParameters parms = new UrlParameters();
            parms.Add("path", Util.ConvertYandiskPath(downloadURL));
            string url = Define.ApiURL + string.Format("/v1/disk/resources/download?{0}", parms.GetUrlParametrs());

            HttpWebRequest httpWebRequest = Util.CreateHttpWebRequest("GET", url, token);

            dynamic json = null;
            if (httpWebRequest != null)
            {
                try
                {
                    WebResponse webResponse = httpWebRequest.GetResponse();
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string infoData = streamReader.ReadToEnd();
                        json = JsonConvert.DeserializeObject(infoData);
                    }
                }
                catch (WebException)
                {
                    // GetResponse raises WebException for any HTTP error status, so a rejected
                    // request ends the call with false.
                    return false;
                }
            }

            if (json != null)
            {
                FileTransferDlg transfer = new FileTransferDlg(FileTransferDlg.TransType.Download);
                string tempUrl = json.href;
                transfer.Uri = new Uri(tempUrl);
                transfer.LocalPath = localPath;

                System.Windows.Forms.DialogResult dlgRet;
                if (Util.GetWin32Handle() != null)
                    dlgRet = transfer.ShowDialog(Util.GetWin32Handle());
                else
                    dlgRet = transfer.ShowDialog();
                transfer.Dispose();

                if (dlgRet == System.Windows.Forms.DialogResult.OK)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects query parameters and renders them as key=value pairs joined by &amp;.
        /// </summary>
        internal class UrlParameters
        {
            private Dictionary<string, string> parameters = new Dictionary<string, string>();

            public void Add(string key, string value)
            {
                // Empty keys or values are dropped silently. Repeating a key replaces its earlier
                // value, so each key appears at most once.
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                    return;

                if (!parameters.ContainsKey(key))
                    parameters.Add(key, value);
                else
                    parameters[key] = value;
            }

            /// <summary>
            /// Only values are escaped with Uri.EscapeDataString; keys are written as given. For
            /// example, path "/Docs/a b.txt" plus overwrite "true" gives
            /// path=%2FDocs%2Fa%20b.txt&amp;overwrite=true, in the dictionary's enumeration order.
            /// </summary>
            public string GetUrlParametrs()
            {
                string ret = "";

                foreach (KeyValuePair<string, string> item in parameters)
                {
                    string itemValue = Uri.EscapeDataString(item.Value);
                    string param = string.Format("{0}={1}", item.Key, itemValue);

                    // The separator goes before every pair except the first, and an empty
                    // collection yields an empty string.
                    if (!string.IsNullOrEmpty(ret))
                    {
                        ret += "&";
                    }
                    ret += param;
                }

                return ret;
            }
        }

    }
}
