/*
 * Hosts the UI of one update phase. Initialize reads a PhaseData's head and body text, button
 * mask, progress flag and phase, and lays out the page from them. It also subscribes to the
 * phase's Progressing and Message events, so later reports land in the progress bar and body text.
 * Button clicks go out through OnClickEvent with the clicked button's ButtonID code. The public
 * DoUpdateStep flags outlive single progress reports and gate one-time focus moves, which are
 * driven by PhaseDoUpdate's shared progress field.
 */
using System;
using System.Management;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Talretec.Update.Control;
using Microsoft.Win32;
using Talretec.Update.Updater.Properties;
using System.Windows.Threading;
using System.Windows.Automation;


namespace Talretec.Update.Updater.Page
{
    /// <summary>
    /// MainPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Headline category; SetMessageHeaderColor maps each value to a MessageHead foreground
        /// color.
        /// </summary>
        public enum MessageTypes
        {
            Normal,
            Progress,
            Error,
        }

        public delegate void Event_OnClickEvent(object sender, int buttonVisibleID);

        /// <summary>
        /// Receives the ButtonID of the clicked PageButton, one of the PhaseData.VisibleButton
        /// codes; mouse-over border changes also happen only while it has a subscriber.
        /// </summary>
        public event Event_OnClickEvent OnClickEvent;

        /// <summary>
        /// Registered without metadata, so its default is Normal, the enum's zero value.
        /// </summary>
        public static DependencyProperty MessageTypeProperty =
        DependencyProperty.Register("MessageType", typeof(MessageTypes), typeof(MainPage));

        public MessageTypes MessageType
        {
            get { return (MessageTypes)GetValue(MessageTypeProperty); }
            set { SetValue(MessageTypeProperty, value); }
        }

        public MainPage()
        {
            InitializeComponent();

            // Reads NumberOfCores for each processor through WMI and parses it; a non-numeric
            // value would make Int32.Parse throw out of the constructor.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor"))
            using (ManagementObjectCollection results = searcher.Get())
            {
                string cores = "";

                foreach (ManagementObject queryObj in results)
                {
                    using (queryObj)
                    {
                        cores = queryObj["NumberOfCores"].ToString();
                        Int32.Parse(cores);
                    }
                }
            }
        }

        /// <summary>
        /// A null phaseData leaves the page untouched. Handlers are added to phaseData's events on
        /// every call and not removed here, so passing the same object twice makes each progress or
        /// message report handled twice.
        /// </summary>
        public void Initialize(PhaseData phaseData)
        {
            if (phaseData == null)
                return;

            MessageHead.Text = phaseData.GetMessageHead();
            MessageBody.Text = phaseData.GetMessageBody();
            // An empty body is hidden rather than collapsed, so it keeps its layout space.
            if (MessageBody.Text.Length == 0)
                MessageBody.Visibility = Visibility.Hidden;
            else
                MessageBody.Visibility = Visibility.Visible;

            // 버튼 보이기
            SetVisibleButton(phaseData);

            // 프로그래스바 활성화/비활성화
            SetProgressBar(phaseData);

            // 마우스 커서
            SetCursor(phaseData);

            // 메시지 이벤트 연결
            SetMessage(phaseData);

            // 버전 표시
            SetVersion();
        }

