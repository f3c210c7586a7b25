/*
 * Specializes the control event object for scroll controls by holding back Change notifications
 * raised while the thumb is dragged. initializeEvents hooks a container's Scroll event and, for
 * ScrollBar, records the scroll type from both inner bars before the base attaches its own
 * handlers. OnEvent_Change checks the last recorded type and either forwards the change or marks
 * it pending; RecordScrollType delivers the pending change at EndScroll.
 */
using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TalretecVBA;

namespace FensaFen
{
    public class WScrollEvent : WUIControlEvent
    {
        /// <summary>
        /// Latest type reported by either inner bar. It keeps that value between scrolls, so after
        /// EndScroll later changes pass straight through.
        /// </summary>
        private ScrollEventType m_ScrollEventType;



        public unsafe WScrollEvent(ITalretecVBADispatch* pDispatch, WControl* pControl)
            : base(pDispatch, pControl)
        {

        }

        private void ReleaseResources()
        {

        }

        private bool m_ChangePending;

        // The inner bars raise Scroll before they take the new value; a Change held back while the
        // thumb moves is reported once when the scroll ends.
        private void RecordScrollType(System.Object sender, ScrollEventArgs e)
        {
            m_ScrollEventType = e.Type;
            if (e.Type == ScrollEventType.EndScroll && m_ChangePending)
            {
                m_ChangePending = false;
                base.OnEvent_Change(sender, e);
            }
        }

        public override void initializeEvents(Object pObject)
        {
            ContainerControl pContainerControl = pObject as ContainerControl;
            if (pContainerControl != null)
            {
                pContainerControl.Scroll += OnEvent_Scroll;
            }
            ScrollBar pScrollBar = pObject as ScrollBar;
            if (pScrollBar != null)
            {
                pScrollBar.VScrollBar.Scroll += RecordScrollType;
                pScrollBar.HScrollBar.Scroll += RecordScrollType;
            }

            base.initializeEvents(pObject);
        }

        /// <summary>
        /// Under ThumbPosition or ThumbTrack, any number of changes collapse into one flag, so a
        /// whole drag yields a single Change at EndScroll.
        /// </summary>
        public override void OnEvent_Change(System.Object sender, System.EventArgs e)
        {
            switch (m_ScrollEventType)
            {
                case ScrollEventType.ThumbPosition:
                case ScrollEventType.ThumbTrack:
                    m_ChangePending = true;
                    break;

                default:
                    base.OnEvent_Change(sender, e);
                    break;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // An explicit dispose runs the local release step, and the finally block runs base
            // disposal even if that step throws.
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }
            try
            {
                this.ReleaseResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }
    }


}
