/*
 * Holds the one update engine (UpdateMain) the pages share for the app's lifetime and hands each
 * engine notification on to the registered handler (Window1), on the thread that raised it; the
 * phases marshal to the UI thread themselves.
 */
using Talretec.Update.Control;

namespace Talretec.Update.Updater
{
    public interface IEngineNotify
    {
        void HandlingEngineNotify(UpdateControlEventArgs e);
    }

    public class UpdateCore
    {
        private static readonly UpdateCore m_instance = new UpdateCore();
        private readonly UpdateMain m_updateServer = new UpdateMain();
        private IEngineNotify m_engineNotify = null;

        private UpdateCore()
        {
            m_updateServer.Notify += new UpdateMain.Event_Notify(UpdateServer_Notify);
        }

        public static UpdateCore GetInstance()
        {
            return m_instance;
        }

        public void SetEngineNotifyHandler(IEngineNotify handler)
        {
            m_engineNotify = handler;
        }

        public UpdateMain GetServer()
        {
            return m_updateServer;
        }

        private void UpdateServer_Notify(UpdateControlEventArgs e)
        {
            IEngineNotify handler = m_engineNotify;
            if (handler != null)
            {
                handler.HandlingEngineNotify(e);
            }
        }
    }
}
