/*
 * Carries out uploads and downloads by mapping the given URL to a path through the shared
 * DropboxCurrent and checking the inputs. Each transfer is then run in a modal FileTransferDlg,
 * and success means the dialog closed with OK.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Talretec.Vfs.DropboxWrap
{
    [ComVisible(false),
        ComSourceInterfaces(typeof(ITalretecDropboxFileTransfer))]
    class FileTransfer : ITalretecDropboxFileTransfer
    {
        private readonly DropboxCurrent current;

        public FileTransfer(DropboxCurrent current)
        {
            this.current = current;
        }

        public bool Upload(string localPath, string fileId, string uploadURL, bool overwrite)
        {
            string webPath = current.Resolve(uploadURL);
            // Every failed precondition returns false before any dialog opens; a null result from
            // Resolve ends the call here too.
            if (string.IsNullOrEmpty(localPath) || !File.Exists(localPath) || webPath == null || DropboxMain.dropboxClient == null)
            {
                return false;
            }
            // Without overwrite, an item already at the resolved path makes the upload fail.
            if (!overwrite && current.GetItemFromPath(webPath) != null)
            {
                return false;
            }

            FileTransferDlg transfer = new FileTransferDlg(FileTransferDlg.TransType.Upload);
            transfer.WebPath = webPath;
            transfer.LocalPath = localPath;
            transfer.OverWrite = overwrite;
            bool ret = ShowDialog(transfer);
            // The refresh runs whatever the dialog returned.
            current.Refresh();
            return ret;
        }

        public bool Download(string downloadURL, string localPath, bool overwrite)
        {
            string webPath = current.Resolve(downloadURL);
            if (string.IsNullOrEmpty(localPath) || webPath == null || DropboxMain.dropboxClient == null)
            {
                return false;
            }
            if (File.Exists(localPath) && !overwrite)
            {
                return false;
            }
            // GetFullPath comes first, so a bare file name still yields the working directory
            // rather than an empty folder name.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));

            FileTransferDlg transfer = new FileTransferDlg(FileTransferDlg.TransType.Download);
            transfer.WebPath = webPath;
            transfer.LocalPath = localPath;
            transfer.OverWrite = overwrite;
            return ShowDialog(transfer);
        }

        /// <summary>
        /// Disposes the dialog before returning, so callers must not reuse it.
        /// </summary>
        private static bool ShowDialog(FileTransferDlg transfer)
        {
            DialogResult dlgRet;
            if (Util.GetWin32Handle() != null)
                dlgRet = transfer.ShowDialog(Util.GetWin32Handle());
            else
                dlgRet = transfer.ShowDialog();
            transfer.Dispose();
            return dlgRet == DialogResult.OK;
        }
    }
}
