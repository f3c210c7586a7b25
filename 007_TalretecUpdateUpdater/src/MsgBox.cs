/*
 * Shows a modal message box that stays on top and returns which button the user clicked; a
 * DialogBoxType decides which buttons are visible. The static Show builds a TalretecMsgBox, whose
 * constructor sets the text, reading direction and buttons. ShowDialog then blocks until a click
 * handler stores a DialogBoxResult in res and closes the window, and Show then reads res. A
 * left-button press on the window or image drags it, and hovering over a button tints its border.
 */
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Talretec.Update.Control;
using System.Windows.Interop;

namespace Talretec.Update.Updater
{
    /// <summary>
    /// Chooses the button set the constructor shows. DlgYes and DlgPurchase also relabel buttons.
    /// </summary>
    public enum DialogBoxType
    {
        // Summary:
        //     OK 버튼만 출력한다.
        DlgOK = 0,
        // Summary:
        //     YES, NO 버튼을 출력한다.
        DlgYesNo = 1,
        //Yes 만 출력한다.
        DlgYes = 2,
        //Purchase, Close 버튼을 출력한다.
        DlgPurchase = 3,
    };

    // Summary:
    //     Specifies which message box button a user has clicked.
    public enum DialogBoxResult
    {
        // Summary:
        //     The message box returns no result.
        ButtonNone = 0,
        // Summary:
        //     The result value of the message box is OK.
        ButtonOK = 1,
        // Summary:
        //     The result value of the message box is Cancel.
        ButtonCancel = 2,
        // Summary:
        //     The result value of the message box is Yes.
        ButtonYes = 6,
        // Summary:
        //     The result value of the message box is No.
        ButtonNo = 7,
    }

    public partial class TalretecMsgBox : System.Windows.Window
    {
        /// <summary>
        /// Stays ButtonNone unless a button handler runs, so closing the window any other way makes
        /// Show return ButtonNone.
        /// </summary>
        public DialogBoxResult res = DialogBoxResult.ButtonNone;

        public TalretecMsgBox(string msg, DialogBoxType type)
        {
            InitializeComponent();
            
            // Arabic (ar-SA) and Persian (fa-IR) resource cultures mirror the whole layout right
            // to left. Every other culture keeps the default left-to-right flow.
            if (Properties.Resources.Culture.IetfLanguageTag == "ar-SA" || Properties.Resources.Culture.IetfLanguageTag == "fa-IR")
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            this.textBlock1.Text = msg;

            //팝업창 모드에 따라 버튼 셋팅
            switch (type)
            {
                // Hidden, unlike Collapsed, keeps each unused button's slot in the StackPanel, so
                // the visible buttons keep fixed positions. A type outside the four cases leaves
                // all three buttons visible with their default text.
                case DialogBoxType.DlgOK:
                    ButtonYes.Visibility = System.Windows.Visibility.Hidden;
                    ButtonNo.Visibility = System.Windows.Visibility.Hidden;
                    ButtonOK.Visibility = System.Windows.Visibility.Visible;
                    break;
                case DialogBoxType.DlgYesNo:
                    ButtonYes.Visibility = System.Windows.Visibility.Visible;
                    ButtonNo.Visibility = System.Windows.Visibility.Visible;
                    ButtonOK.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case DialogBoxType.DlgYes:
                    ButtonYes.Visibility = System.Windows.Visibility.Visible;
                    ButtonNo.Visibility = System.Windows.Visibility.Hidden;
                    ButtonOK.Visibility = System.Windows.Visibility.Hidden;
                    // DlgYes shows a single button labelled with the Update text, and clicking it
                    // still reports ButtonYes.
                    ButtonYes.ButtonText = Properties.Resources.ResStr_ButtonText_Update;
                    break;
                case DialogBoxType.DlgPurchase:
                    // Yes is relabelled Purchase and No is relabelled Close through the ButtonText
                    // dependency property. Choosing Purchase therefore returns ButtonYes, and
                    // choosing Close returns ButtonNo.
                    ButtonYes.SetValue(Updater.Page.PageButton.ButtonTextProperty, Properties.Resources.ResStr_ButtonText_Purchase);
                    ButtonNo.SetValue(Page.PageButton.ButtonTextProperty, Properties.Resources.ResStr_ButtonText_Close);
                    ButtonYes.Visibility = System.Windows.Visibility.Visible;
                    ButtonNo.Visibility = System.Windows.Visibility.Visible;
                    ButtonOK.Visibility = System.Windows.Visibility.Hidden;
                    break;
            }
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            res = DialogBoxResult.ButtonYes;
            Close();
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            res = DialogBoxResult.ButtonNo;
            Close();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            res = DialogBoxResult.ButtonOK;
            Close();
        }

        /// <summary>
        /// Hover highlight: the border turns blue (97, 130, 214) on enter and returns to light grey
        /// (221, 221, 221) on leave, both fully opaque.
        /// </summary>
        private void ButtonYes_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Talretec.Update.Updater.Page.PageButton Button_Yes = sender as Talretec.Update.Updater.Page.PageButton;
            Button_Yes.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 97, 130, 214));
        }

        private void ButtonYes_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Talretec.Update.Updater.Page.PageButton Button_Yes = sender as Talretec.Update.Updater.Page.PageButton;
            Button_Yes.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
        }

        /// <summary>
        /// WPF allows DragMove only while the left button is held and throws otherwise, hence the
        /// check.
        /// </summary>
        private void image1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }


        /// <summary>
        /// ShowDialog blocks until the window closes, so res is final by the time it is returned.
        /// </summary>
        public static DialogBoxResult Show(string msg, DialogBoxType type)
        {
            TalretecMsgBox msgBox = new TalretecMsgBox(msg, type);
            msgBox.Topmost = true;
            msgBox.ShowDialog();
            return msgBox.res;
        }

        /// <summary>
        /// Shows a plain OK box. The result is ButtonOK, or ButtonNone if the box is closed another
        /// way.
        /// </summary>
        public static DialogBoxResult Show(string msg)
        {
            return Show(msg, DialogBoxType.DlgOK);
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
