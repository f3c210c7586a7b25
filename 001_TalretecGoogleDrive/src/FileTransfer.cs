/*
 * Carries out single uploads and downloads for the caller. It checks the inputs and reads file
 * metadata from Drive, then shows a modal FileTransferDlg that performs the transfer; the dialog
 * result decides the return value. An upload can overwrite an existing file, create a file inside
 * a folder, or create one at the default location. A file that cannot be opened for reading is
 * first copied aside. After a successful upload the new item is registered with the shared
 * GoogleDriveCurrent, and its URL is kept for GetLastUploadedItemUrl.
 */
using System;
using System.Collections.Generic;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Talretec.GoogleDrive
{
    [ComVisible(false)]
    [ComSourceInterfaces(typeof(ITalretecGoogleDriveFileTransfer))]
    class FileTransfer : ITalretecGoogleDriveFileTransfer
    {
        private DriveService driveService = null;
        private GoogleDriveCurrent current = null;
        /// <summary>
        /// Set only after an upload that returns file data accepted by current.AddItem; otherwise
        /// it keeps its previous value, which is null before the first such upload.
        /// </summary>
        private string lastUploadedItemUrl;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="driveService">구글 Drive 서비스</param>
        /// <param name="current">구글 Drive 상태정보</param>
        public FileTransfer(DriveService driveService, GoogleDriveCurrent current)
        {
            this.driveService = driveService;
            this.current = current;
        }

        /// <summary>
        /// 업로드
        /// </summary>
        /// <param name="localPath">업로드 할 파일이 있는 경로</param>
        /// <param name="fileId">업로드 할 파일 Id</param>
        /// <param name="refToURI">드론시 폴더 위치</param>
        /// <param name="overwrite">덮어쓰기일 경우 true</param>
        /// <returns></returns>
        public bool Upload(
            string localPath,
            string fileId,
            string refToURI,
            bool overwrite)
        {
            // Check driveService
            if (string.IsNullOrEmpty(localPath))
                return false;
            
            if (driveService == null)
                return false;

            if (!System.IO.File.Exists(localPath))
                return false;

            // getFileData
            Google.Apis.Drive.v3.Data.File fileData = null;

            fileId = Util.GetItemIdFromPath(fileId);
            // Metadata is read only when overwriting; if the lookup throws, fileData stays null
            // and the upload creates a new file instead.
            if (overwrite && !string.IsNullOrEmpty(fileId))
            {
                try
                {
                    FilesResource.GetRequest getRequest = driveService.Files.Get(fileId);
                    getRequest.Fields = "id, capabilities, mimeType, parents";
                    fileData = getRequest.Execute();
                }
                catch (Exception) {
                }
            }

            // getParentID
            string parentId = null;
            // When the target id is a folder, the file is created inside it rather than replacing
            // it: parentId takes the id and fileData is cleared, which the dialog reads as create.
            if (fileData != null &&
                fileData.MimeType != null &&
                fileData.MimeType.CompareTo(Define.MimeType_Folder) == 0)
            {
                parentId = fileData.Id;
                fileData = null;
            }

            // period copy in TalretecCloudTask
            FileInfo dramezaPointFile = null;
            bool isBlockedFile = false;
            
            FileStream blockedFile = null;
            // Opening the file for reading tests whether another process holds it in a way that
            // blocks reads; any exception marks it blocked.
            try
            {
                blockedFile = null;
                blockedFile = new System.IO.FileStream(
                    localPath, 
                    System.IO.FileMode.Open, 
                    System.IO.FileAccess.Read);

                if(blockedFile != null)
                {
                    blockedFile.Close();
                    blockedFile = null;
                }
            }
            catch (Exception)
            {
                isBlockedFile = true;
            }
            
            if(isBlockedFile)
            {
                // A blocked file is copied beside itself under the first free numbered name, and
                // that copy is uploaded. Example: with "doc.docx_(1)" already present, the copy is
                // "doc.docx_(2)".
                int count = 1;
                string tempoPath;
                while (true)
                {
                    tempoPath = String.Format("{0}_({1})", localPath, count);
                    if (System.IO.File.Exists(tempoPath))
                    {
                        count = count + 1;
                    }
                    else
                    {
                        break;
                    }
                }
                FileInfo targetFile = new FileInfo(localPath);
                try
                {
                    dramezaPointFile = targetFile.CopyTo(tempoPath, true);
                    localPath = tempoPath;
                }
                catch (Exception)
                {
                    return false;
                }
            }   // if(blocked_by_other)
            
            // request
            FileTransferDlg fileTransferDlg =
                new FileTransferDlg(driveService, FileTransferDlg.TransType.Upload);
            fileTransferDlg.FileData = fileData;
            fileTransferDlg.LocalPath = localPath;
            fileTransferDlg.ParentId = parentId;
            
            DialogResult DialogResult;
            // The Drive name is the text after the last slash of refToURI: "a/b/report.docx" gives
            // "report.docx", and a value with no slash is used whole.
            int num = refToURI.LastIndexOf("/");
            fileTransferDlg.Filename = refToURI.Substring(num + 1);
                        
            // The dialog is owned by the host window when a handle is available, so it stays modal
            // over that window.
            IWin32Window hWnd = Util.GetWin32Handle();
            if (hWnd != null)
            {
                DialogResult = fileTransferDlg.ShowDialog(Util.GetWin32Handle());
            }
            else
            {
                DialogResult = fileTransferDlg.ShowDialog();
            }


            // The temporary copy is deleted whatever the dialog result, before that result is
            // checked.
            if (dramezaPointFile != null)
            {
                dramezaPointFile.Delete();
            }

            if (DialogResult != DialogResult.OK)
            {
                fileTransferDlg.Dispose();
                return false;
            }

            // On success the dialog replaces FileData with the response object from Drive, so this
            // holds after both create and overwrite.
            if (fileTransferDlg.FileData != null &&
                fileTransferDlg.FileData != fileData)
            {
                GoogleDriveItem item = current.AddItem(fileTransferDlg.FileData);
                if(item != null)
                    lastUploadedItemUrl = item.GetURL();
            }
            fileTransferDlg.Dispose();
            return true;
        }

        /// <summary>
        /// 다운로드
        /// </summary>
        /// <param name="fileId">다운로드 할 파일Id</param>
        /// <param name="localPath">다운로드 할 파일을 로컬에 저장할 경로</param>
        /// <param name="overwrite">덮어쓰기일 경우 true</param>
        /// <returns></returns>
        public bool Download(string fileId, string localPath, bool overwrite)
        {
            // An id and a local path are both required, and an existing local file is kept unless
            // overwrite is set.
            fileId = Util.GetItemIdFromPath(fileId);
            if (string.IsNullOrEmpty(fileId) ||
                string.IsNullOrEmpty(localPath)) 
            {
                return false;
            }

            if (driveService == null)
            {
                return false;
            }

            if (System.IO.File.Exists(localPath) && !overwrite)
            {
                return false;
            }

            // getFileData
            Google.Apis.Drive.v3.Data.File fileData = null;
            try
            {
                FilesResource.GetRequest getRequest = driveService.Files.Get(fileId);
                // Size feeds the dialog's progress display and final length check, and mimeType
                // decides between a plain download and an export.
                getRequest.Fields = "id, name, kind, mimeType, size, capabilities";
                fileData = getRequest.Execute();
            }
            catch (Exception)
            {
            }

            if (fileData == null)
            {
                return false;
            }

            // A file is refused only when capabilities are present and forbid download; missing
            // capabilities let it through.
            if (fileData.Capabilities != null && 
                fileData.Capabilities.CanDownload == false)
            {
                return false;
            }

            // makePath
            string localDir = System.IO.Path.GetDirectoryName(localPath);
            // The target folder is created first because the dialog writes the file with
            // FileMode.Create, which needs the folder to exist.
            if (!string.IsNullOrEmpty(localDir))
                Directory.CreateDirectory(localDir);

            // req
            FileTransferDlg dlg = new FileTransferDlg(driveService, FileTransferDlg.TransType.Download);
            dlg.LocalPath = localPath;
            dlg.FileData = fileData;
            DialogResult DialogResult;
            
            IWin32Window hWnd = Util.GetWin32Handle();
            if (hWnd != null)
            {
                DialogResult = dlg.ShowDialog(Util.GetWin32Handle());
            }
            else
            {
                DialogResult = dlg.ShowDialog();
            }   

            dlg.Dispose();

            // The dialog sets OK only when the written file exists with the expected length.
            if (DialogResult != DialogResult.OK) {
                return false;
            }
            
            return true;

        }
        public string GetLastUploadedItemUrl()
        {
            return lastUploadedItemUrl;
		}
    }
}
