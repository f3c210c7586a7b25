/*
 * Start page that loads the server's front notice into an embedded browser and lets the user open
 * the notice in the system browser. The notice Uri and URL both come from the server information
 * held by the UpdateCore singleton.
 */
using System.Windows.Controls;

namespace Talretec.Update.Updater.Page
{
    /// <summary>
    /// Interaction logic for PhaseBeginPage.xaml
    /// </summary>
    public partial class PhaseBeginPage : System.Windows.Controls.UserControl
    {
        public PhaseBeginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the current notice Uri to the browser and returns the browser's result unchanged.
        /// </summary>
        public bool Initialize()
        {
            System.Uri uri = Talretec.Update.Updater.UpdateCore.GetInstance().GetServer().GetInformation().GetFrontNotice();
            return this.browser.Initialize(uri);
        }

        public void WebBrowserVisible()
        {
            this.browser.Visible();
        }

        public void WebBrowserHide()
        {
            this.browser.Hide();
        }

        private void Hyperlink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Uri uri = Talretec.Update.Updater.UpdateCore.GetInstance().GetServer().GetInformation().GetFrontNotice();
            string strWebNoticeUrl = Talretec.Update.Updater.UpdateCore.GetInstance().GetServer().GetInformation().GetFrontNoticeUrl();

            // Process.Start with a URL string hands it to the shell, which opens the default
            // browser. A null or empty URL does nothing.
            if (strWebNoticeUrl != null && strWebNoticeUrl != "")
            {
                System.Diagnostics.Process.Start(strWebNoticeUrl);
            }
        }
    }
}
