/*
 * Runs one upload or download on a BackgroundWorker behind a small modal progress window and
 * reports the outcome through DialogResult. Before ShowDialog the caller fills FileData and
 * LocalPath, and for uploads also ParentId and Filename; the transfer starts the first time the
 * form becomes visible. Google API progress callbacks run on the worker thread and pass
 * percentages to the bar through ReportProgress. Downloads are buffered in memory and written to
 * LocalPath when the downloader reports completion. The completion handlers set DialogResult and
 * close the form, which is the only way it closes because it has no control box.
 */
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Talretec.GoogleDrive.Properties;

namespace Talretec.GoogleDrive
{
    [ComVisible(false)]
    public class FileTransferDlg : Form
    {
        [ComVisible(false)]
        public enum TransType
        {
            Download = 0,
            Upload = 1
        }

        // Constant static values.
        private const string DownloadSizeStateForm = "{0} / {1}";

        /// <summary>
        /// Guards against starting a second transfer when visibility changes again.
        /// </summary>
        private bool runFileTrans;      // Start of operation
                
        private DriveService driveService = null;
        private System.ComponentModel.BackgroundWorker transferWorker;
        /// <summary>
        /// Expected byte count, taken from FileData.Size for downloads; zero means unknown and
        /// suppresses percentage reports.
        /// </summary>
        private ulong translateFileSize = 0;
        
        # region Downloaded file stream variables.

        /// <summary>
        /// Buffer shared between the download worker and MediaDownloader_ProgressChanged, which
        /// writes it to disk on completion; it is valid only while a Download call is running.
        /// </summary>
        private MemoryStream downloadStream = null;
        private FilesResource.GetRequest downloadGetRequest = null;
        private FilesResource.ExportRequest downloadExportRequest = null;
        
        #endregion Downloaded file stream variables.

        #region Properties

        /// <summary>
        /// Input metadata for the transfer; after an upload it holds the server response, or null
        /// when the upload failed.
        /// </summary>
        public Google.Apis.Drive.v3.Data.File FileData { get; set; }
        public string LocalPath { get; set; }

        #endregion Properties

        // Used when uploading new file.
        public string ParentId { get; set; }
        public string Filename { get; set; }
        
        /// <summary>
        /// Set from failed upload or download progress reports; the download worker reads it to
        /// detect the abuse warning.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public FileTransferDlg(DriveService driveService, TransType transType)
        {
            this.InitializeComponent();

            this.driveService = driveService;
            this.transType = transType;
        }

        // Prepare the windows for upload or download files.
        // Send Upload / Download signals depending on file transfer type.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Fixes the window size at load, overriding the designer client size.
            this.Width = 350;
            this.Height = 70;

            if (transType == TransType.Upload)
            {
                this.Text = Resources.IDS_Upload;
            }
            else
            {
                this.Text = Resources.IDS_Download;
            }

            progressBar.Dock = DockStyle.Fill;
        }

