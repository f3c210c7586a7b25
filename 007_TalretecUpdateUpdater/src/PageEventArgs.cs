/*
 * Carries the outcome of an update page step: a state from the States list plus a message, flags
 * and a server result, all as settable properties. The constructor fills in defaults, so callers
 * set only what differs.
 */
namespace Talretec.Update.Updater
{
    // State: Abort, Rollback, Complete
    // Terminate: forced termination
    public class PageEventArgs
    {
        /// <summary>
        /// State is not set here, so a new instance reports States.None, the enum's first member
        /// with value 0. Message starts empty rather than null.
        /// </summary>
        public PageEventArgs()
        {
            Message = string.Empty;
            Terminate = false;
            NoReport = false;
            UserEvent = false;
            Result = Talretec.Update.Control.UpdateServerResult.OK;
        }
        public PageEventArgs.States State
        {
            get;
            set;
        }
        public string Message
        {
            get;
            set;
        }
        public bool Terminate
        {
            get;
            set;
        }
        public bool NoReport
        {
            get;
            set;
        }
        public bool UserEvent
        {
            get;
            set;
        }
        public Talretec.Update.Control.UpdateServerResult Result
        {
            get;
            set;
        }
        public enum States
        {
            None,
            Progress,
            Abort,
            Error,
            Rollback,
            NextPage,
            Complete,
            NoUpdate,
            Continue,
            UserCancel,
            Terminate,
            Download,
            SelfUpdate,
            OnlySelfUpdate,
            Delay,
            NoCompleteFileDownload,
            ProductAuth,
            LightSize,
        }
    }
}
