/*
 * Wraps a WinForms TabControl as a hosted control. Its selection, key, focus, resize and zoom
 * activity goes to a WUIControlEvent that the constructor builds from the dispatch and control
 * pointers. Pages are cast to Page and, when added or when resources load, get mouse-event
 * routing, a MouseDown focus handler and an Enter handler that sets m_EnterFocus. WndProc reads
 * tab notifications and saves the previous selection in Globals.OldSelectedIndex. When the control
 * lacks focus it raises the selection events itself and restores that index if Selecting is
 * cancelled. Without a parent Form, messages that reach the end of WndProc are also forwarded to
 * the event object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using TalretecVBA;

namespace FensaFen
{
	public class MultiPage : TabControl, IControl
	{
		/// <summary>
		/// Win32 window messages, tab-control notification codes and tab-control messages that
		/// WndProc and initializeTabWidth handle or send.
		/// </summary>
		private const int WM_NOTIFY = 0x004E;
		private const int WM_REFLECT_NOTIFY = 0x204E;
		private const int WM_UPDATEUISTATE = 0x0128;
		private const int WM_LBUTTONDOWN = 0x0201;
		private const int WM_WINDOWPOSCHANGED = 0x0047;
		private const int TCN_SELCHANGE = -551;
		private const int TCN_SELCHANGING = -552;
		private const int TCM_GETCURSEL = 0x130B;
		private const int TCM_SETCURSEL = 0x130C;
		private const int TCM_SETMINTABWIDTH = 0x1331;

		/// <summary>
		/// Native class pointer taken from the dispatch in the constructor and returned unchanged
		/// by talretecVBAClass.
		/// </summary>
		private unsafe IClass* m_pClass;
		/// <summary>
		/// Receives Loaded, Click, Change, KeyDown and Zoom notifications; the size, font and
		/// IsLoadedResource members check it for null, while the event overrides dereference it
		/// directly.
		/// </summary>
		private WUIControlEvent m_pEvents;

		private string m_Tooltip;
		/// <summary>
		/// Keeps the raw value even outside 0..3, in which case Alignment is left as it was.
		/// </summary>
		private int m_TabOrientation;
		private int m_TabStyle;
		private int m_TabFixedWidth;
		private int m_TabFixedHeight;
		/// <summary>
		/// Set by OnPage_Enter just before it focuses a page, then consumed by the next OnEnter so
		/// that call skips base.OnEnter once.
		/// </summary>
		bool m_EnterFocus;

		private System.ComponentModel.Container components = null;

        /// <summary>
        /// If creating the event object or InitializeComponent throws, the finally block disposes
        /// the partly built control before the exception propagates. m_pEvents must exist first
        /// because InitializeComponent calls initializeEvents on it.
        /// </summary>
        public unsafe MultiPage(ITalretecVBADispatch* pDispatch, WControl* pControl)
		{
			m_pClass = pDispatch->Class;

            bool sucess = false;
            try
			{
				m_pEvents = new WUIControlEvent(pDispatch, pControl);

				// Required for Windows Form Designer support
				InitializeComponent();
				sucess = true;
			}
			finally
			{
				if (!sucess)
					Dispose(true);
			}
		}
		public unsafe IClass* talretecVBAClass
		{
			get { return m_pClass; }
		}
		/// <summary>
		/// Always true, so focus rectangles are drawn even when Windows would hide keyboard cues.
		/// </summary>
		protected override bool ShowFocusCues
		{
            get { return true; }
        }
		public int PageCount
		{
			get { return TabPages.Count; }
		}
		/// <summary>
		/// 0 to 3 map to Top, Bottom, Left and Right; for example, 2 aligns tabs Left and then
		/// re-sends the 10-pixel minimum tab width.
		/// </summary>
		public int TabOrientation
		{
			get	{ return m_TabOrientation; }
			set
			{
				m_TabOrientation = value;
				if (value == 0)
					Alignment = TabAlignment.Top;
				else if (value == 1)
					Alignment = TabAlignment.Bottom;
				else if (value == 2)
					Alignment = TabAlignment.Left;
				else if (value == 3)
					Alignment = TabAlignment.Right;
				// Changing Alignment can recreate the native window, so the minimum tab width is
				// sent again to the current handle.
				initializeTabWidth();
			}
		}
		public int TabStyle
		{
			get	{ return m_TabStyle; }
			set
			{
				// 0 gives normal tabs and 1 gives buttons; any other value is only stored.
				m_TabStyle = value;
				if (value == 0)
					Appearance = TabAppearance.Normal;
				else if(value == 1)
					Appearance = TabAppearance.Buttons;
				initializeTabWidth();
			}
		}
		public int TabFixedWidth
		{
			get	{ return m_TabFixedWidth; }
		}
		public int TabFixedHeight
		{
			get	{ return m_TabFixedHeight; }
		}
		public string Tooltip
		{
			get	{ return m_Tooltip; }
			set	{ m_Tooltip = value; }
		}
		public virtual bool IsLoadedResource
		{
			get 
			{
				return m_pEvents != null ? m_pEvents.LoadedResource : false;
			}
		}
        public virtual Size ControlSize
		{
			set
			{
				if (m_pEvents != null)
					m_pEvents.OrgSize = value;
                Size = value;
            }
		}
		public virtual Font ControlFont
		{
            set
            {
                if (m_pEvents != null)
                    m_pEvents.OrgFont = value;
                Font = value;
            }
		}

		/// <summary>
		/// Must run after the pages exist. Every TabPage is cast to Page, so a tab of another type
		/// throws InvalidCastException. Tooltip routing is allowed only when a form tooltip text is
		/// set for this control, and Loaded is raised after all pages are hooked.
		/// </summary>
		public virtual void OnLoadedResource()
		{
			// 추가적인 이벤트 및 인터페이스 설정.
			WTransparentEvents transparentEvent = (WTransparentEvents)m_pEvents.TransparentEvent;
            transparentEvent.AllowToolTip = string.IsNullOrEmpty(FormToolTip.GetToolTip(this)) == false;
            for (int i = 0; i < TabCount; ++i)
            {
                Page page = (Page)TabPages[i];
                transparentEvent.AddControlToMouseEvent(page);
                page.MouseDown += new MouseEventHandler(OnPage_MouseDown);
                page.Enter += new EventHandler(OnPage_Enter);
            }
            // 컨트롤 이벤트와 파라미터 값을 넣어줍니다. 
            m_pEvents.OnEvent_Loaded(this, new EventArgs());
        }
        public virtual void OnClick()
		{
			// 컨트롤의 Click 이벤트 처리.
			m_pEvents.OnEvent_Click(this, new EventArgs());
		}
        /// <summary>
        /// Called from Dispose(true). The null-conditional calls let it run even when the
        /// constructor failed before m_pEvents was assigned.
        /// </summary>
        private void ReleaseResources()
        {
            components?.Dispose();

            m_pEvents?.Dispose();
        }
        /// <summary>
        /// Treats the newly added control as the last tab page and hooks only that page. m_pEvents
        /// is dereferenced without a check, so it must already exist.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);

			WTransparentEvents transparentEvent = (WTransparentEvents)m_pEvents.TransparentEvent;
			transparentEvent.AllowToolTip = string.IsNullOrEmpty(FormToolTip.GetToolTip(this)) == false;
			if (TabCount > 0)
			{
				Page page = (Page)TabPages[TabCount-1];
				transparentEvent.AddControlToMouseEvent(page);
				page.MouseDown += new MouseEventHandler(OnPage_MouseDown);
				page.Enter += new EventHandler(OnPage_Enter);
			}
		}
		/// <summary>
		/// Change is raised after the base event, so handlers see the new SelectedIndex.
		/// </summary>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			m_pEvents.OnEvent_Change(this, e);
		}
        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// When Tab is pressed with focus inside the control, KeyDown(Tab) is raised. If a page
			// rather than the tab strip holds focus, focus returns to the control and the key is
			// reported as handled.
			bool bRet = base.ProcessCmdKey(ref msg, keyData);
            if ((keyData == Keys.Tab && ContainsFocus == true))
            {
                m_pEvents.OnEvent_KeyDown(this, new KeyEventArgs(Keys.Tab));
                if (Focused == false)
                {
                    Focus();
                    bRet = true;
                }
            }
            // With Alt held, the low 16 bits of keyData give the key code. This is compared with
            // the uppercased first character of each page's Accelerator; for example, Alt+G
            // selects a page whose Accelerator is "g".
            if(keyData.HasFlag(Keys.Alt))
			{
				ushort keyCode = (ushort)keyData;
				int tabCount = TabPages.Count;
				for (int i = 0; i < tabCount; ++i)
				{
					Page page = (Page)TabPages[i];
					if(string.IsNullOrEmpty(page.Accelerator) == false)
					{
						char accelerator = page.Accelerator[0];
						if(char.ToUpper(accelerator).Equals((char)keyCode))
						{
							SelectedTab = page;
							bRet = true;
							break;
						}
					}
				}
			}
			return bRet;
		}
		/// <summary>
		/// A set m_EnterFocus means a page's Enter handler caused this focus change, so the base
		/// Enter event is suppressed once and the flag is cleared.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			if(m_EnterFocus == false)
				base.OnEnter (e);
			else
				m_EnterFocus = false;
        }

		unsafe protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_NOTIFY || m.Msg == WM_REFLECT_NOTIFY)
			{
				// In an NMHDR the code field follows two pointer-sized fields (hwndFrom and
				// idFrom), hence the offset IntPtr.Size * 2.
				int code = Marshal.ReadInt32(m.LParam, IntPtr.Size * 2);
				if (code == TCN_SELCHANGING)
				{
					// The current selection is saved before it changes so a cancelled Selecting
					// can restore it. When the control itself lacks focus, the notification is
					// swallowed and the base TabControl does not handle it.
					Globals.OldSelectedIndex = NativeMethods.SendMessage(m.HWnd, TCM_GETCURSEL, IntPtr.Zero, IntPtr.Zero).ToInt32();
					if (ContainsFocus == false || Focused == false)
						return;
				}
				else if (code == TCN_SELCHANGE && (ContainsFocus == false || Focused == false))
				{
					TabControlCancelEventArgs ce = new TabControlCancelEventArgs(SelectedTab, SelectedIndex, false, TabControlAction.Selecting);
					OnSelecting(ce);
					// Don't generate SelectedIndexChanged event if the selecting event has been canceled
					if (!ce.Cancel)
					{
						OnSelected(new TabControlEventArgs(SelectedTab, SelectedIndex, TabControlAction.Selected));
						OnSelectedIndexChanged(EventArgs.Empty);
					}
					else
					{
						IntPtr hWnd = m.HWnd;
						// On cancel, the saved index is put back with TCM_SETCURSEL.
						NativeMethods.SendMessage(hWnd, TCM_SETCURSEL, (IntPtr)Globals.OldSelectedIndex, IntPtr.Zero);
					}
					SelectedTab.Focus();
					return;
				}
			}
			else if (m.Msg == WM_UPDATEUISTATE)
			{
				// Repaints the control and its children instead of passing the message on, so
				// focus cues are redrawn when the UI state changes.
				Invalidate(true);
				return;
			}
			else if (m.Msg == WM_LBUTTONDOWN)
			{
				// Saves the index before the click so the code after base processing can tell
				// whether the click changed the tab.
				Globals.OldSelectedIndex = SelectedIndex;
			}

			base.WndProc(ref m);

			if (m.Msg == WM_WINDOWPOSCHANGED)
			{
				// Without a parent Form, the new width and height from WINDOWPOS are reported as a
				// Size zoom; a resize to 200x150 sends SizeF(200, 150).
				if (FindForm() == null && m_pEvents != null && m.LParam != IntPtr.Zero)
				{
					IntPtr lp = m.LParam;
					NativeMethods.WINDOWPOS* pWindowPos = (NativeMethods.WINDOWPOS*)lp.ToPointer();
					SizeF sizeFactor = new SizeF(pWindowPos->cx, pWindowPos->cy);
					m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Size, sizeFactor));
				}
			}
            else if (m.Msg == WM_LBUTTONDOWN)
            {
                // A click on the tab that is already selected changes no index, so
                // UpdateTabSelection(true) is called to redo the page selection update.
                if (SelectedIndex == Globals.OldSelectedIndex)
                    UpdateTabSelection(true);
            }
			// Outside a Form, each message that reaches this point is forwarded to the event
			// object after base processing.
			if (FindForm() == null && IsDisposed == false && Created)
				m_pEvents.ActiveXControlSendMessage(ref m);
        }

        /// <summary>
        /// Reports the factor as a Factor zoom after the base control has rescaled.
        /// </summary>
        protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
		{
			base.ScaleControl (factor, specified);

			m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
		}

		/// <summary>
		/// Reading Handle in initializeTabWidth creates the native window during construction.
		/// initializeEvents runs last so the event object sees the finished defaults.
		/// </summary>
		private void InitializeComponent()
		{
			Location = new Point(312, 210);
			Name = "tabControl1";
			SelectedIndex = 0;
			Size = new Size(144, 108);
			SizeMode = TabSizeMode.Normal;
			TabIndex = 0;
			TabStop = true;
            ShowToolTips = true;

            m_EnterFocus = false;

			initializeTabWidth();

			m_pEvents.initializeEvents(this);
		}
		/// <summary>
		/// Sends a 10-pixel minimum with TCM_SETMINTABWIDTH so tabs with short captions keep at
		/// least that width.
		/// </summary>
		private void initializeTabWidth()
		{
			int nPixels = 10;
			IntPtr hWnd = Handle;
			NativeMethods.SendMessage(hWnd, TCM_SETMINTABWIDTH, IntPtr.Zero, (IntPtr)nPixels);
        }
        /// <summary>
        /// A mouse press on a page moves focus to that page.
        /// </summary>
        private void OnPage_MouseDown(object sender, MouseEventArgs e)
        {
            ((Control)sender).Focus();
        }
        /// <summary>
        /// The flag is set before Focus so the next OnEnter of this control skips its base call.
        /// </summary>
        private void OnPage_Enter(object sender, EventArgs e)
        {
            m_EnterFocus = true;
            ((Control)sender).Focus();
        }

        /// <summary>
        /// The finally block runs base disposal even when releasing the event object or components
        /// throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            else
                base.Dispose(false);
        }
    }
}