        private TransType transType;

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // The worker starts only once the window is on screen, and the flag keeps later
            // visibility changes from starting it again.
            if (this.Visible && !this.runFileTrans)
            {
                this.runFileTrans = true;
                if (this.transType == TransType.Download)
                {
                    this.RunDownload();
                }
                if (transType == TransType.Upload)
                    RunUpload();
            }
        }

        #region Upload

        private void RunUpload()
        {
            // An existing worker means a transfer is already running, so a second call does
            // nothing.
            if (this.transferWorker != null)
            {
                return;
            }

            this.transferWorker = new BackgroundWorker();
            this.transferWorker.WorkerReportsProgress = true;
            this.transferWorker.WorkerSupportsCancellation = true;

            this.transferWorker.DoWork += new DoWorkEventHandler(this.RunUploadWorker);
            this.transferWorker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
            this.transferWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerUploadCompleted);
                       
            this.transferWorker.RunWorkerAsync();
        }

        private void RunUploadWorker(object sender, DoWorkEventArgs e)
        {
            var uploadFile = new Google.Apis.Drive.v3.Data.File();
            uploadFile.Name = this.Filename;
            // The MIME type sent to Drive comes from the Windows registry entry for the extension
            // of the file name.
            uploadFile.MimeType = GetMimeType(this.Filename);

            // read local file
            byte[] byteArray = System.IO.File.ReadAllBytes(this.LocalPath);
            MemoryStream stream = new MemoryStream(byteArray);
            try
            {
                // With no FileData a file is created, inside ParentId when one is given; otherwise
                // the existing file with FileData.Id gets new content and the upload name.
                if (this.FileData == null)
                {
                    // create
                    this.FileData = null;
                    if (!string.IsNullOrEmpty(this.ParentId))
                    {
                        uploadFile.Parents = new System.Collections.Generic.List<string>()
                        {
                            this.ParentId
                        };
                    }

                    FilesResource.CreateMediaUpload createMediaUpload = 
                        driveService.Files.Create(uploadFile, stream, uploadFile.MimeType);
                    createMediaUpload.ProgressChanged += request_ProgressChanged;
                    // Resume runs the whole upload on this worker thread, and the response body
                    // becomes the new FileData.
                    createMediaUpload.Resume();
                    this.FileData = createMediaUpload.ResponseBody;
                }
                else
                {
                    // update
                    string fileId = this.FileData.Id;
                    // FileData is cleared before the call so that a failure leaves it null and the
                    // completion handler chooses Abort.
                    this.FileData = null;
                    FilesResource.UpdateMediaUpload updateMediaUpload = 
                        driveService.Files.Update(uploadFile, fileId, stream, uploadFile.MimeType);
                    updateMediaUpload.ProgressChanged += request_ProgressChanged;
                    updateMediaUpload.Resume();
                    this.FileData = updateMediaUpload.ResponseBody;
                }

            }
            catch (Exception) {
                this.FileData = null;
            }
            stream.Close();
            stream = null;
            byteArray = null;
        }

        private void request_ProgressChanged(Google.Apis.Upload.IUploadProgress obj)
        {
            switch (obj.Status)
            {
                case Google.Apis.Upload.UploadStatus.Uploading:
                    if (translateFileSize != 0)
                    {
                        // Example: 500 of 2,000 bytes sent gives 100 * 500 / 2000 = 25 percent.
                        var percent = (100 * obj.BytesSent) / (long)translateFileSize;
                        // ReportProgress passes the value to the UI thread, where
                        // worker_ProgressChanged updates the bar.
                        transferWorker.ReportProgress((int)percent);
                    }
                    break;

                case Google.Apis.Upload.UploadStatus.Completed:
                    transferWorker.ReportProgress(100);
                    break;
                    
                case Google.Apis.Upload.UploadStatus.Failed:
                    if (obj.Exception != null)
                        ErrorMessage = obj.Exception.Message;
                    else
                        ErrorMessage = "Upload failed due to unknown reason";
                    break;

                case Google.Apis.Upload.UploadStatus.NotStarted:
                    break;

                default:
                    break;
            }
        }

        private void worker_RunWorkerUploadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Success needs returned file data and no cancellation; ErrorMessage is not consulted
            // here.
            if (this.FileData != null && e.Cancelled == false)
            {
                this.DialogResult = DialogResult.OK;
            }
            else 
            {
                this.DialogResult = DialogResult.Abort;
            }
            this.Close();
        }

        #endregion Upload


        #region Download

        private void RunDownload()
        {
            if (this.transferWorker != null)
            {
                return;
            }

            // When Size is null, translateFileSize stays zero.
            if (this.FileData.Size != null)
            {
                this.translateFileSize = (ulong)this.FileData.Size;
            }

            this.transferWorker = new BackgroundWorker();
            this.transferWorker.WorkerReportsProgress = true;
            this.transferWorker.WorkerSupportsCancellation = true;

            // Native Drive documents have no raw content to fetch and must be exported; every
            // other type is downloaded as is.
            if (!string.IsNullOrEmpty(this.FileData.MimeType) &&
                this.FileData.MimeType.IndexOf(Define.MimeType_GoogleDocs) == 0)
            {
                this.transferWorker.DoWork += new DoWorkEventHandler(this.RunDownloadWorker_Export);
            }
            else
            {
                this.transferWorker.DoWork += new DoWorkEventHandler(this.RunDownloadWorker_Get);
            }
            this.transferWorker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
            this.transferWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
                                              
            this.transferWorker.RunWorkerAsync();
        }

        private void RunDownloadWorker_Get(object sender, DoWorkEventArgs e)
        {
            bool requestAgain, warningDownload = false;

            this.downloadGetRequest = driveService.Files.Get(this.FileData.Id);
            this.downloadGetRequest.MediaDownloader.ProgressChanged += MediaDownloader_ProgressChanged;

            do
            {
                // Each attempt gets a fresh buffer and a cleared ErrorMessage, so a retry neither
                // appends to the failed attempt's data nor sees its old error.
                this.downloadStream = new System.IO.MemoryStream();

                requestAgain = false;
                ErrorMessage = null;

                // The first attempt does not acknowledge the abuse warning; only a retry the user
                // agreed to does.
                this.downloadGetRequest.AcknowledgeAbuse = warningDownload;

                try
                {
                    this.downloadGetRequest.Download(this.downloadStream);
                }
                catch (Exception)
                {
                }

                // The buffer is closed only after Download returns, because the Completed progress
                // callback writes it to disk during that call.
                this.downloadStream.Close();
                this.downloadStream = null;

                // The "virus scan warning" page (https://support.google.com/drive/answer/1385996)
                // requires explicit acknowledgement in order to download the file.
                // @see: https://developers.google.com/drive/v3/reference/files/get
                // @see: https://developers.google.com/drive/v3/web/handle-errors
                if (string.IsNullOrEmpty(ErrorMessage) == false && warningDownload == false)
                {
                    // When both markers appear after the start of the message, the user is asked
                    // whether to download anyway.
                    int errorCode = ErrorMessage.IndexOf("[403]");
                    int warning = ErrorMessage.IndexOf("[cannotDownloadAbusiveFile]");
                    if (0 < errorCode && 0 < warning)
                    {
                        string message = Resources.IDS_Warning_DownloadRisk;
                        // The resource text stores line breaks as a backslash followed by n, and
                        // these are turned into real newlines here.
                        message = message.Replace("\\n", Environment.NewLine);
                        DialogResult dialog_result = MessageBox.Show(
                                message,
                                Resources.IDS_Download,
                                MessageBoxButtons.YesNo);

                        if (dialog_result == DialogResult.Yes)
                        {
                            // warningDownload turns this check off for the retry, so the user is
                            // asked at most once.
                            warningDownload = true;
                            requestAgain = true;
                        }
                    }
                }
            }
            while (requestAgain);

            this.downloadGetRequest = null;
        }

        private void RunDownloadWorker_Export(object sender, DoWorkEventArgs e)
        {
            // Types not matched below are exported as PDF, and LocalPath keeps its name without an
            // added extension.
            string mimeType = "application/pdf";

            if (this.FileData.MimeType.CompareTo(Define.MimeType_GoogleDocument) == 0)
            {
                mimeType = Define.MimeType_MS_Office_DOCX;
                // LocalPath is extended before downloading so that the Completed callback and the
                // completion check both use the new name; "Plan" becomes "Plan.docx".
                this.LocalPath = this.LocalPath + ".docx";
            }
            else if (this.FileData.MimeType.CompareTo(Define.MimeType_GoogleSpreadSheet) == 0)
            {
                mimeType = Define.MimeType_MS_Office_XLSX;
                this.LocalPath = this.LocalPath + ".xlsx";
            }
            else if (this.FileData.MimeType.CompareTo(Define.MimeType_GooglePresentationt) == 0)
            {
                mimeType = Define.MimeType_MS_Office_PPTX;
                this.LocalPath = this.LocalPath + ".pptx";
            }
            else if (this.FileData.MimeType.CompareTo(Define.MimeType_GoogleDrawing) == 0)
            {
                mimeType = Define.MimeType_PNG;
                this.LocalPath = this.LocalPath + ".png";
            }
            this.ErrorMessage = null;
            this.downloadStream = new System.IO.MemoryStream();
            
            this.downloadExportRequest = this.driveService.Files.Export(this.FileData.Id, mimeType);
            this.downloadExportRequest.MediaDownloader.ProgressChanged += MediaDownloader_ProgressChanged;

            try
            {
                this.downloadExportRequest.Download(this.downloadStream);
            }
            catch (Exception)
            {
            }

            this.downloadStream.Close();
            this.downloadStream = null;
            this.downloadExportRequest = null;
        }
        
        private void MediaDownloader_ProgressChanged(Google.Apis.Download.IDownloadProgress obj)
        {
            switch (obj.Status)
            {
                case Google.Apis.Download.DownloadStatus.Downloading:
                    if (translateFileSize != 0)
                    {
                        var percent = (100 * obj.BytesDownloaded) / (long)translateFileSize;
                        transferWorker.ReportProgress((int)percent);
                    }
                    break;

                case Google.Apis.Download.DownloadStatus.Completed:
                    transferWorker.ReportProgress(100);

                    // FileMode.Create replaces any existing file, so permission to overwrite has
                    // to be settled before the dialog runs.
                    using (System.IO.FileStream file = new System.IO.FileStream(this.LocalPath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                    {
                        downloadStream.WriteTo(file);
                        file.Close();
                    }
                    break;

                case Google.Apis.Download.DownloadStatus.Failed:
                    // The workers swallow download exceptions, so this message is the only record
                    // kept of a failure.
                    if (obj.Exception != null)
                        ErrorMessage = obj.Exception.Message;
                    else
                        ErrorMessage = "Download failed due to unknown reason";
                        break;

                default:
                    break;
            }
        }

        #endregion Download

        private static string GetMimeType(string fileName) {
            string mimeType = "application/unknown";
            // Example: "report.xlsx" looks up the ".xlsx" key under HKEY_CLASSES_ROOT; without
            // that key or its Content Type value, the type stays "application/unknown".
            string extension = Path.GetExtension(fileName).ToLower();
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension);
            if (key != null && key.GetValue("Content Type") != null)
                mimeType = key.GetValue("Content Type").ToString();
            return mimeType;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Abort is the default; OK needs an uncancelled run whose written file has exactly
            // translateFileSize bytes, or any bytes for an export, which has no size to expect.
            this.DialogResult = DialogResult.Abort;
            if (e.Cancelled == false && System.IO.File.Exists(this.LocalPath))
            {
                System.IO.FileStream file = System.IO.File.Open(this.LocalPath, FileMode.Open);
                if (file != null)
                {
                    if ((long)this.translateFileSize == file.Length || (this.FileData.Size == null && file.Length > 0))
                    {
                        this.DialogResult = DialogResult.OK;
                    }
                    file.Close();
                }
            }

            this.transferWorker = null;
            this.Close();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar keeps its default range of 0 to 100, and the percentage formula stays within
            // it as long as the counted bytes do not exceed the expected size.
            this.progressBar.Value = e.ProgressPercentage;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Window Controls

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the designer layout: a single progress bar in a fixed dialog with no control box
        /// and no minimise or maximise buttons, centred on its owner.
        /// </summary>
        private void InitializeComponent() {
          this.progressBar = new System.Windows.Forms.ProgressBar();
          this.SuspendLayout();
          // 
          // progressBar
          //
          this.progressBar.Location = new System.Drawing.Point(0, 0);
          this.progressBar.Name = "progressBar";
          this.progressBar.Size = new System.Drawing.Size(334, 32);
          this.progressBar.TabIndex = 0;
          this.progressBar.UseWaitCursor = true;
            // 
            // FileTransferDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(334, 31);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileTransferDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "TFO Google Drive";
            this.ResumeLayout(false);
        }

        private ProgressBar progressBar;

        #endregion Window Controls

    }
}
