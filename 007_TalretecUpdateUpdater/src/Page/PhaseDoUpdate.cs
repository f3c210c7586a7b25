/*
 * Runs the actual update on a worker thread and turns the update engine's notifications into page
 * progress, messages and end events. Begin starts RunUpdate on that thread, and
 * HandlingEngineNotify passes each notification to the UI thread. There EngineNotifyResult updates
 * the stage display in PhaseDoUpdatePage and the overall progress bar. An abort request, from the
 * button or from closing the window, pauses the server with HoldUpdate and asks the user, then
 * either aborts or continues the update. Flags record whether the engine has reported a final
 * state and whether an abort was accepted, so the user is not asked again.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

using Talretec.Update.Control;
using Talretec.Update.Updater.Properties;

namespace Talretec.Update.Updater.Page
{
    /*************************************************************************
     * PhaseDoUpdate
     * 실제 업데이트를 수행하는 단계
     ************************************************************************/
    class PhaseDoUpdate : PhaseData
    {
        PhaseDoUpdatePage   m_ui        = null;
        Thread              m_thread    = null;

        /// <summary>
        /// Share of the overall bar that the current stage covers. Each Step notification sets it
        /// to 0.3, 0.6 or 0.1, and the three add up to 1.0.
        /// </summary>
        private double      m_totalProgressPercent;
        /// <summary>
        /// Static copy of the current stage's share, written alongside m_totalProgressPercent and
        /// therefore shared by every instance.
        /// </summary>
        public static double m_totalProgressPercent_Public;
        /// <summary>
        /// Overall percentage already completed before the current stage started: 0, 30 or 90.
        /// </summary>
        private double      m_totalProgressValue;

        /// <summary>
        /// Set once the engine has reported Abort, Error, Success or Terminate. After that, End no
        /// longer treats leaving the page as an abort request.
        /// </summary>
        private bool        m_threadEventRaise_NoAbort    = false;
        private bool        m_checkDuplicateClick         = false;
        /// <summary>
        /// Set after the user agreed to abort while closing the window. The next close request is
        /// then allowed, and the resulting Abort event carries NoReport.
        /// </summary>
        private bool        m_isApproveClose;
        /// <summary>
        /// Becomes true once the user confirms an abort. Later abort requests then return true at
        /// once without asking again.
        /// </summary>
        private bool        m_enbleAbort;

        public PhaseDoUpdate()
        {
            m_thread = new Thread(Thread_DoUpdate);
        }

        public override PagePhase GetPhase()
        {
            return PagePhase.DoUpdate;
        }

        public override int GetVisibleButton()
        {
            return 1024;
        }

        public override string GetMessageHead()
        {
            return Resources.Str_PageMessage_Update;
        }

        public override string GetMessageBody()
        {
            return Resources.Str_PageMessage_Update;
        }

        public override bool IsEnableProgressBar()
        {
            return true;
        }

        public override void Begin()
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering PhaseDoUpdate.Begin()");
            // A running update is never started twice. A Thread object can only be started once,
            // so a finished one is replaced before Start.
            if (m_thread.IsAlive) 
            {
				return;
            }

            if (m_thread.ThreadState != ThreadState.Unstarted)
                m_thread = new Thread(Thread_DoUpdate);

            try
            {
                m_thread.Start();
            }
            catch (Exception exc)
            {
                // A failing Start is only logged. The page stays up with no running update and
                // raises no end event from here.
                UpdateLog.WriteLog(true, String.Format("DEBUG: m_thread.ThreadState: {0}", m_thread.ThreadState.ToString()));
                UpdateLog.WriteLog(true, String.Format("DEBUG: Exception: {0}", exc.ToString()));
            }
        }

        public override void End()
        {
			// Leaving the page while the worker still runs, before the engine has reported a final
			// state, is treated as a user abort request.
			if(m_thread.IsAlive && m_threadEventRaise_NoAbort == false)
            {
				OnAbort(AbortType.User);
            }
        }

        /// <summary>
        /// 윈도우가 닫히기전에 한번 물어본다.
        /// </summary>
        public override bool IsApproveClose()
        {
            // The first close request never closes the window. It asks whether to abort and, if
            // the user agrees, sets approval so that a later call returns true. Once an abort is
            // confirmed and the engine has reported its end, it returns false without asking.
            if (m_isApproveClose)
            {
                return true;
            }

            if (m_enbleAbort == false || m_threadEventRaise_NoAbort == false)
            {
                // Blocks the abort button while the close question is open. The flag stays set
                // once the abort is accepted.
                m_checkDuplicateClick = true;
                if (OnAbort(AbortType.System))
                {
                    m_isApproveClose = true;
                }
                else
                {
                    m_checkDuplicateClick = false;
                }
            }

            return false;
        }

        public override void HandlingEngineNotify(Dispatcher dispatcher, UpdateControlEventArgs e)
        {
            ThreadCall thread = new ThreadCall(EngineNotifyResult);
            dispatcher.Invoke(DispatcherPriority.Normal, thread, e);
        }

        public override UIElement GetUiElement()
        {
            return MakePhaseUI();
        }

        public override void OnClickButton(int clickBtnID)
        {
            if (m_checkDuplicateClick)
            {
                return;
            }
            
            // 1024 matches the value GetVisibleButton returns. If the user declines, the button
            // works again; an accepted abort keeps further clicks ignored.
            if (clickBtnID == 1024)
            {//Abort
				m_checkDuplicateClick = true;
				if (OnAbort(AbortType.User) == false)
				{
					m_checkDuplicateClick = false;
				}
			}
        }

        //------------------------------------------------------------------

        private PhaseDoUpdatePage MakePhaseUI()
        {
            if (m_ui == null)
            {
                m_ui = new PhaseDoUpdatePage();
            }
            return m_ui;
        }

        private void Thread_DoUpdate()
        {
            TraceUtil.OutLine("Start Thread_DoUpdate()");

			// RunUpdate blocks this thread until the update ends. Progress and results reach the
			// page only through engine notifications.
			UpdateCore.GetInstance().GetServer().RunUpdate();

			TraceUtil.OutLine("after GetServer().RunUpdate() in Start Thread_DoUpdate()");
        }

        /// <summary>
        /// HoldUpdate pauses the server while the modal question is open. Yes aborts the update and
        /// records it, and No resumes with ContinueUpdate. Returns true when an abort is accepted
        /// now or was accepted earlier.
        /// </summary>
        private bool OnAbort(AbortType type)
        {
            if (m_enbleAbort)
            {
                return true;
            }

            UpdateCore.GetInstance().GetServer().HoldUpdate();
            
            DialogBoxResult dlgResult = DialogBoxResult.ButtonNo;
            // The close case and the button case differ only in the question text.
            if( type == AbortType.System)
            {
                dlgResult = TalretecMsgBox.Show(Resources.Str_AppExit, DialogBoxType.DlgYesNo);
            }
            else
            {
                dlgResult = TalretecMsgBox.Show(Resources.Str_Question_UpdateCancel, DialogBoxType.DlgYesNo);
            }
            if (dlgResult == DialogBoxResult.ButtonYes)
            {
                UpdateCore.GetInstance().GetServer().Abort();
                m_enbleAbort = true;
                return true;
            }
            else
            {
                UpdateCore.GetInstance().GetServer().ContinueUpdate();
            }
            return false;
        }

        /// <summary>
        /// Follows the same hold, ask, then abort-or-continue sequence as OnAbort, but the question
        /// tells the user the network connection was lost.
        /// </summary>
        private bool IsAbortRetry()
        {
            if (m_enbleAbort)
            {
                return true;
            }

            UpdateCore.GetInstance().GetServer().HoldUpdate();
            DialogBoxResult dlgResult = TalretecMsgBox.Show(Resources.ResStr_Error_DisconnectNetwork + "\n" + Resources.Str_Question_UpdateCancel, DialogBoxType.DlgYesNo);
            if (dlgResult == DialogBoxResult.ButtonYes)
            {//Cancel
                UpdateCore.GetInstance().GetServer().Abort();
                m_enbleAbort = true;
                return true;
            }
            else
            {
                UpdateCore.GetInstance().GetServer().ContinueUpdate();
            }
            return false;
        }

        //------------------------------------------------------------------
        // Event handler

        private delegate void ThreadCall(UpdateControlEventArgs e);
        private void EngineNotifyResult(UpdateControlEventArgs e)
        {
            switch (e.State)
            {
            case UpdateControlEventArgs.States.Abort:
                m_threadEventRaise_NoAbort = true;

                // An abort that started from closing the window ends with NoReport set. An abort
                // from the button passes only the user event.
                if (m_isApproveClose)
                {
                    PageEventArgs args = new PageEventArgs();
                    args.State = PageEventArgs.States.Abort;
                    args.NoReport = true;
                    args.UserEvent = e.UserEvent;

                    RaiseEvent_Ended(this, args);
                }
                else
                {
                    RaiseEvent_Ended(this, PageEventArgs.States.Abort, e.UserEvent);
                }
                break;

            case UpdateControlEventArgs.States.Download:
                RaiseEvent_Ended(this, PageEventArgs.States.Download);
                break;

            case UpdateControlEventArgs.States.Error:
                // A network disconnect shows a message box and ends the page as an incomplete
                // download. Any other error ends it with the message for its result code.
                if (e.Result == UpdateServerResult.Error_Dissconnect_Network)
                {
                    TalretecMsgBox.Show(Resources.Str_PageMessage_Error + "\n" + Resources.ResStr_Error_DisconnectNetwork,
                        DialogBoxType.DlgOK);

                    m_threadEventRaise_NoAbort = true;
                    RaiseEvent_Ended(this, PageEventArgs.States.NoCompleteFileDownload, "", e.Result);
                    break;
                }

                m_threadEventRaise_NoAbort = true;
                RaiseEvent_Ended(this, PageEventArgs.States.Error,
                    PageUtil.ErrorCodeToMessage(e.Result), e.Result);
                break;

            case UpdateControlEventArgs.States.Success:
                m_threadEventRaise_NoAbort = true;
                // CompleteStep fills all three stages to 100, so the display is full even if a
                // stage or progress report was skipped.
                m_ui.CompleteStep();
                RaiseEvent_Ended(this, PageEventArgs.States.Complete);
                break;

            case UpdateControlEventArgs.States.Terminate:
                m_threadEventRaise_NoAbort = true;
                m_ui.CompleteStep();
                RaiseEvent_Ended(this, PageEventArgs.States.Terminate);
                break;

            case UpdateControlEventArgs.States.Progress:
                {
                    double coreProgesss = 0.0;
                    // Progress arrives as a fraction from 0 to 1, either as a double or as text
                    // read by double.Parse with the current culture. A null value counts as 0.
                    if (e.Value != null)
                    {
                        if (e.Value.GetType() == typeof(double))
                        {
                            coreProgesss = (double)e.Value;
                        }
                        else
                        {
                            coreProgesss = double.Parse(e.Value.ToString());
                        }
                    }

                    m_ui.SetProgress(coreProgesss * 100.0);
                    // Overall progress is the stage's base plus its weighted share. For example,
                    // 0.5 during Apply gives 30 + 0.5 × 100 × 0.6 = 60, and 1.0 during Finalize
                    // reaches 90 + 10 = 100.
                    SetProgressValue(this, m_totalProgressValue + (coreProgesss * 100.0 * m_totalProgressPercent));
                }
                break;

            case UpdateControlEventArgs.States.Step:
                // Each stage sets its base and weight, so the bands 0–30, 30–90 and 90–100 fill
                // the overall bar in order. Apply and Finalize also move the stage display
                // forward.
                if (e.Value.GetType() == typeof(DoUpdateStep))
                {
                    DoUpdateStep step = (DoUpdateStep)e.Value;
                    switch (step)
                    {
                    case DoUpdateStep.Download:
                        m_totalProgressPercent = 0.3;
                        m_totalProgressPercent_Public = 0.3;
                        m_totalProgressValue = 0.0;
                        SetMessage(this, Resources.Str_PageMessage_Downloading);
                        break;

                    case DoUpdateStep.Apply:
                        m_totalProgressPercent = 0.6;
                        m_totalProgressPercent_Public = 0.6;
                        m_totalProgressValue = 30.0;
                        m_ui.NextStep();
                        SetMessage(this, Resources.Str_PageMessage_Applying);
                        break;

                    case DoUpdateStep.Finalize:
                        m_totalProgressPercent = 0.1;
                        m_totalProgressPercent_Public = 0.1;
                        m_totalProgressValue = 90.0;
                        m_ui.NextStep();
                        SetMessage(this, Resources.Str_PageMessage_Finalize);
                        break;
                    }
                }
                break;
            }
        }
    }
}
