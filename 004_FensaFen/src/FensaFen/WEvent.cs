/*
 * A NativeWindow that subclasses a control's window through initializeEvents and holds native
 * pointers (WControl, type library, dispatch) for event handling. AddPassCtrl wraps further
 * controls in WPassEventControl objects owned by this instance. Dispose releases this window's
 * handle and disposes each wrapper. ActiveXControlSendMessage hands a message to native code
 * through the stored WControl, and the static ids name dispatch events for derived classes.
 */
using System;
using System.Collections;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;

namespace FensaFen
{
    public unsafe partial class WEvent : NativeWindow, IDisposable
    {
	#region constructor
	public WEvent()
		:base()
	{
		m_pWControl = null;
		m_pTypeLib = null;
		m_pDispatch = null;
        m_ArrayPassCtrl = new ArrayList();
	}
	#endregion

	#region overridden,event methods
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                __disposing();
            }
        }

        private void __disposing()
        {
            // The subclassed handle is released before the wrappers are disposed, and the list is
            // then cleared, so a repeated Dispose finds nothing to free.
            this.ReleaseHandle();
            foreach (object item in m_ArrayPassCtrl)
            {
                IDisposable passCtrl = item as IDisposable;
                if (passCtrl != null)
                    passCtrl.Dispose();
            }
            m_ArrayPassCtrl.Clear();

            m_pWControl = null;
        }

	protected override void WndProc(ref Message m)
	{
		// Every message goes straight to default processing.
		base.WndProc(ref m);
	}
	#endregion

	#region methods
	public virtual void initializeEvents(object pObject)
	{
		System.Windows.Forms.Control control=(System.Windows.Forms.Control)pObject;
		// Reading Handle creates the window if needed; pObject must be a Control, or the cast
		// throws InvalidCastException.
		IntPtr hWnd = control.Handle;
		AssignHandle(hWnd);
	}

	public void AddPassCtrl(Control value)
	{
		// The wrapper subclasses the control's handle as it is built and is disposed together with
		// this object.
		m_ArrayPassCtrl.Add(new WPassEventControl(value));
	}

	public void ActiveXControlSendMessage(ref Message m)
	{
		WControl* pWControl = m_pWControl;
		// Nothing is sent while m_pWControl is null; the constructor leaves it null and it is
		// assigned from outside.
		if(pWControl!=null)
			Module1._eatfireOnActiveXControlKey(pWControl, ref m);
	}
	#endregion

	#region properties
	public CTalretecVBATypeLib* typelib
	{
		get{return m_pTypeLib;}
	}

	public CTalretecVBAInternalEventsListener* eventListener
	{
		// m_pDispatch starts null, so it must be set before this property is read.
		get{return ((ITalretecVBADispatch*)m_pDispatch)->pEventListener;}
	}
	#endregion
	#region IDisposable 구현
	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}
	#endregion
	#region attributes
	public WControl* m_pWControl;
	protected ITalretecVBADispatch* m_pDispatch;
	private CTalretecVBATypeLib* m_pTypeLib;
	private readonly ArrayList m_ArrayPassCtrl;

	//	Event Id
	protected static int   EVENT_ID_CLICK=-600;
	protected static int   EVENT_ID_DBLCLICK=-601;
	protected static int   EVENT_ID_ENTER=-2147384830;
	protected static int   EVENT_ID_EXIT=-2147384829;
	protected static int   EVENT_ID_KEYPRESS=-603;
	protected static int   EVENT_ID_KEYUP=-604;
	protected static int   EVENT_ID_KEYDOWN=-602;
	protected static int   EVENT_ID_MOUSEDOWN=-605;
	protected static int   EVENT_ID_MOUSEUP=-607;
	protected static int   EVENT_ID_MOUSEMOVE=-606;
	protected static int   EVENT_ID_LAYOUT=770;
	protected static int   EVENT_ID_ADDCONTROL=768;
	protected static int   EVENT_ID_REMOVECONTROL=771;
	protected static int   EVENT_ID_CHANGE=2;
	protected static int   EVENT_ID_BEFOREDRAGOVER=3;
	protected static int   EVENT_ID_BEFOREDROPORPASTE=4;
	protected static int   EVENT_ID_AFTERUPDATE=-2147384832;
	protected static int   EVENT_ID_BEFOREUPDATE=-2147384831;
	protected static int   EVENT_ID_SCROLL=772;
	protected static int   EVENT_ID_QUERYCLOSE=778;
	protected static int   EVENT_ID_INITIALIZE=776;
	protected static int   EVENT_ID_ACTIVATE=774;
	protected static int   EVENT_ID_TERMINATE=777;
	protected static int   EVENT_ID_DROPBUTTONCLICK=2002;
	protected static int   EVENT_ID_GOTFOCUS=1541;
	protected static int   EVENT_ID_LOSTFOCUS=1542;

	public static int fmDRAGSTATEENTER=0;
	public static int fmDRAGSTATELEAVE=1;
	public static int fmDRAGSTATEOVER=2;

	public static int fmACTIONPASTE=2;
	public static int fmACTIONDRAGDROP=3;

    #endregion
    public CompleteLayoutHandler CompleteLayout;
    };
}
