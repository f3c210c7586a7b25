/*
 * Runs the updater window as a chain of phase pages (continue, check, begin, select, do-update,
 * rollback, end), sliding each page's UI in and out and closing the window in stages. Command-line
 * switches are read while the window is built, and Window_Loaded picks the first phase from the
 * server's saved state. Engine notifications go to the current phase, and each phase's Ended event
 * comes back to PageEvent_Ended, which picks the next page, shows the end page or closes. SetPage
 * hands the switch to a background worker that marshals the close and open slides to the
 * dispatcher and blocks on a shared ManualResetEvent until the storyboard handlers set it.
 * Window_Closing keeps cancelling the close until the abort state machine and the close-animation
 * thread both reach their ready states.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Resources;

using Talretec.Win32;
using Talretec.Update.Control;
using Talretec.Update.Updater.Page;
using Talretec.Update.Updater.Properties;

namespace Talretec.Update.Updater
{
    /// <summary>
    /// Window1.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Window1 : Window, IEngineNotify
    {
        /// <summary>
        /// Records how the window started: a normal run, or a rollback page opened because the
        /// server reported rollback status (Rollback_Stop) or an abnormal stop (Rollback_Check).
        /// PageEvent_Ended reads it to decide what a user cancel does, and sets it back to Normal
        /// after handling such a cancel.
        /// </summary>
        public enum RunType
        {
            Normal,
            Rollback_Stop,
            Rollback_Check,
        }

        #region PageData

        /// <summary>
        /// These two fields are swapped only in Thread_SetPageFunc. The previous phase is kept so
        /// that a user cancel right after the IsContinue phase returns to the check page instead of
        /// ending.
        /// </summary>
        private PhaseData m_prevPhaseData = null;
        private PhaseData m_currentPhaseData = null;
        /// <summary>
        /// One instance of each phase lives as long as the window and is reused every time SetPage
        /// switches to it. OnApplyTemplate subscribes all of their Ended events to the same
        /// handler.
        /// </summary>
        PhaseContinue m_phaseContinue = new PhaseContinue();
        PhaseCheck    m_phaseCheck    = new PhaseCheck();
        PhaseBegin    m_phaseBegin    = new PhaseBegin();
        PhaseEnd      m_phaseEnd      = new PhaseEnd();
        PhaseSelect   m_phaseSelect   = new PhaseSelect();
        PhaseDoUpdate m_phaseDoUpdate = new PhaseDoUpdate();
        PhaseRollback m_phaseRollback = new PhaseRollback();

        #endregion

        #region CloseDown

        /// <summary>
        /// Read in MainPage_OnClickEvent. While it is RequestRetryUpdate, button ID 4 reopens the
        /// continue page and resets the state to None, and button ID 512 closes the window.
        /// </summary>
        enum _CloseRetryState
        {
            None,
            RequestRetryUpdate,
            OnRetryUpdate,
        }

        /// <summary>
        /// WaitSign is left for ReadyToEnd in one of two ways: a later close request finds the
        /// server no longer running, or PageEvent_Ended receives an Abort event. Terminate,
        /// self-update and product-auth events jump straight to ReadyToEnd.
        /// </summary>
        enum _CloseAbortState
        {
            None,
            WaitSign,
            ReadyToEnd,
        }

        /// <summary>
        /// Thread_CloseAnimationFunc sets BeginAnimation and EndAnimation. Window_Closing sets
        /// ReadyToEnd when it handles the close that the thread requests after the animation.
        /// </summary>
        enum _CloseAnimationState
        {
            None,
            BeginAnimation,
            EndAnimation,
            ReadyToEnd,
        }

        #endregion

        #region Variables

        /// <summary>
        /// Set when a download did not complete or a network error occurred. In retry mode, button
        /// ID 4 then resumes through the continue page instead of the check page, and the flag is
        /// cleared.
        /// </summary>
        bool                m_onRequestRetryAbort = false;
        /// <summary>
        /// Only compared against 1. Any other value makes button ID 4 always restart at the check
        /// page.
        /// </summary>
        int                 m_retryAbortMode      = (int)(1); // 1:Retry	2:Abort
        UpdateMain          m_updateServer = new UpdateMain();
        /// <summary>
        /// Decides whether Window_Closing calls the server's Clear when the window finally closes.
        /// Completions and user aborts set it to true. Incomplete downloads, non-user aborts, and
        /// self-update or auth hand-offs set it to false, which keeps the server's data for the
        /// next run.
        /// </summary>
        bool ClearTemp = true;
        RunType m_runType = RunType.Normal;
        /// <summary>
        /// Set by HandlingEngineNotify when the engine reports Success_No_Update. GetNextPhase then
        /// sends the Begin phase back to Check instead of on to Select.
        /// </summary>
        bool m_No_Update = false;

        _CloseRetryState    m_closeRetryState     = _CloseRetryState.None;
        _CloseAnimationState m_closeAnimationState = _CloseAnimationState.None;
        _CloseAbortState    m_closeAbortState      = _CloseAbortState.None;

        /// <summary>
        /// Started only from Window_Closing, and only while the animation state is None. The
        /// single-slot m_aniCompleteEvent array below is the handshake between background threads
        /// and the dispatcher: a thread resets it, invokes a slide, and blocks until a storyboard
        /// handler or an early-exit path sets it.
        /// </summary>
        Thread              m_threadCloseAnimation = null;

        // Event들의 numbers
        ManualResetEvent[] m_aniCompleteEvent = new ManualResetEvent[1];

        /// <summary>
        /// GetCommandLineArgs puts the executable path at index 0, which is why every switch scan
        /// starts at index 1. Switches are matched exactly and case-sensitively.
        /// </summary>
        string[] m_cmd_args = Environment.GetCommandLineArgs();
        bool m_intranetAutoUpdate = false;

        #endregion

        public Window1()
        {
            InitializeComponent();

            // AutoRunCheck returns -2 when /AutoRun is absent. Only the value -1 from the server's
            // IsOccurUpdate requests a close here; every other value lets construction continue.
            int result = AutoRunCheck();

            if (result == -1){
                Close();
            }
            Title = Properties.Resources.Str_AppTitle;
            // With /intranet, every completed page switch simulates a Yes-button press through
            // Handle_SetPageComplete, so the page chain advances without user input.
            m_intranetAutoUpdate = IsIntranetAutoUpdate();


            UpdateLog.WriteLog(true, "IsNetfficeLogin : ", UpdateServerResult.OK);
            // Stores whether /Auth was passed. IsNetfficeLogin also copies the argument that
            // follows it into UpdateMain.Netffice_ID.
            UpdateMain.Netffice_Login = IsNetfficeLogin();

            // Resource cultures ar-SA and fa-IR lay the whole window out right to left.
            if (Properties.Resources.Culture.IetfLanguageTag == "ar-SA" || Properties.Resources.Culture.IetfLanguageTag == "fa-IR")
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            // A duplicate start brings the existing updater window forward, and the two error
            // results only show a message. The animation event is created only in the default
            // case, already signaled, so the first SetPage does not wait on it.
            switch (App.GetCheckStartup())
            {
                case CheckStartup.Duplicate: ProcDuplicate(); break;
                case CheckStartup.RunOldUpdate: TalretecMsgBox.Show(Properties.Resources.Str_Message_RunOldUpdate, DialogBoxType.DlgOK); break;
                case CheckStartup.Abort_NoMutex: TalretecMsgBox.Show(Properties.Resources.Str_Error_CannotCreateMutex, DialogBoxType.DlgOK); break;
                default:
                    if (m_aniCompleteEvent[0] == null)
                    {
                        m_aniCompleteEvent[0] = new ManualResetEvent(true);
                    }
                    break;
            }

        }

        /// <summary>
        /// Every /AutoRun occurrence queries the server again, and the last answer is the one
        /// returned.
        /// </summary>
        int AutoRunCheck()
        {
            int result = -2;
            for (int i = 1; i < m_cmd_args.Length; i++)
            {
                if (m_cmd_args[i].Equals("/AutoRun"))
                {
                    result = m_updateServer.IsOccurUpdate();
                }
            }

            return result;
        }

        bool IsIntranetAutoUpdate()
        {   
            for (int i = 1; i < m_cmd_args.Length; i++)
            {
                if (m_cmd_args[i].Equals("/intranet"))
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// The first /Auth wins. Its following argument is taken as the ID without further checks.
        /// </summary>
        bool IsNetfficeLogin()
        {
            for (int i = 1; i < m_cmd_args.Length; i++)
            {
                if (m_cmd_args[i].Equals("/Auth"))
                {
                    UpdateLog.WriteLog(true, "Found /Auth!", UpdateServerResult.OK);
                    UpdateMain.Netffice_ID = m_cmd_args[i+1];
                    UpdateLog.WriteLog(true, String.Format("Netffice_ID : {0} ", UpdateMain.Netffice_ID), UpdateServerResult.OK);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the top-level windows and, for the first visible one whose module file path equals
        /// this process's executable path, shows it with command 1 and gives it the foreground. Any
        /// failure while reading this process's path is swallowed.
        /// </summary>
        void ProcDuplicate()
        {
            string myModulePathString = "";

            try
            {
                Process myModule = Process.GetCurrentProcess();
                myModulePathString = myModule.MainModule.FileName;

            }
            catch { }

            EnumWindowsList enDup = new EnumWindowsList();
            foreach (EnumWindowsList.EnWindow temp in enDup)
            {
                if (LoadDllBase.IsWindowVisible(temp.hWnd))
                {
                    String path = WinHandle.GetWindowModuleFileName(temp.hWnd);
                    if (path == myModulePathString)
                    {
                        LoadDllBase.ShowWindow(temp.hWnd, 1);
                        LoadDllBase.SetForegroundWindow(temp.hWnd);
                        break;
                    }
                }
            }

        }

        // -- 이벤트 핸들러 ----------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered before any page is chosen, so engine notifications reach
            // HandlingEngineNotify as soon as a phase is current.
            UpdateCore.GetInstance().SetEngineNotifyHandler(this);

            // All three handlers only append diagnostics to text files in the application base
            // directory. They do not mark exceptions as handled.
            this.Dispatcher.UnhandledException +=
                new DispatcherUnhandledExceptionEventHandler(
                    Dispatcher_UnhandledException);

            this.Dispatcher.UnhandledExceptionFilter +=
                new DispatcherUnhandledExceptionFilterEventHandler(
                    Dispatcher_UnhandledExceptionFilter);
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(
                    CurrentDomain_UnhandledException);

            // Rollback status takes precedence over an abnormal stop, which takes precedence over
            // an abort. For example, if the server reports both abort and abnormal stop, the run
            // becomes Rollback_Check and the rollback page opens. Both rollback branches switch
            // the server into always-rollback mode. A normal run resumes through the continue page
            // only if the previous update was aborted.
            bool isAbnormalStop = UpdateCore.GetInstance().GetServer().IsAbnormalStopped();
            bool isRollbackStatus = UpdateCore.GetInstance().GetServer().IsRollbackStatus();
            bool isAbort = UpdateCore.GetInstance().GetServer().IsAbortUpdate();
            UpdateLog.WriteLog(true, String.Format("Window_Loaded(): abort: {0} abnormalStop: {1}  rollbackstop : {2} ", isAbort.ToString(), isAbnormalStop.ToString(), isRollbackStatus.ToString()), UpdateServerResult.OK);
            if (isRollbackStatus)
            {
                m_runType = RunType.Rollback_Stop;
                UpdateCore.GetInstance().GetServer().SetAlwaysRollbackMode(true);
                SetPage(m_phaseRollback);
            }
            else if (isAbnormalStop)
            {
                m_runType = RunType.Rollback_Check;
                UpdateCore.GetInstance().GetServer().SetAlwaysRollbackMode(true);
                SetPage(m_phaseRollback);
            }

            else
            {
                m_runType = RunType.Normal;
                if (isAbort)
                {
                    SetPage(m_phaseContinue);
                }
                else
                {
                    SetPage(m_phaseCheck);
                }

           
            }
        }

        // --- nforce engine events ------------------------------
        virtual public void HandlingEngineNotify(UpdateControlEventArgs e)
        {
            // Notifications that arrive before any phase is current are dropped entirely,
            // including a no-update result. Success_No_Update is recorded locally for GetNextPhase
            // and also in UpdateMain's static fields. The phase receives the dispatcher so it can
            // marshal UI work itself.
            if (m_currentPhaseData != null)
            {
                if(e.Result == UpdateServerResult.Success_No_Update)
                {
                    m_No_Update = true;
                    UpdateMain.m_No_Update = true;
                    UpdateMain.m_No_Update_Result = e.Result;
                }
                m_currentPhaseData.HandlingEngineNotify(this.Dispatcher, e);
            }
        }

        // -- 기타 이벤트 처리 함수들 ----------------------------
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Opened in append mode with UTF-8, so each crash adds the sender type and exception
            // text to the same file.
            String exfilename = System.AppDomain.CurrentDomain.BaseDirectory + "CurrentDomain_UnhandledException.txt";

            StreamWriter writer = new StreamWriter(exfilename, true, System.Text.Encoding.UTF8);

            writer.WriteLine("[Sender]");
            writer.WriteLine(sender.GetType().ToString());
            writer.WriteLine("");
            writer.WriteLine("[UnhandledExceptionEventArgs.ExceptionObject]");
            writer.WriteLine(e.ExceptionObject.ToString());

            writer.Close();
        }

        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string exfilename = AppDomain.CurrentDomain.BaseDirectory + "Dispatcher_UnhandledException.txt";

            StreamWriter writer = new StreamWriter(exfilename, true, System.Text.Encoding.UTF8);
            ExceptionWrite(ref writer, e.Exception);

            writer.Close();
        }

        /// <summary>
        /// WPF raises the filter event before UnhandledException for the same exception, so one
        /// dispatcher exception can produce entries in both files.
        /// </summary>
        private void Dispatcher_UnhandledExceptionFilter(object sender, DispatcherUnhandledExceptionFilterEventArgs e)
        {
            string exfilename = AppDomain.CurrentDomain.BaseDirectory + "Dispatcher_UnhandledExceptionFilter.txt";

            StreamWriter writer = new StreamWriter(exfilename, true, System.Text.Encoding.UTF8);
            ExceptionWrite(ref writer, e.Exception);

            writer.Close();
        }

        /// <summary>
        /// Writes message, source, stack, help link and data, then recurses down the InnerException
        /// chain with a marker line before each inner exception. The writer is passed by ref but
        /// never reassigned.
        /// </summary>
        void ExceptionWrite(ref StreamWriter writer, Exception e)
        {
            writer.WriteLine("[e.Message]");
            writer.WriteLine(e.Message);
            writer.WriteLine("");
            writer.WriteLine("[e.Source]");
            writer.WriteLine(e.Source);
            writer.WriteLine("");
            writer.WriteLine("[e.StackTrace]");
            writer.WriteLine(e.StackTrace);
            writer.WriteLine("");
            writer.WriteLine("[e.HelpLink]");
            writer.WriteLine(e.HelpLink);
            writer.WriteLine("");
            writer.WriteLine("[e.Data]");
            writer.WriteLine(e.Data.ToString());
            writer.WriteLine("");
            writer.WriteLine("");

            if (e.InnerException != null)
            {
                writer.WriteLine("<< Inner exception >>");

                ExceptionWrite(ref writer, e.InnerException);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // All seven phases report completion to the same PageEvent_Ended handler, which tells
            // them apart through the sender and through m_currentPhaseData.
            m_phaseCheck.Ended    += new PhaseData.Event_Ended(PageEvent_Ended);
            m_phaseBegin.Ended    += new PhaseData.Event_Ended(PageEvent_Ended);
            m_phaseContinue.Ended += new PhaseData.Event_Ended(PageEvent_Ended);
            m_phaseEnd.Ended      += new PhaseData.Event_Ended(PageEvent_Ended);
            m_phaseSelect.Ended   += new PhaseData.Event_Ended(PageEvent_Ended);
            m_phaseDoUpdate.Ended += new PhaseData.Event_Ended(PageEvent_Ended);
            m_phaseRollback.Ended += new PhaseData.Event_Ended(PageEvent_Ended);

            // Clicks on MainPage buttons arrive with a numeric button ID. MainPage_OnClickEvent
            // handles IDs 512 and 4 itself and forwards every other ID to the current phase.
            MainPage.OnClickEvent += new Page.MainPage.Event_OnClickEvent(MainPage_OnClickEvent);
            MainPage.ButtonMinimize.Click += new System.Windows.RoutedEventHandler(ButtonMinimize_Click);
        }

        void MainPage_OnClickEvent(object sender, int buttonVisibleID)
        {
            if(m_closeRetryState == _CloseRetryState.RequestRetryUpdate)
            {
                if (buttonVisibleID == 512)
                {
                    this.Close();
                }
                else if (buttonVisibleID == 4)
                {
                    SetPage(m_phaseContinue);
                    m_closeRetryState = _CloseRetryState.None;
                }
            }
            else
            {
                if (buttonVisibleID == 512)
                {
                    this.Close();
                }
                else if (buttonVisibleID == 4)
                {
                    // Example: after a NoCompleteFileDownload event sets m_onRequestRetryAbort,
                    // pressing button ID 4 in mode 1 opens the continue page and clears the flag.
                    // Without the flag, the same press reopens the check page.
                    if (m_retryAbortMode == (int)(1))	// retryabort-mode
                    {
                        if (m_onRequestRetryAbort)
                        {
                            SetPage(m_phaseContinue);
                        }
                        else
                        {
                            SetPage(m_phaseCheck);
                        }
                        this.m_onRequestRetryAbort = false;
                    }
                    else	// nextcancel-mode
                    {
                        SetPage(m_phaseCheck);
                    }
                }
                else
                {
                    // m_currentPhaseData가 null 인 경우가 발생하는 것 같다.
                    if (m_currentPhaseData != null)
                    {
                        m_currentPhaseData.OnClickButton(buttonVisibleID);
                    }
                }
            }
        }

        void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        void BaseLayout_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove may only be called while the left mouse button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }


        // -- Close Down -------------------------------------------


        // 윈도우를 닫는 동작이 들어왔을때 현재 윈도우를 닫아가는 
        // 동작을 화면에 표시해주는 쓰레드
        // 쓰레드는 애니메이션 시간/윈도우 닫을 때까지 대기/윈도우 종료의 
        // 절차로 작동
        void Thread_CloseAnimationFunc()
        {
            // Runs on its own thread. If a phase is showing, the thread resets the event, runs the
            // close slide synchronously on the dispatcher and blocks until the close storyboard
            // sets the event. It then records EndAnimation and requests the close again on the
            // dispatcher, which Window_Closing turns into ReadyToEnd.
            m_closeAnimationState = _CloseAnimationState.BeginAnimation;
            if (m_currentPhaseData != null)
            {
                m_aniCompleteEvent[0].Reset();
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new InvokeCloseSlide(Function_CloseSlide), 0);
                WaitHandle.WaitAny(m_aniCompleteEvent);
            }
            m_closeAnimationState = _CloseAnimationState.EndAnimation;
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new InvokeCloseApp(this.Function_CloseApp));
        }

        delegate void InvokeCloseApp();
        void Function_CloseApp()
        {
            // Before the window is actually closed, the begin phase is asked to run its check with
            // true.
            m_phaseBegin.RunTalretecCheck(true);
            this.Close();
        }

        // 윈도우를 실제로 닫는 실행을 했을때 발생되는 함수
        // 함수가 발생되었을 경우, 네트웍 에러 혹은 사용자가 재시도 스탑을 
        // 눌렀을을 대비하여 닫기전 처리를 한다
        //
        // m_closeAbortState는 다음과 같은 현 순서로 진행된다
        // None->WaitSign->ReadyToEnd
        // m_closeAnimationState는 닫을때 슬라이드 작용이 표시되게 해주는
        // 부분으로 다음과 같은 진행 순서를 가진다
        // None -> Beging Animation -> End Animation -> Ready To End
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UpdateLog.WriteLog(true, "Window_Closing()", UpdateServerResult.OK);
            // Once ReadyToEnd has been reached by any path, the close proceeds at once, skipping
            // the phase veto and the animation. Only the ClearTemp flag is still honored.
            if (this.m_closeAbortState == _CloseAbortState.ReadyToEnd)
            {
                if (this.ClearTemp == true)
                {
                    UpdateCore.GetInstance().GetServer().Clear();
                }
                return;
            }

            if (m_currentPhaseData != null)
            {
                // The current phase can veto the close. This returns before any close state
                // changes, so a later close starts the sequence from scratch.
                if (m_currentPhaseData.IsApproveClose() == false)
                {
                    e.Cancel = true;
                    return;
                }
            }
            
            switch (m_closeAbortState)
            {
                case _CloseAbortState.None:
                    // File 받는 중간에 취소나 Pause가 걸리면 
                    // Pause Sign을 보내고 느린 Sign을 기다렸다가 전체 작업을 
                    // Cancel해야 되도록 함
                    if (UpdateCore.GetInstance().GetServer().IsRun())
                    {
                        // PageEvent_Ended's Abort case moves WaitSign to ReadyToEnd when the
                        // engine confirms the stop.
                        m_closeAbortState = _CloseAbortState.WaitSign;
                        // pause 신호를 보내고 느린 요청을 기다려야 됨
                        e.Cancel = true;
                    }
                    else
                        m_closeAbortState = _CloseAbortState.ReadyToEnd;

                    break;
                case _CloseAbortState.WaitSign:
                    // close down fast
                    if (UpdateCore.GetInstance().GetServer().IsRun() == false)
                        m_closeAbortState = _CloseAbortState.ReadyToEnd;
                    break;
            }

            // 윈도우를 닫기 전에 닫기 애니메이션을 표시해 주는 
            // 작용이 있는 경우 
            switch (m_closeAnimationState)
            {
                // Trace with the server idle: the first close sets abort ReadyToEnd, starts the
                // animation thread and cancels. The thread's close then returns early at the top.
                // Trace with the server running: the first close sets WaitSign and starts the
                // thread. The thread's close moves the animation to ReadyToEnd but still cancels.
                // A later close succeeds once the server has stopped.
                case _CloseAnimationState.None:
                    m_threadCloseAnimation = new Thread(Thread_CloseAnimationFunc);
                    m_threadCloseAnimation.Start();
                    e.Cancel = true;
                    break;
                case _CloseAnimationState.BeginAnimation:
                    e.Cancel = true;
                    break;
                case _CloseAnimationState.EndAnimation:
                    m_closeAnimationState = _CloseAnimationState.ReadyToEnd;
                    e.Cancel = true;
                    break;
            }

            if (e.Cancel)
                return;
            UpdateLog.WriteLog(true, "Window_Closing() 1", UpdateServerResult.OK);
            // The close goes through only when neither state machine is still in progress, and
            // only then is the server's data cleared according to ClearTemp.
            if ((m_closeAnimationState == _CloseAnimationState.None) || (m_closeAnimationState == _CloseAnimationState.ReadyToEnd))
            {
                if ((m_closeAbortState == _CloseAbortState.None) || (m_closeAbortState == _CloseAbortState.ReadyToEnd))
                {
                    if (this.ClearTemp == true)
                    {
                        UpdateCore.GetInstance().GetServer().Clear();
                    }
                    return;
                }
            }
            UpdateLog.WriteLog(true, "Window_Closing() 2", UpdateServerResult.OK);
            // Reached while the abort state is still WaitSign, that is, while the server keeps
            // running, so the window stays open.
            e.Cancel = true;
        }

        void idleTimer_Tick(object sender, EventArgs e)
        {
            // A timer tick goes through the same staged closing as any other close request.
            Close();
        }

        // -- Page Events -------------------------------------------

        // PageData Phase안에서 Ended 이벤트가 발생하면 이 
        // 함수로 분기되어 들어오게 된다
        // sender에는 이벤트가 발생한 PageData의 데이터 타입이, 
        // e에는 이벤트 타입, 구동 버튼의 제어나 다음 Phase의 index를 포함한
        // PageData에서 발생된 이벤트의 종류와 내용이 들어있다
        void PageEvent_Ended(object sender, PageEventArgs e)
        {
            // Events from senders that are not PhaseData are ignored, and the default case drops
            // any state that is not listed below.
            if ((sender is PhaseData) == false)
                return;

            switch (e.State)
            {
                default:
                    return;
                case PageEventArgs.States.NextPage:
                    // A NextPage event from the End phase closes the window instead of looking up
                    // a successor.
                    if (((PhaseData)(sender)).GetPhase() != PagePhase.End)
                    {
                        NextPage(sender);
                    }
                    else
                    {
                        this.Close();
                    }

                    break;
                case PageEventArgs.States.Complete:
                    this.ClearTemp = true;
                    SetEndPage(e);
                    break;
                case PageEventArgs.States.NoCompleteFileDownload:
                    // Keeps the temporary data and flags a retry, so button ID 4 on the end page
                    // resumes through the continue page.
                    this.ClearTemp = false;
                    TraceUtil.OutLine("Status : NoCompleteFileDownload in MainWindow");
                    m_onRequestRetryAbort = true;
                    SetEndPage(e);
                    break;
                case PageEventArgs.States.Error:
                    TraceUtil.OutLine("Status : Error in MainWindow");
                    this.ClearTemp = false;
                    // Errors are routed by the phase currently shown, not by the sender of the
                    // event.
                    switch (m_currentPhaseData.GetPhase())
                    {
                        case PagePhase.DoUpdate:
                            
                            TraceUtil.OutLine("Status : on DoUpdate in MainWindow");
                            // During DoUpdate, network-type failures are rewritten into the
                            // NoCompleteFileDownload state before the end page is built, keeping
                            // the downloads and allowing a resume. Any other error clears the
                            // temporary data, shows a message chosen by the result, and moves to
                            // the rollback page.
                            if ((e.Result == UpdateServerResult.Error_Cannot_Connect_Network) ||
                                (e.Result == UpdateServerResult.Error_NetFail) ||
                                (e.Result == UpdateServerResult.Error_NetFileDown) ||
                                (e.Result == UpdateServerResult.Error_AutoUpdate_Abort))
                            {
                                TraceUtil.OutLine("Status : Network Error on DoUpdate in MainWindow");
                                this.ClearTemp = false;
                                e.State = PageEventArgs.States.NoCompleteFileDownload;
                                m_onRequestRetryAbort = true;
                                SetEndPage(e);
                            }
                            else
                            {
                                TraceUtil.OutLine("Status : Other Error {0} on DoUpdate in MainWindow", e.Result);
                                this.ClearTemp = true;
                                if (e.Result == UpdateServerResult.Error_No_Exit_Update_Target)
                                {
                                    TalretecMsgBox.Show(Properties.Resources.ResStr_Message_NoExitUpdateTarget, DialogBoxType.DlgOK);
                                }
                                else if (e.Result == UpdateServerResult.Error_Excute_IExplore)
                                {
                                    TalretecMsgBox.Show(Properties.Resources.ResStr_Error_Excute_IExplore,
                                        DialogBoxType.DlgOK);
                                }
                                else
                                {
                                    TalretecMsgBox.Show(
                                    Properties.Resources.Str_PageMessage_Error,
                                    DialogBoxType.DlgOK);
                                }
                                SetPage(m_phaseRollback);
                            }
                            break;
                        case PagePhase.Rollback:
                            // Errors during rollback only show a message for two specific results.
                            // The page does not change and ClearTemp stays false.
                            if (e.Result == UpdateServerResult.Error_No_Exit_Update_Target)
                            {
                                TalretecMsgBox.Show(Properties.Resources.ResStr_Message_NoExitUpdateTarget, DialogBoxType.DlgOK);
                            }
                            else if (e.Result == UpdateServerResult.Error_Excute_IExplore)
                            {
                                TalretecMsgBox.Show(Properties.Resources.ResStr_Error_Excute_IExplore,
                                    DialogBoxType.DlgOK);
                            }
                            break;
                        case PagePhase.IsContinue:
                            TraceUtil.OutLine("Status : on IsCOntinue in MainWindow");
                            // Only these two network results during IsContinue flag a retry. The
                            // end page is shown either way.
                            if ((e.Result == UpdateServerResult.Error_Cannot_Connect_Network) ||
                                (e.Result == UpdateServerResult.Error_NetFileDown))
                            {
                                TraceUtil.OutLine("Status : Network Error on IsCOntinue in MainWindow");
                                m_onRequestRetryAbort = true;
                            }
                            else
                            {
                                TraceUtil.OutLine("Status : Other Error on IsCOntinue in MainWindow");
                            }
                            SetEndPage(e);
                            break;
                        default:
                            SetEndPage(e);
                            break;
                    }
                    break;
                case PageEventArgs.States.Delay:
                    SetEndPage(e);
                    break;
                case PageEventArgs.States.NoUpdate:
                    SetEndPage(e);
                    break;
                case PageEventArgs.States.Continue:
                    // Goes straight to DoUpdate without asking GetNextPhase.
                    SetPage(m_phaseDoUpdate);
                    break;
                case PageEventArgs.States.UserCancel:
                    // After Rollback_Check, a cancel clears the server and restarts at the check
                    // page as a normal run. After Rollback_Stop, a cancel shows the end page with
                    // the temporary data marked for clearing.
                    if (m_runType == RunType.Rollback_Check)
                    {
                        m_runType = RunType.Normal;
                        UpdateCore.GetInstance().GetServer().Clear();
                        SetPage(m_phaseCheck);
                    }
                    else if (m_runType == RunType.Rollback_Stop)
                    {
                        m_runType = RunType.Normal;
                        this.ClearTemp = true;      // abort or error
                        SetEndPage(e);
                    }
                    else
                    {
                        if (m_currentPhaseData == sender)
                        {
                            // A cancel right after the IsContinue phase returns to the check page.
                            // A cancel elsewhere shows the end page.
                            if (m_prevPhaseData != null &&
                                m_prevPhaseData.GetPhase() == PagePhase.IsContinue)
                            {
                                //  User cancel while nobody using server
                                SetPage(m_phaseCheck);
                            }
                            else
                            {
                                SetEndPage(e);
                            }
                        }
                        else
                        {
                            // User가 취소했는데 다음 phase로 넘어감... 
                            // 혹시 cancel overlap 문제는 없는 지...
                            SetEndPage(e);
                        }
                    }
                    break;
                case PageEventArgs.States.Abort:
                    // A user-initiated abort clears the temporary data on exit, while an
                    // engine-initiated abort keeps it.
                    if (e.UserEvent == true)
                        this.ClearTemp = true;
                    else 
                        this.ClearTemp = false;

                    // While Window_Closing is waiting for the server to stop, the abort only marks
                    // the window ready to end. No page change follows, and the next close request
                    // goes straight through.
                    if (m_closeAbortState == _CloseAbortState.WaitSign)
                    {
                        m_closeAbortState = _CloseAbortState.ReadyToEnd;
                        break;
                    }
                    if (e.NoReport)
                    {
                        m_phaseEnd.Enable = false;
                    }
                    // An abort during IsContinue or DoUpdate leads to the rollback page. Aborts in
                    // any other phase show the end page.
                    switch (m_currentPhaseData.GetPhase())
                    {
                        case PagePhase.IsContinue:
                            SetPage(m_phaseRollback);
                            break;
                        case PagePhase.DoUpdate:
                            SetPage(m_phaseRollback);
                            break;
                        default:
                            SetEndPage(e);
                            break;
                    }
                    break;
                case PageEventArgs.States.Download:
                    SetEndPage(e);
                    break;
                case PageEventArgs.States.Terminate:
                    // Forcing ReadyToEnd makes Window_Closing skip the phase veto and the close
                    // animation.
                    m_closeAbortState = _CloseAbortState.ReadyToEnd;
                    this.Close();
                    break;

                case PageEventArgs.States.SelfUpdate:
                    // In forced mode the dialog offers only Yes, and any other result leaves the
                    // current page as it is. In optional mode, No shows the end page and any other
                    // result proceeds. Proceeding starts the self-update, keeps the temporary data
                    // and closes immediately.
                    if (UpdateMain.m_IsForceUpdate == true)
                    {
                        DialogBoxResult ret1 = TalretecMsgBox.Show(
                                           Properties.Resources.String2,
                                           DialogBoxType.DlgYes);
                        if (ret1 != DialogBoxResult.ButtonYes)
                            break;                   

                        m_phaseCheck.SelfUpdate(false);

                        m_closeAbortState = _CloseAbortState.ReadyToEnd;
                        this.ClearTemp = false;
                        this.Close();

                        break;
                    }
                    else
                    {
                        DialogBoxResult ret2 = TalretecMsgBox.Show(Properties.Resources.String2, DialogBoxType.DlgYesNo);
                        if (ret2 == DialogBoxResult.ButtonNo)
                        {
                            SetEndPage(e);
                            break;
                        }

                        m_phaseCheck.SelfUpdate(false);

                        m_closeAbortState = _CloseAbortState.ReadyToEnd;
                        this.ClearTemp = false;
                        this.Close();

                        break;
                    }


                   
                case PageEventArgs.States.OnlySelfUpdate:
                    // Same flow as SelfUpdate, but the self-update call is passed true.
                    if (UpdateMain.m_IsForceUpdate == true)
                    {
                        DialogBoxResult ret1 = TalretecMsgBox.Show(
                                           Properties.Resources.String2,
                                           DialogBoxType.DlgYes);
                        if (ret1 != DialogBoxResult.ButtonYes)
                            break;

                        m_phaseCheck.SelfUpdate(true);

                        m_closeAbortState = _CloseAbortState.ReadyToEnd;
                        this.ClearTemp = false;
                        this.Close();

                        break;
                    }

                    else
                    {
                        DialogBoxResult ret1m = TalretecMsgBox.Show(Properties.Resources.String2,
                                            DialogBoxType.DlgYesNo);
                        if (ret1m == DialogBoxResult.ButtonNo)
                        {
                            SetEndPage(e);
                            break;
                        }

                        m_phaseCheck.SelfUpdate(true);

                        m_closeAbortState = _CloseAbortState.ReadyToEnd;
                        this.ClearTemp = false;
                        this.Close();

                        break;
                    }


                case PageEventArgs.States.ProductAuth:					
                    DialogBoxResult ret = TalretecMsgBox.Show(
                        Properties.Resources.Str_PageMessage_ProductAuthCancel,
                        DialogBoxType.DlgYesNo);
                    // Declining resets PhaseBegin's static duplicate-click flag so the action can
                    // be triggered again. Accepting starts the auth step and closes immediately,
                    // keeping the temporary data.
                    if(ret == DialogBoxResult.ButtonNo)
                    {
                        PhaseBegin.m_checkDuplicateClick = false;
                        SetEndPage(e);
                        break;
                    }
					
                    m_phaseBegin.NetfficeAuth(true);
                    m_closeAbortState = _CloseAbortState.ReadyToEnd;
                    this.ClearTemp = false;
                    this.Close();
                    break;

                case PageEventArgs.States.LightSize:
                    DialogBoxResult ret2l =  TalretecMsgBox.Show(
                        Properties.Resources.Str_PageMessage_LightSizeProductAuthCancel,
                        DialogBoxType.DlgPurchase);
                    // Only the Yes result opens the purchase page through the shell URL handler.
                    // Either way the duplicate-click flag is reset and the end page is shown.
                    if (ret2l == DialogBoxResult.ButtonYes)
                    {
                        System.Diagnostics.Process.Start("rundll32.exe", "url.dll,FileProtocolHandler http://www.office-suite.example");
                    }
                    PhaseBegin.m_checkDuplicateClick = false;
                    SetEndPage(e);
                    break;

                case PageEventArgs.States.Rollback:
                    // A Rollback event needs no action from the window.
                    break;
            }
        }

        // PageData의 Phase를 m_currentPhaseData의 상태에 따라 규칙에 들어맞게 
        // 순서에 의해 PageData를 다음 Phase 데이터로 변경한다
        private void NextPage(object currentPage)
        {
            // The successor is derived from m_currentPhaseData, not from the page passed in.
            PhaseData currentPhase = this.m_currentPhaseData;
            PhaseData nextPhase = GetNextPhase(currentPhase);

            SetPage(nextPhase);

        }

        // 현재의 상태에 따라서 다음 상태가 어떤 상태가 될 것인가를 
        // 결정해주는 함수
        private PhaseData GetNextPhase(PhaseData current)
        {
            // Example chain: Check, then Begin, then Select, then DoUpdate, then End through the
            // default case. Begin returns to Check once a no-update result has been seen, and
            // Rollback leads to End. End maps to null, which Function_OpenSlide treats as the end
            // of the chain and closes the window.
            if (current == null)
                return m_phaseCheck;

            PhaseData result = null;

            switch (current.GetPhase())
            {
                case PagePhase.Null: result = m_phaseCheck; break;
                case PagePhase.IsContinue: result = m_phaseCheck; break;
                case PagePhase.Check: result = m_phaseBegin; break;
                case PagePhase.Begin: 
                    // Check에 No update가 있을 시 Check로 돌아감
                    if(m_No_Update && current.GetPhase() == PagePhase.Begin)
                    {
                        result = m_phaseCheck; 
                    }

                    else
                    {
                        result = m_phaseSelect; 
                    }
                    
                    break;
                case PagePhase.Select: result = m_phaseDoUpdate; break;
                case PagePhase.Rollback: result = m_phaseEnd; break;
                case PagePhase.End: result = null; break;
                default: result = m_phaseEnd; break;
            }

            return result;
        }

        // PageData를 다음 일련의 처리를 위해 바꿔주는 함수

        void Handle_SetPageComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Used only in intranet mode. It hides Yes and No and replays a Yes click with that
            // button's own ID, so the click goes through the usual routing of IDs 4 and 512 or on
            // to the phase.
            MainPage.ButtonYes.Visibility = Visibility.Hidden;
            MainPage.ButtonNo.Visibility = Visibility.Hidden;
            MainPage_OnClickEvent(MainPage.ButtonYes, MainPage.ButtonYes.ButtonID);
        }

        private void SetPage(PhaseData phaseData)
        {
            // Returns immediately. The switch happens on a background worker, so
            // m_currentPhaseData is still the old phase right after this call, and each call
            // starts its own worker.
            UpdateLog.WriteLog(true, String.Format("SetPage(): phaseData: {0}", phaseData.ToString()), UpdateServerResult.OK);

           BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(Thread_SetPageFunc);

            if (m_intranetAutoUpdate)
            {
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Handle_SetPageComplete);
            }
            worker.RunWorkerAsync(phaseData);
        }

        private void SetEndPage(PageEventArgs e)
        {
            // The end page's message is set before the switch. A minimized window also flashes its
            // taskbar entry so the result is noticed.
            m_phaseEnd.SetMessage(e);
            SetPage(m_phaseEnd);

            // 윈도우 타이틀에 Flashing	
            if (this.WindowState == WindowState.Minimized)
            {
                IntPtr windowInstance = new WindowInteropHelper(this).Handle;
                HwndSource hwndSource = HwndSource.FromHwnd(windowInstance);
                LoadDllBase.FlashWindow(hwndSource.Handle, 1);
            }
        }

        /// <summary>
        /// The same delegate type serves both the close and the open slide. Callers always pass 0.
        /// </summary>
        public delegate void InvokeCloseSlide(int temparg);

        // delegate that invoking function_slide directly
        void Thread_SetPageFunc(object sender, DoWorkEventArgs e)
        {
            UpdateLog.WriteLog(true, "Thread_SetPageFunc()", UpdateServerResult.OK);
            PhaseData phaseData = (PhaseData)e.Argument;
            UpdateLog.WriteLog(true, String.Format("Thread_SetPageFunc(): phaseData: {0}", phaseData.ToString()), UpdateServerResult.OK);

            // Dispatcher.Invoke runs the slide synchronously on the UI thread, but the storyboard
            // finishes later. WaitAny holds this worker until a completion handler sets the event.
            // The order is: close the old phase, swap the previous and current fields, then open
            // the new phase.
            if (m_currentPhaseData != null)
            {
                this.m_aniCompleteEvent[0].Reset();
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new InvokeCloseSlide(Function_CloseSlide), 0);
                WaitHandle.WaitAny(m_aniCompleteEvent);
            }

            m_prevPhaseData = m_currentPhaseData;
            m_currentPhaseData = phaseData;

            this.m_aniCompleteEvent[0].Reset();
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new InvokeCloseSlide(Function_OpenSlide), 0);
            WaitHandle.WaitAny(m_aniCompleteEvent);
        }

        #region PageData open/close animation

        public void Function_OpenSlide(int temparg)
        {
            UpdateLog.WriteLog(true, String.Format("Function_OpenSlide(): m_currentPhaseData: {0}", m_currentPhaseData.ToString()), UpdateServerResult.OK);
            // A phase whose Initialize returns false is skipped in favor of its successor. For
            // example, if Select fails to initialize, DoUpdate is tried next and then End. If the
            // chain runs out, the current phase becomes null.
            while (m_currentPhaseData.Initialize() == false)
            {
                m_currentPhaseData = GetNextPhase(m_currentPhaseData);
                if (m_currentPhaseData == null)
                    break;
                UpdateLog.WriteLog(true, String.Format("Function_OpenSlide(): m_currentPhaseData: {0}", m_currentPhaseData.ToString()), UpdateServerResult.OK);
            }

            OpenPhaseUISlide();
        }

        // UI부분 Header만
        private void OpenPhaseUISlide()
        {

            // The event is set first so the blocked worker is released before the window starts
            // closing.
            if (m_currentPhaseData == null)
            {
                UpdateLog.WriteLog(true, "OpenPhaseUISlide(): m_currentPhaseData: null", UpdateServerResult.OK);
                this.m_aniCompleteEvent[0].Set();
                this.Close();
                return;
            }

            UpdateLog.WriteLog(true, String.Format("OpenPhaseUISlide(): m_currentPhaseData: {0}", m_currentPhaseData.ToString()), UpdateServerResult.OK);
            UIElement uiElement = m_currentPhaseData.GetUiElement();

            // A phase without its own UI element starts immediately, with no slide animation.
            if(uiElement == null)
            {
                this.MainPage.Initialize(m_currentPhaseData);
                m_currentPhaseData.Begin();
                this.m_aniCompleteEvent[0].Set();
                return;
            }
            else
            {
                PhaseUIPlacement.Children.Add(uiElement);
            }

            // A fresh element has no DesiredSize until it is measured. Measuring with infinite
            // space gives its natural size, which then sets the grid size and the animation
            // target.
            if ((uiElement.DesiredSize.Width == 0) || (uiElement.DesiredSize.Height == 0))
            {
                // uiElement.DesiredSize.Width / uiElement.DesiredSize.Height -> Measure를 통해 계산해야 한다
                uiElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            this.PhaseGrid.Width = uiElement.DesiredSize.Width;
            this.PhaseGrid.Height = uiElement.DesiredSize.Height;

            Storyboard aStory = this.FindResource("OpenSlideStory") as Storyboard;
            // Every DoubleAnimation in the open storyboard targets the element's width, so the
            // slide opens exactly to that width.
            foreach (Object obj in aStory.Children)
            {
                if (obj.GetType() == typeof(DoubleAnimation))
                {
                    DoubleAnimation animation = (DoubleAnimation)obj;
                    animation.To = uiElement.DesiredSize.Width;
                }
            }
            // Removing the handler before adding it keeps exactly one Completed subscription on
            // the shared storyboard resource across repeated page opens.
            aStory.Completed -= new EventHandler(openSlideStory_Completed);
            aStory.Completed += new EventHandler(openSlideStory_Completed);
            aStory.Begin(this);
        }

        // UI부분 Header만
        private void openSlideStory_Completed(object sender, EventArgs e)
        {
            UpdateLog.WriteLog(true, "openSlideStory_Completed()", UpdateServerResult.OK);
            // The phase only begins after its slide has finished, and the waiting worker is
            // released last.
            this.MainPage.Initialize(m_currentPhaseData);
            m_currentPhaseData.Begin();
            this.m_aniCompleteEvent[0].Set();
        }

        public void Function_CloseSlide(int temparg)
        {
            UpdateLog.WriteLog(true, String.Format("Function_CloseSlide(): m_currentPhaseData: {0}", m_currentPhaseData.ToString()), UpdateServerResult.OK);
            // End runs before the slide starts. Finalize runs as soon as the close storyboard has
            // been started, before it completes.
            m_currentPhaseData.End();
            this.ClosePhaseUISlide();
            m_currentPhaseData.Finalize();
        }

        void ClosePhaseUISlide()
        {
            UpdateLog.WriteLog(true, "ClosePhaseUISlide()", UpdateServerResult.OK);
            // Phases without a UI element leave the placement empty, so there is nothing to
            // animate and the waiter is released at once.
            if (this.PhaseUIPlacement.Children.Count == 0)
            {
                this.m_aniCompleteEvent[0].Set();
                return;
            }

            Storyboard aStory = this.FindResource("CloseSlideStory") as Storyboard;
            if (aStory != null)
            {
                aStory.Completed -= new EventHandler(closeSlideStory_Completed);
                aStory.Completed += new EventHandler(closeSlideStory_Completed);
                aStory.Begin(this);
            }
        }

        void closeSlideStory_Completed(object sender, EventArgs e)
        {
            UpdateLog.WriteLog(true, "closeSlideStory_Completed()", UpdateServerResult.OK);
            // Resets the grid width and removes the old phase UI, then releases the thread waiting
            // in Thread_SetPageFunc or Thread_CloseAnimationFunc.
            this.PhaseGrid.Width = 0;

            this.PhaseUIPlacement.Children.Clear();
            this.m_aniCompleteEvent[0].Set();
        }
        #endregion
    }
}
