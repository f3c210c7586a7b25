/*
 * Handles the page that asks whether to resume an interrupted update. On a click it asks the
 * update server whether resuming is possible and shows an error box for the missing-data results.
 * On OK it ends the page as Continue or Abort, depending on the button. Engine errors that arrive
 * while the page is shown end it with an Error state, after being passed to the UI thread.
 */
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Talretec.Update.Control;
using Talretec.Update.Updater.Properties;

namespace Talretec.Update.Updater.Page
{
    /*************************************************************************
     * PhaseContinue
     * UI Page
     ************************************************************************/
    class PhaseContinue : PhaseData
    {
        /// <summary>
        /// Set while a click is processed, so a second click during the server check or the message
        /// box is ignored. Every path clears it again before returning.
        /// </summary>
        private bool m_checkDuplicateClick = false;
        private bool m_threadEventRaise_NoAbort = false;

        public override PagePhase GetPhase()
        {
            return PagePhase.IsContinue;
        }

        public override int GetVisibleButton()
        {
            return 257;
        }

        public override string GetMessageHead()
        {
            return Resources.Str_Question_ContinueUpdate;
        }

        //------------------------------------------------------------------

        private delegate void ThreadCall(UpdateControlEventArgs e);
        private void EngineNotifyResult(UpdateControlEventArgs e)
        {
            switch (e.State)
            {
            case UpdateControlEventArgs.States.Error:
                m_threadEventRaise_NoAbort = true;
                RaiseEvent_Ended(this, PageEventArgs.States.Error,
                    PageUtil.ErrorCodeToMessage(e.Result), e.Result);
                break;
            }
        }
        /// <summary>
        /// Dispatcher.Invoke runs EngineNotifyResult synchronously on the dispatcher's thread, so
        /// the notifying caller waits until the page event has been raised.
        /// </summary>
        public override void HandlingEngineNotify(Dispatcher dispatcher, UpdateControlEventArgs e)
        {
            ThreadCall thread = new ThreadCall(EngineNotifyResult);
            dispatcher.Invoke(DispatcherPriority.Normal, thread, e);
        }

        public override void OnClickButton(int clickBtnID)
        {
            if (m_checkDuplicateClick)
            {
                return;
            }
            m_checkDuplicateClick = true;

            UpdateMain main = UpdateCore.GetInstance().GetServer();
            UpdateServerResult resultcode = main.IsResumeDoUpdate();
            TraceUtil.OutLine("return ({0}) from main.IsResumeDoUpdate()", resultcode);

            // These four results mean the saved update data cannot be used. The user sees the
            // message and stays on this page to choose again. Results other than these and OK
            // raise no event at all.
            if (resultcode == UpdateServerResult.NOT_FOUND_CUR_OS ||
                resultcode == UpdateServerResult.NOT_FOUND_LOCAL_CONFIG ||
                resultcode == UpdateServerResult.NOT_FOUND_DIR_DOWNLOADPACK ||
                resultcode == UpdateServerResult.NOT_FOUND_DOWNLOADCONF)
            {
                TalretecMsgBox.Show(PageUtil.ErrorCodeToMessage(resultcode));
                m_checkDuplicateClick = false;

            }
            else if (resultcode == UpdateServerResult.OK)
            {
                // Only button ID 1 continues. Any other ID first clears the server's state and
                // then ends the page as Abort.
                if (clickBtnID == 1)
                {
                    RaiseEvent_Ended(this, PageEventArgs.States.Continue);
                }
                else
                {
                    UpdateCore.GetInstance().GetServer().Clear();
                    RaiseEvent_Ended(this, PageEventArgs.States.Abort);
                }
            }
            m_checkDuplicateClick = false;
        }
    }
}
