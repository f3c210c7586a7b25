/*
 * Event adapter for an option-frame container, built on WScrollEvent. initializeEvents hooks the
 * container's add, move and remove notifications before the base wiring, and Dispose runs the
 * local release step before base disposal.
 */
using System.Windows.Forms;
using TalretecVBA;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System;

namespace FensaFen
{
	public class WOptionFrameEvent : WScrollEvent
	{
		private bool m_LayoutEvent;

		public unsafe WOptionFrameEvent(ITalretecVBADispatch* pDispatch, WControl* pControl)
		: base(pDispatch, pControl)
		{

		}

		private void ReleaseResources()
		{

		}

        public override void initializeEvents(object pObject)
        {
            // LayoutEvent is reset to false on each initialization; pObject must be a
            // ContainerControl, or the casts below throw.
            m_LayoutEvent = false;
            ((ContainerControl)pObject).ControlAdded += this.OnEvent_AddControl;
            ((ContainerControl)pObject).Move += this.OnEvent_Layout;
            ((ContainerControl)pObject).ControlRemoved += this.OnEvent_RemoveControl;

            base.initializeEvents(pObject);
        }

        public void OnEvent_Layout(object sender, EventArgs __unnamed001)
		{
		}

		public void OnEvent_Zoom(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// LayoutEvent에 따른 변경된 컨트롤들에 대해서 원본크기 저장한다.
		/// </summary>
		/// <value></value>
		public bool LayoutEvent
		{
			get
			{
				return m_LayoutEvent;
			}
		}
		#region "Dispose"

		[HandleProcessCorruptedStateExceptions()]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseResources();

				}
				finally
				{
					// Base disposal runs in finally, after ReleaseResources.
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
		#endregion
	}
}
