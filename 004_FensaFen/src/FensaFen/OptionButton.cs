/*
 * Wraps a WinForms RadioButton as a hosted option button. Click, change, key, mouse-up and zoom
 * activity is forwarded to a WUIControlEvent created in the constructor, and most form-style
 * properties are only stored. Once OnLoadedResource attaches the Paint handler, the stored Picture
 * stream and a special-effect border are drawn. Without a parent Form, grouping is done by hand.
 * TEST_ActiveXControlAutoCheck walks the children of the window two levels up and unchecks other
 * OptionButtons with an equal GroupName. Alt+key presses find a matching Accelerator by the same
 * walk and post SC_HOTKEY to it, which WndProc turns into a check and a Click.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;

using TalretecVBA;
using System.Runtime.ExceptionServices;

namespace FensaFen
{
	public class OptionButton : RadioButton, IControl
	{
		/// <summary>
		/// GW_CHILD and GW_HWNDNEXT are GetWindow commands used to walk from a window to its first
		/// child and then to each sibling. fmMousePointerCustom is the MousePointer value that
		/// makes MouseIcon the cursor.
		/// </summary>
		private const uint GW_CHILD = 5;
		private const uint GW_HWNDNEXT = 2;
		private const int SW_SHOW = 5;
		private const int WM_SYSCOMMAND = 0x0112;
		private const int SC_HOTKEY = 0xF150;
		private const int WM_WINDOWPOSCHANGED = 0x0047;
		private const int fmMousePointerCustom = 99;

		private unsafe IClass* m_pClass;
		private WUIControlEvent m_pEvents;

		/// <summary>
		/// Both streams are closed in ReleaseResources, so the control owns whatever stream is
		/// assigned.
		/// </summary>
		private Stream m_pImage = null;
		/// <summary>
		/// Holds at most one character, and while it is set the matching character in Text is
		/// prefixed with &amp;.
		/// </summary>
		private string m_Accelerator = "";
		private string m_GroupName = "";
		private Stream m_pMouseIcon = null;

		/// <summary>
		/// The last non-transparent BackColor, saved when BackStyle becomes 0 and restored when it
		/// changes back; Empty means nothing has been saved.
		/// </summary>
		private Color m_BackColor = Color.Empty;
		private int m_BackStyle = 1;
		private int m_MultiSelect = 0;

		private int m_MousePointer = 0;
		private int m_PicturePosition = 0;
		
		private int m_BordersSuppress = 0;
		private int m_SelectionMargin = 1;
		private int m_AutoWordSelect = 1;
		private int m_HideSelection = 1;

		private int m_SpecialEffect = 2;

		private bool m_IntegralHeight = true;
		private bool m_WordWrap = true;	
		private bool m_ThreeState = false;

		private bool m_TabStop = false;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// If creating the event object or InitializeComponent throws, base disposal runs before
		/// the exception propagates.
		/// </summary>
		public unsafe OptionButton(ITalretecVBADispatch* pDispatch, WControl* pControl)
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
					base.Dispose(true);
			}
		}
		public unsafe IClass* talretecVBAClass
		{
			get { return m_pClass; }
		}
		/// <summary>
		/// Repaints only once the window exists; before that, the first paint picks up the stream.
		/// </summary>
		public Stream Picture
		{
			set
			{
				m_pImage = value;
				if (Created == true)
					Invalidate();
			}	
			get { return m_pImage; }
		}
		/// <summary>
		/// The stream becomes the cursor only while MousePointer equals fmMousePointerCustom.
		/// </summary>
		public Stream MouseIcon
		{
			set
			{
				m_pMouseIcon = value;
				CustomMouseIcon();
			}
			get	{ return m_pMouseIcon; }
		}
		public string Accelerator
		{
			// First removes the & in front of the old accelerator, matched case-insensitively. It
			// then keeps only the first character of value and inserts & before its first
			// exact-case match in Text, or else its first case-insensitive match. For example,
			// Text "Yes" with value "es" stores "e" and gives "Y&es", and setting "" later
			// restores "Yes". If the character is absent, only the field changes.
			set 
			{
				int loc;
				if (m_Accelerator.Length > 0)
				{
					loc = Text.ToLower().IndexOf("&" + m_Accelerator.ToLower());
					if (loc != -1)
						Text = Text.Remove(loc, 1);
				}
				if (string.IsNullOrEmpty(value))
				{
					m_Accelerator = "";
					return;
				}
				string strAccelerator = value.Substring(0, 1);
				
				m_Accelerator = strAccelerator;
				loc = Text.IndexOf(strAccelerator);
				if (loc == -1)
				{
					loc = Text.ToLower().IndexOf(m_Accelerator.ToLower());
					if (loc == -1)
						return;
				}	
				Text = Text.Insert(loc, "&");
			}
			get	{ return m_Accelerator; }
		}
		public string GroupName
		{
			set	{ m_GroupName = value; }
			get { return m_GroupName; }
        }
		/// <summary>
		/// 0 makes the background transparent, saving the current color first unless it is already
		/// Transparent. Any other value restores the saved color if there is one. The
		/// SupportsTransparentBackColor style set in InitializeComponent is what permits
		/// Color.Transparent.
		/// </summary>
		public int BackStyle
		{
			set
			{
                m_BackStyle = value;
                if (value == 0)
                {
                    if (BackColor != Color.Transparent)
                        m_BackColor = BackColor;
                    BackColor = Color.Transparent;
                }
                else
                {
                    if (m_BackColor.IsEmpty == false)
                        BackColor = m_BackColor;
                }
			}
			get	{ return m_BackStyle; }
		}
		public int MultiSelect
		{
			set	{ m_MultiSelect = value;}
			get { return m_MultiSelect;	}
		}
		public int MousePointer
		{
			set
			{
				// Globals applies the standard pointer first; CustomMouseIcon then overrides the
				// cursor when the value is fmMousePointerCustom and an icon stream is set.
				Globals.SetMousePointer(this, value);
				m_MousePointer = value;
				CustomMouseIcon();
			}
			get	{ return m_MousePointer; }
		}
		public int PicturePosition
		{
			set	{ m_PicturePosition = value; }
			get	{ return m_PicturePosition; }
		}
		public int BordersSuppress
		{
			set	{ m_BordersSuppress = value; }
			get	{ return m_BordersSuppress; }
		}
		public int SelectionMargin
		{
			set	{ m_SelectionMargin = value; }
			get	{ return m_SelectionMargin; }
		}
		public int AutoWordSelect
		{
			set	{ m_AutoWordSelect = value; }
			get { return m_AutoWordSelect; }
		}
		public int HideSelection
		{
			set	{ m_HideSelection = value; }
			get { return m_HideSelection; }
		}
		/// <summary>
		/// Drawn by OptionButton_Paint, so a repaint is requested once the window exists.
		/// </summary>
		public int SpecialEffect
		{
			set
			{
				m_SpecialEffect = value;
                if (Created == true)
                    Invalidate();
			}
			get	{ return m_SpecialEffect; }
		}
		public bool IntegralHeight
		{
			set	{ m_IntegralHeight = value; }
			get { return m_IntegralHeight; }
		}
		public bool WordWrap
		{
			set	{ m_WordWrap = value; }
			get { return m_WordWrap; }
        }
		public bool ThreeState
		{
			set	{ m_ThreeState = value;	}
			get { return m_ThreeState; }		
		}

		protected override bool ShowFocusCues
		{
            get { return true; }
        }

		/// <summary>
		/// Always true, so the &amp; accelerator underline shows without pressing Alt.
		/// </summary>
		protected override bool ShowKeyboardCues
		{
            get { return true; }
        }

		public virtual bool IsLoadedResource
		{
			get {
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
		/// Events are wired and Loaded is raised before the Paint handler is added. Removing
		/// OnEvent_Click from Click keeps that event from reaching the event object directly.
		/// Clicks are reported instead from OnMouseUp, OnClick() and the SC_HOTKEY branch of
		/// WndProc.
		/// </summary>
		public virtual void OnLoadedResource()
		{
			// 컨트롤 이벤트와 파라미터 값을 넣어줍니다. 
			m_pEvents.initializeEvents(this);
			m_pEvents.OnEvent_Loaded(this, new EventArgs());

			Paint += new PaintEventHandler(OptionButton_Paint);
			Click -= new EventHandler(m_pEvents.OnEvent_Click);
		}
		
        /// <summary>
        /// Only clicks without mouse arguments pass through, such as keyboard clicks or
        /// PerformClick. Mouse clicks are handled in OnMouseUp, so ignoring them here avoids a
        /// second Click.
        /// </summary>
        protected override void OnClick(EventArgs mevent)
		{
			if (mevent is MouseEventArgs == false)
			{
				base.OnClick(mevent);
				TEST_ActiveXControlAutoCheck();
			}
		}
		/// <summary>
		/// Outside a Form, the rest of the group is unchecked by hand before Click is reported.
		/// </summary>
		public virtual void OnClick()
		{
			if (FindForm() == null)
				TEST_ActiveXControlAutoCheck();

			m_pEvents.OnEvent_Click(this, new EventArgs());
		}
        private void ReleaseResources()
        {
            components?.Dispose();

            m_pEvents?.Dispose();

            m_pImage?.Close();

            m_pMouseIcon?.Close();
        }
        protected override void OnKeyDown(KeyEventArgs kevent)
		{
			// Outside a Form, no key reaches base.OnKeyDown. Alt+key searches the grandparent's
			// child windows and their children for an OptionButton whose uppercased Accelerator
			// character equals the low 16 bits of KeyData. A hidden container is shown and
			// focused, and an unchecked match gets a posted SC_HOTKEY, so it is checked after this
			// handler returns. The break ends only the inner loop, so the outer loop still visits
			// the remaining containers.
			if (FindForm() == null)
			{
                if (kevent.KeyData.HasFlag(Keys.Alt))
                {
                    IntPtr rwnd = NativeMethods.GetParent(NativeMethods.GetParent(Handle));
                    for (IntPtr hWnd = NativeMethods.GetWindow(rwnd, GW_CHILD); hWnd != IntPtr.Zero; hWnd = NativeMethods.GetWindow(hWnd, GW_HWNDNEXT))
                    {
                        for (IntPtr hChildWnd = NativeMethods.GetWindow(hWnd, GW_CHILD); hChildWnd != IntPtr.Zero; hChildWnd = NativeMethods.GetWindow(hChildWnd, GW_HWNDNEXT))
                        {
                            OptionButton optButton = Control.FromHandle(hChildWnd) as OptionButton;
                            if (optButton != null && string.IsNullOrEmpty(optButton.Accelerator) == false)
                            {
                                char accelerator = optButton.Accelerator[0]; // accelerator 는 한글자니까.
                                if (char.ToUpper(accelerator).Equals((char)(ushort)kevent.KeyData))
                                {
                                    if (NativeMethods.IsWindowVisible(hWnd) == false)
                                    {
                                        NativeMethods.ShowWindow(hWnd, SW_SHOW);
                                        NativeMethods.SetFocus(hWnd);
                                    }
                                    if (optButton.Checked == false)
                                        NativeMethods.PostMessage(optButton.Handle, WM_SYSCOMMAND, (IntPtr)SC_HOTKEY, IntPtr.Zero);
                                    break;
                                }
                            }
                        }
                    }
                }
			}
			else
				base.OnKeyDown(kevent);
        }
        /// <summary>
        /// Change is raised for both checking and unchecking, including when
        /// TEST_ActiveXControlAutoCheck clears another button.
        /// </summary>
        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            m_pEvents.OnEvent_Change(this, e);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool bRet = base.ProcessCmdKey(ref msg, keyData);
			// Tab is reported as KeyDown only while this control itself has focus; the base result
			// is returned unchanged.
			if (keyData == Keys.Tab && Focused)
                m_pEvents.OnEvent_KeyDown(this, new KeyEventArgs(Keys.Tab));
            return bRet;
		}
	
		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			// A pending CancelDoubleClick swallows one mouse-up entirely, base handling included,
			// and then resets.
			if (m_pEvents.CancelDoubleClick == true ) 
			{ 
				m_pEvents.CancelDoubleClick = false; 
				return; 
			}
			m_pEvents.OnEvent_MouseUp(this, mevent);
			base.OnMouseUp(mevent);
			// Only a left-button release inside the client area counts as a click. It clears the
			// rest of the group, runs base Click and reports Click. When ChangeValue is set,
			// Validating and Validated follow.
			if (mevent.Button != MouseButtons.Left || ClientRectangle.Contains(mevent.Location) == false)
				return;
			TEST_ActiveXControlAutoCheck();
			base.OnClick(mevent);
			m_pEvents.OnEvent_Click(this, mevent);
			if (m_pEvents.ChangeValue) 
			{
				OnValidating(new CancelEventArgs());
				OnValidated(EventArgs.Empty);
			}
		}

		unsafe protected override void WndProc(ref Message m)
		{
            // SC_HOTKEY, posted from another button's OnKeyDown, checks this button, clears the
            // rest of its group and reports Click, with no default processing.
            if (m.Msg == WM_SYSCOMMAND && m.WParam.ToInt32() == SC_HOTKEY)
            {
                Checked = true;
                TEST_ActiveXControlAutoCheck();
                m_pEvents.OnEvent_Click(this, EventArgs.Empty);
                return;
            }
			base.WndProc(ref m);
			
			// from IUIControl::WindowProc 함수 WM_WINDOWPOSCHANGED 메세지의 확장 내용입니다.
			if (m.Msg == WM_WINDOWPOSCHANGED && m.LParam != IntPtr.Zero && FindForm() == null && m_pEvents != null)
			{
				// Outside a Form, the new window width and height are reported as a Size zoom.
				IntPtr lp = m.LParam;
				NativeMethods.WINDOWPOS* pWindowPos = (NativeMethods.WINDOWPOS*)lp.ToPointer();
				SizeF sizeFactor = new SizeF(pWindowPos->cx, pWindowPos->cy);
				m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Size, sizeFactor));
			}
			// Outside a Form, each message that reaches this point is forwarded to the event
			// object after base processing.
			if (FindForm() == null && IsDisposed == false && Created)
				m_pEvents.ActiveXControlSendMessage(ref m);
        }

        /// <summary>
        /// Reports the factor as a Factor zoom after the base control has rescaled.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl (factor, specified);

			m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
		}

		/// <summary>
		/// UserPaint with double buffering lets the Paint handler draw over the radio button
		/// without flicker. The field values repeat the initializers.
		/// </summary>
		private void InitializeComponent()
		{
            SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, true);
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor |
			    ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			m_pMouseIcon = null;
			m_Accelerator = "";
			m_GroupName = "";
			m_WordWrap = true;
			m_ThreeState = false;
			m_IntegralHeight = true;
			m_BackStyle = 1; // fmBackStyleOpaque
			m_MultiSelect = 0; //RGES_fmMultiSelectSingle
			m_MousePointer = 0; // fmMousePointerDefault
			m_SpecialEffect = 2; //fmSpecialEffectSunken
			m_AutoWordSelect = 1;
			m_HideSelection = 1;
			m_SelectionMargin = 1;
			m_BordersSuppress = 0;	
			m_BackColor = Color.Empty;
		}
		
		/// <summary>
		/// Searches two window levels below the grandparent of this control's window, so buttons in
		/// sibling containers are reached too. string.Equals treats two empty GroupNames as one
		/// group, so ungrouped buttons clear each other. Does nothing when a Form is found.
		/// </summary>
		private void TEST_ActiveXControlAutoCheck()
		{
			if (FindForm() == null)
			{
				for (IntPtr hWndParent = NativeMethods.GetWindow(NativeMethods.GetParent(NativeMethods.GetParent(Handle)), GW_CHILD); hWndParent != IntPtr.Zero; hWndParent = NativeMethods.GetWindow(hWndParent, GW_HWNDNEXT))
				{
					for (IntPtr hWnd = NativeMethods.GetWindow(hWndParent, GW_CHILD); hWnd != IntPtr.Zero; hWnd = NativeMethods.GetWindow(hWnd, GW_HWNDNEXT))
					{
						OptionButton vbaOption = Control.FromHandle(hWnd) as OptionButton;
						if (vbaOption != null && object.Equals(vbaOption, this) == false)
						{
							string strGroupName = vbaOption.GroupName;
							if (string.Equals(m_GroupName, strGroupName))
								vbaOption.Checked = false;
						}
					}
				}
			}
		}
		/// <summary>
		/// The stream is rewound after the Cursor reads it, so a later call can read it again from
		/// the start.
		/// </summary>
		private void CustomMouseIcon()
		{
			if (m_MousePointer == fmMousePointerCustom)
				if (m_pMouseIcon != null)
				{
                    Cursor = new Cursor(m_pMouseIcon);
					m_pMouseIcon.Position = 0;
				}
		}
		/// <summary>
		/// The Graphics state is saved around the image draw so any transform or clip it sets does
		/// not affect the border drawn after it.
		/// </summary>
		private void OptionButton_Paint(object sender, PaintEventArgs e)
		{
			Rectangle rect;

			// image
			GraphicsState state = e.Graphics.Save();
			rect = ClientRectangle;
			Globals.DrawImage(m_pImage, e.Graphics, rect, -1, -1, -1, false);
			e.Graphics.Restore(state);

			// special effect.
			rect = ClientRectangle;
			Globals.DrawSpecialEffect(e.Graphics, rect, m_SpecialEffect, -1, null);
		}
        /// <summary>
        /// The finally block runs base disposal even when closing the streams or releasing the
        /// event object throws.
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
