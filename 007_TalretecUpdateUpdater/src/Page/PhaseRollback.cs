/*
 * Runs the update server's rollback on a worker thread, and the window cannot be closed in the
 * meantime. Initialize must be called before Begin, because Begin starts the thread that
 * Initialize creates. The worker reports the two missing-configuration results as an Error end
 * event on the UI thread. Engine notifications are mapped the same way, and every other result
 * ends the page as UserCancel.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Talretec.Update.Control;
using Talretec.Update.Updater.Properties;

namespace Talretec.Update.Updater.Page
{
    /*************************************************************************
     * PhaseRollback
     * UI Page
     ************************************************************************/
    class PhaseRollback : PhaseData
    {
        PhaseDoUpdatePage   m_ui        = null;
        Thread              m_thread    = null;

        private delegate void ThreadCall(UpdateControlEventArgs e);

        //---------------------------------------------------------------
        public PhaseRollback()
        {
        }

        public override PagePhase GetPhase()
        {
            return PagePhase.Rollback;
        }

        public override int GetVisibleButton()
        {
            return 0;
        }

        public override string GetMessageHead()
        {
            return Resources.Str_PageMessage_Rollback;
        }

        public override bool Initialize()
        {
            m_thread = new Thread(Thread_Rollback);

            return true;
        }

        public override void Begin()
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering PhaseRollback.Begin()");
            // A thread that is already running is left alone. Starting a thread that has already
            // finished throws, so a second run needs a new thread from Initialize.
            if (m_thread.IsAlive) 
            {
				return;
            }
            m_thread.Start();
        }

        public override bool IsApproveClose()
        {
            // Closing the window is refused for the whole rollback.
            return false;
        }

        //------------------------------------------------------------------
        // Thread
        private void Thread_Rollback()
        {
            bool complete = false;
            // Every branch sets complete, so DoRollback runs exactly once per thread.
            while (!complete)
            {
                UpdateServerResult resultCode = UpdateCore.GetInstance().GetServer().DoRollback();

                switch (resultCode)
                {
                    case UpdateServerResult.NOT_FOUND_CUR_OS:
                    case UpdateServerResult.NOT_FOUND_LOCAL_CONFIG:
                        complete = true;
                        // The event is raised through the application dispatcher, so the page
                        // event runs on the UI thread rather than on this worker. Invoke makes the
                        // worker wait until it has run.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new ThreadStart(() => RaiseEvent_Ended(this, PageEventArgs.States.Error, "", resultCode)));
                        break;
                    default:
                        complete = true;
                        break;
                }
            }
        }

        //------------------------------------------------------------------
        // Event handler

        public override void HandlingEngineNotify(Dispatcher dispatcher, UpdateControlEventArgs e)
        {
            ThreadCall thread = new ThreadCall(EngineNotifyResult);
            dispatcher.Invoke(DispatcherPriority.Normal, thread, e);
        }

        public override UIElement GetUiElement()
        {
            return m_ui;
        }

        /// <summary>
        /// Switches on the result code rather than the state. Only the two missing-configuration
        /// results are errors; anything else, a successful result included, ends the phase as
        /// UserCancel.
        /// </summary>
        private void EngineNotifyResult(UpdateControlEventArgs e)
        {
            switch (e.Result)
            {
            case UpdateServerResult.NOT_FOUND_CUR_OS:
                RaiseEvent_Ended(this, PageEventArgs.States.Error, "", e.Result);
                break;

            case UpdateServerResult.NOT_FOUND_LOCAL_CONFIG:
                RaiseEvent_Ended(this, PageEventArgs.States.Error, "", e.Result);
                break;
            default:
                RaiseEvent_Ended(this, PageEventArgs.States.UserCancel);
                break;
            }
        }
    }
}
