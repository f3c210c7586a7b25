/*
 * Borderless, always-on-top modal dialog that shows a message and returns the button pressed
 * through the static Show methods. The caller chooses which of Yes and No are visible.
 * Right-to-left layout follows the resource culture, and a Details button opens a download page
 * without closing the dialog.
 */
#region using 정의
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using Talretec.Update;
#endregion

namespace Talretec.Update.Updater
{
    /// <summary>
    /// Interaction logic for TalretecWarnMsgBox.xaml
    /// </summary>
    public partial class TalretecWarnMsgBox : Window
    {
        /// <summary>
        /// Result read by Show after ShowDialog returns. It stays at the enum's default if the
        /// window closes without a button click.
        /// </summary>
        public DialogBoxResult res;

        public TalretecWarnMsgBox(string msg, DialogBoxType type)
        {
            this.InitializeComponent();

            // Reads the culture set by App's static constructor, which assigns one on every path.
            if (Talretec.Update.Updater.Properties.Resources.Culture.IetfLanguageTag == "ar-SA" || Talretec.Update.Updater.Properties.Resources.Culture.IetfLanguageTag == "fa-IR")
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            textBlock1.Text = msg; // assign messages text to label.

            // Hidden keeps the layout space for the button. DlgOK hides both Yes and No, leaving
            // Details and the X; any other type keeps every button visible.
            switch (type) // set which button(s) visible
            {
                case DialogBoxType.DlgOK:
                    this.ButtonYes.Visibility = Visibility.Hidden;
                    this.ButtonNo.Visibility = Visibility.Hidden;
                    break;
                case DialogBoxType.DlgYesNo:
                    this.ButtonYes.Visibility = Visibility.Visible;
                    this.ButtonNo.Visibility = Visibility.Visible;
                    break;
                case DialogBoxType.DlgYes:
                    this.ButtonYes.Visibility = Visibility.Visible;
                    this.ButtonNo.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            this.res = DialogBoxResult.ButtonYes;
            Close();
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            this.res = DialogBoxResult.ButtonNo;
            Close();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.res = DialogBoxResult.ButtonOK;
            Close();
        }

        private void ButtonYes_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void ButtonYes_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        /// <summary>
        /// Blocks until a button handler calls Close, then returns res. The X button routes to
        /// ButtonNo_Click, so closing a DlgOK box that way yields ButtonNo.
        /// </summary>
        public static DialogBoxResult Show(string msg, DialogBoxType type)
        {
            TalretecWarnMsgBox msgbox = new TalretecWarnMsgBox(msg, type);

            msgbox.Topmost = true;
            msgbox.ShowDialog();
            return msgbox.res;
        }

        public static DialogBoxResult Show(string msg)
        {
            return Show(msg, DialogBoxType.DlgOK);
        }

        /// <summary>
        /// With WindowStyle None there is no title bar, so a left-button press anywhere drags the
        /// window. DragMove throws unless the left button is down.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// Opens the page with the system's default handler. Neither res nor the dialog's open
        /// state changes.
        /// </summary>
        private void ButtonDetail_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo("http://www.updates.example/downLoad.downView.do?seqno=4707&mcd_save=005");

            System.Diagnostics.Process.Start(startinfo);

            e.Handled = true;
        }
    }
}
