/*
 * Subclasses a control's window and filters two messages: 0x84 is answered with -1 without default
 * processing, 0xf400 is dropped, and every other message is handled as usual. Dispose releases the
 * handle.
 */
using System.Windows.Forms;
using System;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace FensaFen
{
    public class WPassEventControl : NativeWindow, IDisposable
    {
	public WPassEventControl(Control pControl)
		:base()
	{
		// Handle is read eagerly, creating the window if needed, so the subclassing starts at
		// construction.
		IntPtr ptr = pControl.Handle;
		AssignHandle(ptr);
	}

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                __disposing();
            }
        }

        private void __disposing()
        {
            this.ReleaseHandle();
        }

	protected override void WndProc(ref Message m)
	{
		if(m.Msg==0x84)
		{
			IntPtr res = new IntPtr(-1);
			m.Result = res;
		}
		else if(m.Msg!=0xf400)
			base.WndProc(ref m);
	}

	#region IDisposable 구현
	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}
	#endregion
    }
}
