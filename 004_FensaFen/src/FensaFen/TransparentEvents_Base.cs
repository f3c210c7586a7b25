/*
 * Subclasses a control's window to turn WM_MOUSEACTIVATE and WM_PARENTNOTIFY into the
 * MouseActivate and ParentNotify callbacks, raised with the control as sender and set by derived
 * classes. AddControl and AddControls are empty hooks for those classes. WKeyEventArgs carries a
 * writable key code so handlers can replace a key.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FensaFen
{
    public class WTransparentEventsBase : NativeWindow, ITransparentEventsBaseCore, IDisposable
    {
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int WM_PARENTNOTIFY = 0x0210;

        protected Control m_pParent;
        protected EventHandler ParentNotify = null;
        protected EventHandler MouseActivate = null;

        /// <summary>
        /// Reading Handle creates the window if needed, so the subclass is attached at once; a null
        /// control leaves nothing attached and WndProc inactive.
        /// </summary>
        public WTransparentEventsBase(Control pPanent)
        {
            m_pParent = pPanent;

            if (m_pParent != null)
                AssignHandle(m_pParent.Handle);
        }

        private void DestroyDevWTransparentEventsBase()
        {
            MouseActivate = null;
            ParentNotify = null;

            m_pParent = null;
            ReleaseHandle();
        }

        public virtual void AddControl(Control pControl)
        {
        }

        public virtual void AddControls(params Control[] pControls)
        {
        }

        /// <summary>
        /// Callbacks run before default processing, which always continues through base.WndProc, so
        /// they cannot suppress the message.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m_pParent != null)
            {
                switch (m.Msg)
                {
                    case WM_MOUSEACTIVATE:
                        if (MouseActivate != null)
                            MouseActivate(m_pParent, new System.EventArgs());
                        break;

                    case WM_PARENTNOTIFY:
                        if (ParentNotify != null)
                            ParentNotify(m_pParent, new EventArgs());
                        break;
                    default:
                        break;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Only managed disposal clears the callbacks, drops the control and releases the subclass.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
                DestroyDevWTransparentEventsBase();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class WKeyEventArgs : KeyEventArgs
    {
        private Keys m_KeyCode;

        public WKeyEventArgs(Keys keyData)
            : base(keyData)
        {
            m_KeyCode = keyData;
        }

        /// <summary>
        /// Hides the base KeyCode with a settable one; the new value is seen only through a
        /// WKeyEventArgs reference, as OnEvent_PreProcessMessage uses when writing it back.
        /// </summary>
        public new Keys KeyCode
        {
            set { m_KeyCode = value; }
            get { return m_KeyCode; }
        }
    }
}
