/*
 * Extends the control sink with click, double-click, key, mouse and drag handlers, forwarding each
 * to shared dispatch helpers while an event listener is attached. Drag state lives in
 * m_DragDropAction and m_pDragEventArgs: DragOver records its latest arguments so a later
 * argument-less DragLeave can still report them. OnEvent_Paste marks a paste and replays clipboard
 * text as a drag and drop from the control. OnEvent_PreProcessMessage turns raw key messages into
 * KeyDown and KeyUp calls whose handlers may rewrite the key. The transparent-events helper is
 * created when events are wired and disposed with the sink.
 */
using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using TalretecVBA;

namespace FensaFen
{
    public class WUIControlEvent : WControlEvent
    {
        #region members
        private int m_DragDropAction;
        private bool m_CancelDoubleClick;
        private bool m_ChangeValue;

        private DragEventArgs m_pDragEventArgs;
        private MouseEventArgs m_pClickEventArgs;

        private ITransparentEvents m_pTransparentEvents;

        #endregion members

        #region Constructor And Destructor
        /// <summary>
        /// A failure while setting the fields disposes the object before the exception leaves the
        /// constructor.
        /// </summary>
        unsafe public WUIControlEvent(ITalretecVBADispatch* pDispatch, WControl* pWControl)
            : base(pDispatch, pWControl)
        {
            bool init = false;
            try
            {
                m_pTransparentEvents = null;
                m_CancelDoubleClick = false;
                init = true;
            }
            finally
            {
                if (init == false) Dispose(true);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The helper is disposed only when it implements IDisposable, then dropped either way, so
        /// a second call does nothing.
        /// </summary>
        private void DestroyWUIControlEvent()
        {
            if (m_pTransparentEvents != null)
            {
                IDisposable iDispose = m_pTransparentEvents as IDisposable;
                if (iDispose != null)
                    iDispose.Dispose();
                m_pTransparentEvents = null;
            }
        }

        /// <summary>
        /// Registers this sink's handlers first, then creates the transparent-events helper for the
        /// control, then lets WControlEvent and WEvent add theirs; each call adds another set of
        /// subscriptions.
        /// </summary>
        public override void initializeEvents(object pObject)
        {
            Control pControl = (Control)pObject;

            pControl.Click += new EventHandler(OnEvent_Click);
            pControl.DoubleClick += new EventHandler(OnEvent_DblClick);
            pControl.DragEnter += new DragEventHandler(OnEvent_DragEnter);
            pControl.DragLeave += new EventHandler(OnEvent_DragLeave);
            pControl.DragOver += new DragEventHandler(OnEvent_DragOver);
            pControl.DragDrop += new DragEventHandler(OnEvent_DragDrop);
            pControl.KeyDown += new KeyEventHandler(OnEvent_KeyDown);
            pControl.KeyPress += new KeyPressEventHandler(OnEvent_KeyPress);
            pControl.KeyUp += new KeyEventHandler(OnEvent_KeyUp);
            pControl.MouseDown += new MouseEventHandler(OnEvent_MouseDown);
            pControl.MouseMove += new MouseEventHandler(OnEvent_MouseMove);
            pControl.MouseUp += new MouseEventHandler(OnEvent_MouseUp);

            m_pTransparentEvents = new WTransparentEvents(pControl, this);

            base.initializeEvents(pObject);
        }

        #endregion

        #region Properties
        public ITransparentEvents TransparentEvent
        {
            get { return m_pTransparentEvents; }
        }

        public int dragDropAction
        {
            get { return m_DragDropAction; }
        }

        /// <summary>
        /// Set by the control on mouse-up before the click is raised, so click handling can see the
        /// button and position.
        /// </summary>
        public MouseEventArgs ClickEventArgs
        {
            set { m_pClickEventArgs = value; }
            get { return m_pClickEventArgs; }
        }

        public bool CancelDoubleClick
        {
            set { m_CancelDoubleClick = value; }
            get { return m_CancelDoubleClick; }
        }

        /// <summary>
        /// Reading returns the flag and clears it, so a set value is seen by one read only; the
        /// next read returns false.
        /// </summary>
        public bool ChangeValue
        {
            set { m_ChangeValue = value; }
            get
            {
                bool bChangValue = m_ChangeValue;
                m_ChangeValue = false;
                return bChangValue;
            }
        }
        #endregion

        #region NativeEvents
        /// <summary>
        /// Only text format is taken. A non-empty string marks the action as a paste and starts a
        /// drag and drop from the control, so the text arrives through the normal drag events;
        /// DragEnter then accepts without raising BeforeDragOver.
        /// </summary>
        unsafe public void OnEvent_Paste(object sender)
        {
            if (eventListener != null)
            {
                string strClipboardData;
                object pClipboardData = Clipboard.GetDataObject().GetData(DataFormats.Text);
                if (pClipboardData != null)
                {
                    strClipboardData = pClipboardData.ToString();
                    if (!String.IsNullOrEmpty(strClipboardData))
                    {
                        m_DragDropAction = WEvent.DRAGDROP_PASTE;
                        ((Control)sender).DoDragDrop(strClipboardData, DragDropEffects.Copy | DragDropEffects.Move);
                    }
                }
            }
        }

        unsafe public void OnEvent_DragEnter(object sender, DragEventArgs e)
        {
            // A paste skips the listener and accepts the allowed effect directly; either way
            // dragDropCheck then updates the drag state.
            if (eventListener != null && m_DragDropAction != WEvent.DRAGDROP_PASTE)
            {
                _invokeDragOverEvents(WEvent.EVENT_ID_BEFOREDRAGOVER, WEvent.DRAGOVER_ENTER, sender, e);
            }
            else
            {
                e.Effect = e.AllowedEffect;
            }
            dragDropCheck(WEvent.DRAGOVER_ENTER, e);
        }

        unsafe public void OnEvent_DragLeave(object sender, DragEventArgs e)
        {
            if (eventListener != null)
            {
                _invokeDragOverEvents(WEvent.EVENT_ID_BEFOREDRAGOVER, 1, sender, e);
            }
            dragDropCheck(1, e);
        }

        /// <summary>
        /// Control.DragLeave supplies no drag data, so this overload replays the arguments recorded
        /// by the last DragOver; with none recorded the listener is not called. Either way the
        /// state is cleared.
        /// </summary>
        unsafe public void OnEvent_DragLeave(object sender, EventArgs e)
        {
            if (eventListener != null && m_pDragEventArgs != null)
            {
                _invokeDragOverEvents(WEvent.EVENT_ID_BEFOREDRAGOVER, 1, sender, m_pDragEventArgs);
            }
            dragDropCheck(1, null);
        }

        /// <summary>
        /// State 2 makes dragDropCheck keep these arguments for a later DragLeave.
        /// </summary>
        unsafe public void OnEvent_DragOver(object sender, DragEventArgs e)
        {
            if (eventListener != null)
            {
                _invokeDragOverEvents(WEvent.EVENT_ID_BEFOREDRAGOVER, 2, sender, e);
            }
            dragDropCheck(2, e);
        }

        /// <summary>
        /// Mouse handlers forward only while a listener is attached.
        /// </summary>
        unsafe public void OnEvent_MouseDown(object sender, MouseEventArgs e)
        {
            if (eventListener != null)
                _invokeMouseEvents(WEvent.EVENT_ID_MOUSEDOWN, sender, e);
        }

        unsafe public void OnEvent_MouseUp(object sender, MouseEventArgs e)
        {
            if (eventListener != null)
                _invokeMouseEvents(WEvent.EVENT_ID_MOUSEUP, sender, e);
        }

        unsafe public void OnEvent_MouseMove(object sender, MouseEventArgs e)
        {
            if (eventListener != null)
                _invokeMouseEvents(WEvent.EVENT_ID_MOUSEMOVE, sender, e);
        }

        /// <summary>
        /// State 2 (drag over) records action 3 and the arguments; 0, 1 and any other value clear
        /// both, which also ends a pending paste mark.
        /// </summary>
        public void dragDropCheck(int dragState, DragEventArgs e)
        {
            switch (dragState)
            {
                case 0:
                    m_DragDropAction = 0;
                    m_pDragEventArgs = null;
                    break;
                case 2:
                    m_DragDropAction = 3;
                    m_pDragEventArgs = e;
                    break;
                case 1:
                default:
                    m_DragDropAction = 0;
                    m_pDragEventArgs = null;
                    break;
            }
        }
        #endregion

        #region Difference Proc
        public void OnEvent_PreProcessMessage(Control pControl, ref Message msg)
        {
            // WM_KEYDOWN/WM_KEYUP
            if (msg.Msg == WM_KEYFIRST || msg.Msg == WM_KEYUP
                || msg.Msg == WM_SYSKEYDOWN || msg.Msg == WM_SYSKEYUP)
            {
                // The key comes from the low 16 bits of WParam. Down and system-down go to
                // OnEvent_KeyDown, up and system-up to OnEvent_KeyUp. Whatever KeyCode the
                // handlers leave is written back, so a handler can replace or clear the key before
                // further processing, e.g. setting Keys.None leaves a zero WParam. Other messages
                // pass untouched.
                WKeyEventArgs e = new WKeyEventArgs((Keys)((int)msg.WParam & 0xFFFF));

                if (msg.Msg == WM_KEYFIRST || msg.Msg == WM_SYSKEYDOWN)
                    OnEvent_KeyDown(pControl, e);

                if (msg.Msg == WM_KEYUP || msg.Msg == WM_SYSKEYUP)
                    OnEvent_KeyUp(pControl, e);

                msg.WParam = (IntPtr)e.KeyCode;
            }
        }
        #endregion

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool bDisposing)
        {
            // The helper is disposed before the base reset, and base disposal runs in finally even
            // if that throws.
            if (bDisposing)
            {
                try
                {
                    DestroyWUIControlEvent();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
