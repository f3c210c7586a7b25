/*
 * Runs the connection's Open call on a background worker while this small dialog is on screen, and
 * closes the dialog when that call returns. Showing the form starts the worker, and a successful
 * Open sets the OK result. Cancel records the abort and asks the connection to abort, so IsAbort
 * afterwards tells a user cancel apart from a failed connect.
 */
using System;
using System.Runtime.InteropServices;

namespace Talretec.YandexDisk
{
	[ComVisible(false)]
	public partial class WaitResponseDlg : System.Windows.Forms.Form
	{
		ITalretecYandexDiskMain yandexDiskMain;
		System.ComponentModel.BackgroundWorker connectWorker;
		bool clickAbort;

		public WaitResponseDlg(ITalretecYandexDiskMain yandexDiskMain)
		{
			InitializeComponent();
			clickAbort = false;
			this.yandexDiskMain = yandexDiskMain;
		}

		// Override
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.Text = Talretec.YandexDisk.Properties.Resources.IDS_ConnectionStatus;
			waitMessage.Width = this.ClientSize.Width;
			waitMessage.Text = Talretec.YandexDisk.Properties.Resources.IDS_WaitResponse;
			// Centers the button and places it 10 pixels above the bottom edge; with the
			// designer's 284x78 client area and 75x23 button this gives Left 104 and Top 45.
			cancelButton.Left = (this.ClientSize.Width - cancelButton.Width) / 2;
			cancelButton.Top = this.ClientSize.Height - 10 - cancelButton.Height;
			cancelButton.Text = Talretec.YandexDisk.Properties.Resources.IDS_Cancel;
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if(this.Visible == true)
				RunConnect();
		}
		public bool IsAbort()
		{
			return clickAbort;
		}

		private void RunConnect()
		{
			// Guards against starting a second connect if the form becomes visible again.
			if (this.connectWorker != null)
				return;

			this.connectWorker = new System.ComponentModel.BackgroundWorker();
			this.connectWorker.WorkerReportsProgress = true;
			this.connectWorker.WorkerSupportsCancellation = true;
			this.connectWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.connectWorker_DoWork);
			this.connectWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.connectWorker_RunWorkerCompleted);
            this.connectWorker.RunWorkerAsync();
		}

		void connectWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			if (yandexDiskMain == null)
				return;

			// A false result leaves DialogResult at its default.
			if (yandexDiskMain.Open() == true)
				e.Result = true;
		}
		void connectWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null && !e.Cancelled && e.Result is bool && (bool)e.Result)
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}
		private void cancelButton_Click(object sender, EventArgs e)
		{
			clickAbort = true;
			if (yandexDiskMain != null)
				yandexDiskMain.Abort();
			// DoWork never polls CancellationPending, so the dialog still closes only when Open
			// returns and the completion handler runs.
			this.connectWorker.CancelAsync();
		}
	}
}
