/*
 * Progress dialog of one transfer: Upload PUTs the local file to the address the disk handed out,
 * Download GETs that address into the local file. The work runs on a background worker while the
 * dialog is shown; the dialog closes with OK when the whole file went through, Abort otherwise.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Talretec.YandexDisk.Properties;

namespace Talretec.YandexDisk
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FileTransferDlg : Form
    {
        public enum TransType
        {
            Download = 0,
            Upload,
        }

        /// <summary>
        /// Chooses which worker method runs and the dialog title.
        /// </summary>
        private TransType transType;
        private BackgroundWorker transferWorker;
        /// <summary>
        /// Set only by the worker, and only after the whole transfer completed, so an exception
        /// partway leaves it false.
        /// </summary>
        private bool succeeded = false;

        public Uri Uri { get; set; }

        public string LocalPath { get; set; }

        public FileTransferDlg(TransType transType)
        {
            InitializeComponent();

            this.transType = transType;
            this.Text = transType == TransType.Download ? Resources.IDS_Download : Resources.IDS_Upload;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // The null check starts the transfer once, even if the form is shown again.
            if (this.Visible && this.transferWorker == null)
            {
                this.transferWorker = new BackgroundWorker();
                this.transferWorker.WorkerReportsProgress = true;
                this.transferWorker.DoWork += transType == TransType.Download ? new DoWorkEventHandler(RunDownloadWorker) : new DoWorkEventHandler(RunUploadWorker);
                // The worker is created on the UI thread, so ProgressChanged runs there and may
                // touch the progress bar.
                this.transferWorker.ProgressChanged += (s, args) => this.progressBar1.Value = args.ProgressPercentage;
                this.transferWorker.RunWorkerCompleted += (s, args) =>
                {
                    // An exception in the worker arrives as args.Error, and the dialog then closes
                    // with Abort.
                    this.DialogResult = succeeded && args.Error == null ? DialogResult.OK : DialogResult.Abort;
                    this.Close();
                };
                this.transferWorker.RunWorkerAsync();
            }
        }

        private void RunUploadWorker(object sender, DoWorkEventArgs e)
        {
            using (FileStream file = File.OpenRead(this.LocalPath))
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.Uri);
                request.Method = "PUT";
                // A known length with write buffering off sends the body as it is read, so the
                // file is never held whole in memory.
                request.ContentLength = file.Length;
                request.AllowWriteStreamBuffering = false;
                using (Stream stream = request.GetRequestStream())
                {
                    // Passing file.Length makes progress run from 0 to 100 while uploading.
                    Copy(file, stream, file.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // 201 Created; 202 Accepted while the disk still processes the file.
                    succeeded = response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.Accepted
                        || response.StatusCode == HttpStatusCode.OK;
                }
            }
        }

        private void RunDownloadWorker(object sender, DoWorkEventArgs e)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.Uri);
            request.Method = "GET";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (FileStream file = new FileStream(this.LocalPath, FileMode.Create))
            {
                long copied = Copy(stream, file, response.ContentLength);
                // A ContentLength of -1 means the server gave no length; any amount copied then
                // counts as success.
                succeeded = response.ContentLength < 0 || copied == response.ContentLength;
            }
        }

        private long Copy(Stream from, Stream to, long length)
        {
            byte[] buffer = new byte[64 * 1024];
            long copied = 0;
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
                copied += read;
                // Without a positive length no progress is reported, which also avoids a division
                // by zero.
                if (length > 0)
                    this.transferWorker.ReportProgress((int)(100 * copied / length));
            }
            return copied;
        }

        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            this.progressBar1.Dock = DockStyle.Fill;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(300, 25);
            this.ClientSize = new System.Drawing.Size(300, 25);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileTransferDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        private ProgressBar progressBar1;
    }
}
