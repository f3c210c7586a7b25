/*
 * Shows a small modal progress dialog that copies one file between a local path and a Dropbox
 * path, doing the work on a BackgroundWorker. The caller sets WebPath and LocalPath and then shows
 * the form. The first time the form becomes visible, OnVisibleChanged starts the upload or the
 * download worker, according to the TransType given to the constructor. Both workers report
 * percentages through worker_ProgressChanged to the progress bar. The matching completion handler
 * then sets DialogResult to OK or Abort and closes the form. Uploads go through
 * DropboxMain.dropboxClient in 128 KiB chunks, and downloads stream the content in reads of up to
 * 1 MiB.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dropbox.Api;
using Dropbox.Api.Files;
using Talretec.Vfs.DropboxWrap.Properties;

namespace Talretec.Vfs.DropboxWrap
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FileTransferDlg : Form
    {
        /// <summary>
        /// Direction of the transfer; it is fixed in the constructor and read by OnVisibleChanged
        /// to pick the worker.
        /// </summary>
        public enum TransType
        {
            Download = 0,
            Upload,
        }
        
		#region Local memeber

        /// <summary>
        /// Stream over the local file during an upload; both the upload worker and OnClosing close
        /// it and set it back to null.
        /// </summary>
        private FileStream fileStream = null;
        /// <summary>
        /// Length of the local file in bytes; -1 marks an upload that could not open the file or
        /// hit an error, which worker_RunWorkerUploadCompleted turns into DialogResult.Abort.
        /// </summary>
        private long uploadSize = 0;
        /// <summary>
        /// Set after the first visible change so the transfer starts only once, even if the form is
        /// hidden and shown again.
        /// </summary>
        private bool runFileTrans = false;
        private TransType transType;
        private BackgroundWorker transferWorker;
        /// <summary>
        /// Size that Dropbox reports for the file being downloaded; the completion handler compares
        /// the local file length with it to choose OK or Abort.
        /// </summary>
        private ulong downloadCompltedFileSize = 0;

        #endregion

        public string WebPath
        {
            get;
            set;
        }

        public string LocalPath
        {
            get;
            set;
        }

        public bool OverWrite
        {
            get;
            set;
        }
        
        //////////////////////////////////////////////////////////////////////////
        // Local method
        public FileTransferDlg(TransType transType)
        {
            InitializeComponent();

            this.transType = transType;

            // Only the caption differs between the two directions, and it comes from the
            // resources.
            if (transType == TransType.Download)
            {
                this.Text = Resources.IDS_Download;// "다운로드";
            }
            else
            {
                this.Text = Resources.IDS_Upload;// "업로드";
            }
        }

		protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The size is set at load time, and the progress bar then fills the whole client area.
            this.Width = 350;
            this.Height = 70;

            this.progressBar1.Dock = DockStyle.Fill;
            
        }

		protected override void OnVisibleChanged(EventArgs e)
        {
	        base.OnVisibleChanged(e);

            if( this.Visible == true && this.runFileTrans == false )
            {
                if (this.transType == TransType.Download)
                {
                    this.RunDownload();
                }
                if (this.transType == TransType.Upload)
                {
                    this.RunUpload();
                }

                this.runFileTrans = true;
            }
        }

		protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Releases the local file if the form closes while an upload still holds it open.
            if( this.fileStream != null )
            {
                this.fileStream.Close();
                this.fileStream = null;
            }
        }

        private void RunUpload()
        {
            // RunWorkerAsync is called from the UI thread, so progress and completion events are
            // raised back on that thread and the handlers can touch the form directly.
            this.transferWorker = new BackgroundWorker();
            this.transferWorker.WorkerReportsProgress = true;
            this.transferWorker.WorkerSupportsCancellation = true;
            this.transferWorker.DoWork += new DoWorkEventHandler(RunUploadWorker);
            this.transferWorker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            this.transferWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerUploadCompleted);
            this.transferWorker.RunWorkerAsync();
        }

        private void RunUploadWorker(object sender, DoWorkEventArgs e)
        {
            // Starts at -1 so that a failure to open the file leaves the completion handler
            // reporting Abort.
            this.uploadSize = -1;
            try
            {
                this.fileStream = File.OpenRead(this.LocalPath);
                if (this.fileStream != null)
                {
                    this.uploadSize = this.fileStream.Length;
                }
            }
            catch (Exception)
            {
                this.fileStream = null;
            }

            // Nothing was opened, so the worker ends with uploadSize still at -1.
            if (this.fileStream == null)
            {
                return;
            }

            int chunkSize = 128 * 1024;
            // Number of 128 KiB chunks, rounded up; for example, a 300 KiB file gives
            // ceil(300/128) = 3 chunks.
            int numChunks = (int)Math.Ceiling(this.fileStream.Length / (double)chunkSize);

            byte[] buffer = new byte[chunkSize];
            string sessionId = null;
            long offset = 0;

            try
            {
                // A file of up to one chunk is sent in a single call that reads straight from the
                // file stream; a larger file goes through an upload session.
                if (this.uploadSize <= chunkSize)
                {
                    var uploadTask = DropboxMain.dropboxClient.Files.UploadAsync(this.WebPath, WriteMode.Overwrite.Instance, false, null, false, this.fileStream);
                    this.transferWorker.ReportProgress(100);
                    uploadTask.Wait();
                }
                else
                {
                    // Each pass reads up to one chunk: the first pass opens the session and keeps
                    // its id, middle passes append, and the last pass commits the file at WebPath
                    // in overwrite mode.
                    for (int idx = 0; idx < numChunks; idx++)
                    {
                        var byteRead = this.fileStream.Read(buffer, 0, chunkSize);

                        // The MemoryStream wraps only the bytes just read, so a shorter final
                        // chunk sends just its real length.
                        using (MemoryStream memStream = new MemoryStream(buffer, 0, byteRead))
                        {
                            long i1 = memStream.Length;

                            if (idx == 0)
                            {
                                var startTask = DropboxMain.dropboxClient.Files.UploadSessionStartAsync(false, memStream);

                                startTask.Wait();

                                sessionId = startTask.Result.SessionId;
                            }
                            else
                            {
                                // The cursor offset is computed as chunkSize times idx, for
                                // example 131072 for idx 1 and 262144 for idx 2.
                                UploadSessionCursor cursor = new UploadSessionCursor(sessionId, (UInt64)chunkSize * (UInt64)idx);

                                if (idx == (numChunks - 1))
                                {
                                    var finishTask = DropboxMain.dropboxClient.Files.UploadSessionFinishAsync(cursor, new CommitInfo(this.WebPath, Dropbox.Api.Files.WriteMode.Overwrite.Instance, false, default(Nullable<DateTime>), false), memStream);
                                    this.transferWorker.ReportProgress(100);
                                    finishTask.Wait();
                                }
                                else
                                {
                                    var apendTask = DropboxMain.dropboxClient.Files.UploadSessionAppendAsync(cursor, memStream);
                                    apendTask.Wait();
                                }
                            }

                            // offset adds up the bytes sent so far; for a 307200-byte file, the
                            // first chunk gives 131072/307200, which is 42 percent.
                            offset = offset + i1;

                            int progressPerc = (int)((offset / (double)this.uploadSize) * 100);
                            this.transferWorker.ReportProgress(progressPerc);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any read or Dropbox error marks the upload as failed for the completion handler,
                // and the stream is still closed below.
                this.uploadSize = -1;
            }
            if (this.fileStream != null)
            {
                this.fileStream.Close();
                this.fileStream = null;
            }
        }

        /// <summary>
        /// Runs after the upload worker ends. The result is Abort when the file could not be
        /// opened, an error occurred or the worker was cancelled, and OK otherwise; the dialog then
        /// closes.
        /// </summary>
        private void worker_RunWorkerUploadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.uploadSize < 0 || e.Cancelled == true)
            {
                this.DialogResult = DialogResult.Abort;
            }
            else
            {
                this.DialogResult = DialogResult.OK;
            }
            this.Close();
        }

		//////////////////////////////////////////////////////////////////////////
		// Download

        private void RunDownload()
        {
            // Stops a second download from starting while a worker is still set;
            // worker_RunWorkerCompleted clears the field.
            if ( this.transferWorker != null )
            {
                return;
            }

            this.transferWorker = new BackgroundWorker();
            this.transferWorker.WorkerReportsProgress = true;
            this.transferWorker.WorkerSupportsCancellation = true;
            this.transferWorker.DoWork += new DoWorkEventHandler(RunDownloadWorker);
            this.transferWorker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            this.transferWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            this.transferWorker.RunWorkerAsync();
        }

		private void RunDownloadWorker(object sender, DoWorkEventArgs e)
        {
            // Reading Result blocks the worker until Dropbox answers with the file metadata, whose
            // Size drives both the progress math and the final length check.
            var downLoadTask = DropboxMain.dropboxClient.Files.DownloadAsync(this.WebPath);
            var fileSize = downLoadTask.Result.Response.Size;
            byte[] chunk = new byte[1024 * 1024];
            this.downloadCompltedFileSize = fileSize;

            try
            {
                // Streams the content into LocalPath, creating or truncating that file, in reads
                // of up to 1 MiB.
                using (var stream = downLoadTask.Result.GetContentAsStreamAsync().Result)
                {
                    using (FileStream file = new FileStream(this.LocalPath, FileMode.Create))
                    {
                        int totalBytes = stream.Read(chunk, 0, 1024 * 1024);

                        while (totalBytes > 0)
                        {
                            file.Write(chunk, 0, totalBytes);
                            // Percent of the reported size written so far, using integer math; for
                            // example, 3145728 bytes written of 12582912 gives 25.
                            UInt64 percent = (100 * (UInt64)file.Length) / fileSize;
                            this.transferWorker.ReportProgress((int)percent);

                            totalBytes = stream.Read(chunk, 0, 1024 * 1024);
                        }

                        file.Close();
                    }
                }
            }
            catch (Exception)
            {
                
            }

            downLoadTask.Wait();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Shared by both workers, and it runs on the UI thread, so the bar can be set
            // directly.
            this.progressBar1.Value = e.ProgressPercentage;
        }

		/// <summary>
		/// A download ends as OK only when the local file exists and its length equals the size
		/// Dropbox reported, so an error caught in the worker that leaves a short or missing file
		/// ends as Abort.
		/// </summary>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.DialogResult = DialogResult.Abort;

            if( e.Cancelled == false )
            {
                if( File.Exists(this.LocalPath) == true )
                {
                    FileStream fileStream = File.Open(this.LocalPath, FileMode.Open);

                    if (fileStream != null)
                    {
                        if (fileStream.Length == (long) this.downloadCompltedFileSize)
                        {
                            this.DialogResult = DialogResult.OK;                            
                        }
                        fileStream.Close();
                    }
                }
            }

            // Clearing the worker lets the guard in RunDownload start a new download later.
            this.transferWorker = null;
            this.Close();
        }

		#region Dispose & Initialize, of course, 
		/// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form 디자이너에서 생성한 코드

		/// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        /// 
        private void InitializeComponent()
        {
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(0, 0);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(300, 25);
			this.progressBar1.TabIndex = 0;
			this.progressBar1.UseWaitCursor = true;
			// 
			// FileTransferDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(300, 25);
			this.ControlBox = false;
			this.Controls.Add(this.progressBar1);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FileTransferDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Dropbox";
			this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressBar1;
		#endregion
	}
}