        /// <summary>
        /// Splits the phase's mask: the low byte picks the affirmative button and bits 8–15 the
        /// negative one. For PhaseBegin, Close|Next = 512|3 = 515, so 515 &amp; 0xFF = 3 (Next) and
        /// 515 &amp; 0xFF00 = 512 (Close).
        /// </summary>
        private void SetVisibleButton(PhaseData phaseData)
        {
            // YES 버튼

            ButtonYes.ButtonID = phaseData.GetVisibleButton() & 0xFF;

            switch (ButtonYes.ButtonID)
            {
                case PhaseData.VisibleButton.Yes:
                    ButtonYes.ButtonText = Properties.Resources.ResStr_ButtonText_Yes;
                    AutomationProperties.SetName(ButtonYes, Properties.Resources.ResStr_ButtonText_Yes); // For automation
                    break;

                case PhaseData.VisibleButton.Update:
                    ButtonYes.ButtonText = Properties.Resources.ResStr_ButtonText_Update;
                    AutomationProperties.SetName(ButtonYes, Properties.Resources.ResStr_ButtonText_Update); // For automation
                    break;

                case PhaseData.VisibleButton.Next:
                    ButtonYes.ButtonText = Properties.Resources.ResStr_ButtonText_Next;
                    AutomationProperties.SetName(ButtonYes, Properties.Resources.ResStr_ButtonText_Next); // For automation
                    break;

                case PhaseData.VisibleButton.Retry:
                    ButtonYes.ButtonText = Properties.Resources.ResStr_ButtonText_Retry;
                    AutomationProperties.SetName(ButtonYes, Properties.Resources.ResStr_ButtonText_Retry); // For automation
                    break;

                // Unknown low-byte codes reset ButtonID to 0, which collapses the button below;
                // ButtonText keeps whatever it held before.
                default:
                    ButtonYes.ButtonID = 0;
                    AutomationProperties.SetName(ButtonYes, "");
                    break;
            }

            // NO 버튼

            ButtonNo.ButtonID = phaseData.GetVisibleButton() & 0xFF00;

            switch (ButtonNo.ButtonID)
            {
                case PhaseData.VisibleButton.No:
                    ButtonNo.ButtonText = Properties.Resources.ResStr_ButtonText_No;
                    ButtonNo.FontSize = 12;
                    AutomationProperties.SetName(ButtonNo, Properties.Resources.ResStr_ButtonText_No); // For automation
                    break;

                case PhaseData.VisibleButton.Close:
                    ButtonNo.ButtonText = Properties.Resources.ResStr_ButtonText_Close;
                    ButtonNo.FontSize = 12;
                    AutomationProperties.SetName(ButtonNo, Properties.Resources.ResStr_ButtonText_Close); // For automation
                    break;

                case PhaseData.VisibleButton.Cancel:
                    ButtonNo.ButtonText = Properties.Resources.ResStr_ButtonText_Cancel;
                    ButtonNo.FontSize = 12;
                    AutomationProperties.SetName(ButtonNo, Properties.Resources.ResStr_ButtonText_Cancel); // For automation
                    break;

                // Resetting to 0 collapses the negative button; the default PhaseData mask 512
                // gives a Yes code of 0, so only Close is shown.
                default:
                    ButtonNo.ButtonID = 0;
                    ButtonNo.FontSize = 12;
                    AutomationProperties.SetName(ButtonNo, "");
                    break;
            }

            // Button Visibility

            if (ButtonYes.ButtonID == 0)
                ButtonYes.Visibility = Visibility.Collapsed;
            else
                ButtonYes.Visibility = Visibility.Visible;

            if (ButtonNo.ButtonID == 0)
                ButtonNo.Visibility = Visibility.Collapsed;
            else
                ButtonNo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts from Normal and changes by phase: DoUpdate and Select give Progress, Rollback
        /// gives Error, and End gives Error only when the PhaseEnd reports Error or Abort. Other
        /// phases and other end states stay Normal.
        /// </summary>
        private void SetMessageHeaderColor(PhaseData pageData)
        {
            MessageType = MessageTypes.Normal;

            switch (pageData.GetPhase())
            {
                case PagePhase.DoUpdate:
                    MessageType = MessageTypes.Progress;

                    break;

                case PagePhase.Rollback:
                    MessageType = MessageTypes.Error;

                    break;

                case PagePhase.Select:
                    MessageType = MessageTypes.Progress;

                    break;

                case PagePhase.End:
                    // A PagePhase.End phase that isn't a PhaseEnd keeps Normal.
                    PhaseEnd end = pageData as PhaseEnd;
                    if (end != null)
                    {
                        switch (end.GetPhaseStates())
                        {
                            case PageEventArgs.States.Error:
                                MessageType = MessageTypes.Error;

                                break;

                            case PageEventArgs.States.Abort:
                                MessageType = MessageTypes.Error;

                                break;
                        }
                    }

                    break;
            }

            switch (MessageType)
            {
                case MessageTypes.Normal:
                    MessageHead.Foreground = new SolidColorBrush(Color.FromArgb(255, 204, 255, 0));

                    break;

                case MessageTypes.Progress:
                    MessageHead.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 156, 255));

                    break;

                case MessageTypes.Error:
                    MessageHead.Foreground = new SolidColorBrush(Color.FromArgb(255, 254, 91, 34));

                    break;
            }
        }

        /// <summary>
        /// Each flag is set the first time its progress value is seen, and nothing here clears it,
        /// so its focus move happens once per MainPage.
        /// </summary>
        public bool DoUpdateStep_Download = false;
        public bool DoUpdateStep_Apply = false;
        public bool DoUpdateStep_Finalize = false;

        /// <summary>
        /// With the bar disabled the area is hidden and no Progressing handler is attached, so that
        /// phase's progress reports reach nothing on this page.
        /// </summary>
        private void SetProgressBar(PhaseData pageData)
        {
            if (!pageData.IsEnableProgressBar())
            {
                PhaseProgressArea.Visibility = Visibility.Hidden;

                return;
            }

            // Each enabled phase starts at 0 in both the bar and its text.
            PhaseProgressArea.Visibility = Visibility.Visible;
            PhaseProgressBar.Value = 0.0;
            PhaseProgressText.Text = "0";
            pageData.Progressing += new PhaseData.Event_Progressing(pageData_Progressing);
        }

        public void SetMessage(PhaseData pageData)
        {
            pageData.Message += new PhaseData.Event_Message(pageData_Message);
        }

        private void SetCursor(PhaseData pageData)
        {
            // Only the Check phase shows the wait cursor; null clears the local value so the
            // inherited cursor applies again.
            if (pageData.GetPhase() == PagePhase.Check)
                Cursor = System.Windows.Input.Cursors.Wait;
            else
                Cursor = null;
        }

        private void SetVersion()
        {
            // Shows the four-part version of the assembly that contains this code, e.g. 1.2.3.4.
            VersionInfo.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Sets the bar to the raw value and the text to its integer part.
        /// </summary>
        private void pageData_Progressing(object sender, double value)
        {
            PhaseProgressBar.Value = value;
            // en-US formatting makes '.' the decimal separator whatever the current culture, so
            // the search below finds it. Example: 42.75 becomes "42.75", the dot is at index 2,
            // and Remove(2) leaves "42"; a whole value such as 50 has no dot and is shown as is.
            string strvalue = value.ToString(new CultureInfo("en-US"));

            int decimalpoint = strvalue.IndexOf(".");
            if ((decimalpoint >= 1) && (decimalpoint < strvalue.Length))
            {
                strvalue = strvalue.Remove(decimalpoint);
            }

            PhaseProgressText.Text = strvalue;

            // Exact double comparisons on PhaseDoUpdate's shared field. Each branch runs only when
            // the field holds exactly that value and its flag is still false, then moves focus to
            // MessageHead and on to PhaseProgressText.
            if (PhaseDoUpdate.m_totalProgressPercent_Public == 0.3 && DoUpdateStep_Download == false) // Download Phase Check
            {
                MessageHead.Focus();
                PhaseProgressText.Focus();
                DoUpdateStep_Download = true;
            }

            if (PhaseDoUpdate.m_totalProgressPercent_Public == 0.6 && DoUpdateStep_Apply == false)
            {
                MessageHead.Focus();
                PhaseProgressText.Focus();
                DoUpdateStep_Apply = true;
            }

            if (PhaseDoUpdate.m_totalProgressPercent_Public == 0.1 && DoUpdateStep_Finalize == false)
            {
                MessageHead.Focus();
                PhaseProgressText.Focus();
                DoUpdateStep_Finalize = true;
            }
        }

        /// <summary>
        /// Replaces the body text but leaves its Visibility as Initialize set it, so a body hidden
        /// for being empty stays hidden.
        /// </summary>
        private void pageData_Message(object sender, string message)
        {
            MessageBody.Text = message;
        }

        /// <summary>
        /// Forwards the clicked PageButton's ButtonID and expects the sender to be a PageButton.
        /// </summary>
        private void MainPageButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnClickEvent != null)
            {
                PageButton pageButton = sender as PageButton;
                OnClickEvent(sender, pageButton.ButtonID);
            }
        }

        /// <summary>
        /// The border color is written through PageButton's own BorderBrush property, not
        /// Control.BorderBrush.
        /// </summary>
        private void MainPageButton_MouseEnter(object sender, MouseEventArgs e)
        {

            if (OnClickEvent != null)
            {
                PageButton pageButton = sender as PageButton;
                pageButton.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 97, 130, 214));
            }
        }

        private void MainPageButton_MouseLeave(object sender, MouseEventArgs e)
        {

            if (OnClickEvent != null)
            {
                PageButton pageButton = sender as PageButton;
                pageButton.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
            }
        }
    }
}
