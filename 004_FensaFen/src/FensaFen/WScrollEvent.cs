using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TalretecVBA;

namespace FensaFen
{
    public class WScrollEvent : WUIControlEvent
    {
        private ScrollEventType m_ScrollEventType;



        public unsafe WScrollEvent(ITalretecVBADispatch* pDispatch, WControl* pControl)
            : base(pDispatch, pControl)
        {

        }

        private void lby()
        {

        }

        public override void initializeEvents(Object pObject)
        {
            ContainerControl pContainerControl = pObject as ContainerControl;
            if (pContainerControl != null)
            {
                pContainerControl.Scroll += OnEvent_Scroll;
            }

            base.initializeEvents(pObject);
        }

        public override void OnEvent_Change(System.Object sender, System.EventArgs e)
        {
            switch (m_ScrollEventType)
            {
                case ScrollEventType.ThumbPosition:
                case ScrollEventType.ThumbTrack:
                    break;

                default:
                    base.OnEvent_Change(sender, e);
                    break;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (!A_0)
            {
                base.Dispose(false);
                return;
            }
            try
            {
                this.lby();
            }
            finally
            {
                base.Dispose(true);
            }
        }
    }


}
