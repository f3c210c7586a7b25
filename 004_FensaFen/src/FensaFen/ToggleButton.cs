/*
 * A CheckBox shown as a push button, created by a TalretecVBA host from a dispatch pointer. It
 * keeps the host's class pointer and passes clicks, keys, mouse, focus, validation, check changes
 * and size or scale changes to a WUIControlEvent object, mostly before the base handler runs. Most
 * of the VBA-style properties only store a value. BackColor and BackStyle together switch between
 * an opaque and a transparent background, and MousePointer and MouseIcon together build a custom
 * cursor. Painting draws the base content and then a raised or sunken 3D border, using a reflected
 * ButtonBase flag to tell whether the mouse is held down.
 */
using TalretecVBA;
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.IO;
namespace FensaFen
{
	public class ToggleButton : System.Windows.Forms.CheckBox, IControl
	{
		#region "Declaration Area"
		
		/// <summary>
		/// Win32 message sent after a window's size, position or Z order changed; WndProc reads its
		/// WINDOWPOS.
		/// </summary>
		private const int WM_WINDOWPOSCHANGED = 0x0047;
		/// <summary>
		/// Class pointer taken from the dispatch in the constructor and handed back unchanged
		/// through talretecVBAClass.
		/// </summary>
		private unsafe IClass* m_pClass;
		/// <summary>
		/// Receives the events this control forwards; it is created in the constructor and disposed
		/// with the control.
		/// </summary>
		private WUIControlEvent m_pEvents;
		/// <summary>
		/// Streams for the picture passed to the paint helper and for the icon used to build the
		/// custom cursor; Dispose closes both.
		/// </summary>
		private Stream m_pImage = null;
		private Stream m_pMouseIcon = null;
		private string m_Accelerator;
		private string m_GroupName;
		private new Color m_BackColor;
		private int m_MousePointer;
		private int m_SelectionMargin;
		private int m_IntegralHeight;
		private int m_BackStyle;
		private int m_MultiSelect;
		private int m_PicturePosition;
		private int m_SpecialEffect;
		private bool m_WordWrap;
		private bool m_Lock;
		private bool m_HideSelection;
		private bool m_AutoWordSelect;
		private bool m_BorderSupress;
		/// <summary>
		/// Whether the last OnPaint drew the button as pressed; OnPaint compares it with Checked to
		/// find a drawn state that lags the real one.
		/// </summary>
		private bool m_DrawCheckState;
		/// <summary>
		/// Cursor built from m_pMouseIcon; CustomMouseIcon replaces it and disposes the old one on
		/// each rebuild.
		/// </summary>
		private Cursor m_CustomCursor;
		/// <summary>
		/// ButtonBase's non-public GetFlag(int), found by reflection in InitializeComponent and
		/// called by MouseIsDown.
		/// </summary>
		private MethodInfo GetFlag = null;
		private System.ComponentModel.Container components;
		#endregion
		
		#region "컨스트럭터/디스트럭터"
		
		public unsafe ToggleButton(ITalretecVBADispatch* pDispatch, WControl* pControl)
		{
			IClass *pClass;
			bool construction_succeeded = false;

			// The class pointer is read and stored before the try block, so it is set even when a
			// later step fails and the control is disposed.
			pClass = pDispatch->GetTypeInfo();
			m_pClass = pClass;
			try
			{
				m_pEvents = new WUIControlEvent(pDispatch, pControl);

				// UserPaint routes all drawing through OnPaint, and SupportsTransparentBackColor
				// lets BackStyle 0 set a Transparent background without the base class rejecting
				// it.
				SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, true);
				SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

				InitializeComponent();
				construction_succeeded = true;
			}
			finally
			{
				// A failure after this point disposes the partly built control, including the
				// events object if it was already created.
				if (!construction_succeeded)
				{
					Dispose(true);
				}
			}
		}
		#endregion
		#region "IControl"
		
		/// <summary>
		/// IClass
		/// </summary>
		public unsafe IClass* talretecVBAClass
		{
			get
			{
				return m_pClass;
			}
		}
		
		#endregion
		#region "Visual Style"
		
        public string Accelerator
        {
            get
            {
                return m_Accelerator;
            }
            set
            {
                // Only the first character is kept; an empty value clears the accelerator.
                m_Accelerator = value.Length == 0 ? "" : value.Substring(0, 1);
                string text = ((Control)this).Text;
                // The first single '&' is removed from Text, skipping escaped '&&' pairs; e.g. in
                // "Save && E&xit" the '&' at 5 starts a pair, so the search resumes at 7, finds 9,
                // and the text becomes "Save && Exit".
                int amp = text.IndexOf('&');
                while (amp >= 0 && amp + 1 < text.Length && text[amp + 1] == '&')
                    amp = text.IndexOf('&', amp + 2);
                if (amp >= 0)
                    text = text.Remove(amp, 1);
                ((Control)this).Text = text;
                // With no accelerator, the text is left without a mnemonic.
                if (m_Accelerator.Length == 0)
                {
                    return;
                }
                // The marker goes before the first case-sensitive match, or else the first
                // case-insensitive one; with accelerator "s", "Save && Exit" has no 's', the
                // lowered search finds index 0, and the result is "&Save && Exit". If neither
                // search matches, Text keeps no '&'.
                int pos = text.IndexOf(m_Accelerator);
                if (pos == -1)
                {
                    pos = text.ToLower().IndexOf(m_Accelerator.ToLower());
                    if (pos == -1)
                    {
                        return;
                    }
                }
                ((Control)this).Text = text.Insert(pos, "&");
            }
        }
		
        public bool AutoWordSelect
        {
            get
            {
                return m_AutoWordSelect;
            }
            set
            {
                m_AutoWordSelect = value;
            }
        }
		
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				// The requested color is remembered in m_BackColor but reaches the base only while
				// BackStyle is nonzero; with BackStyle 0 the getter keeps returning Transparent
				// and the color waits until BackStyle changes.
				m_BackColor = value;
				if (m_BackStyle != 0)
				{
					base.BackColor = m_BackColor;
				}
			}
		}
		
		/// <summary>
		/// 배경 투명화
		/// </summary>
		public int BackStyle
		{
			get
			{
				return m_BackStyle;
			}
			set
			{
				// Switching to 0 first saves the current opaque color, but only when coming from a
				// nonzero style, since a repeated 0 would otherwise save Transparent. It then sets
				// Transparent. Any nonzero value reapplies the saved color through the BackColor
				// setter.
				int oldStyle = m_BackStyle;
				m_BackStyle = value;
				if (value == 0)
				{
					if (oldStyle != 0)
						m_BackColor = BackColor;
					base.BackColor = Color.Transparent;
				}
				else
				{
					BackColor = m_BackColor;
				}
			}
		}

		public bool BorderSupress
		{
			get
			{
				return m_BorderSupress;
			}
			set
			{
				m_BorderSupress = value;
			}
		}

        public string GroupName
        {
            get
            {
                return m_GroupName;
            }
            set
            {
                m_GroupName = value;
            }
        }

        public bool HideSelection
        {
            get
            {
                return m_HideSelection;
            }
            set
            {
                m_HideSelection = value;
            }
        }

        public int IntegralHeight
        {
            get
            {
                return m_IntegralHeight;
            }
            set
            {
                m_IntegralHeight = value;
            }
        }

        public bool Lock
        {
            get
            {
                return m_Lock;
            }
            set
            {
                m_Lock = value;
            }
        }
		
		public Stream MouseIcon
		{
			get
			{
				return m_pMouseIcon;
			}
			set
			{
				// A new stream rebuilds the cursor at once, but only when MousePointer is already
				// 99.
				m_pMouseIcon = value;
				CustomMouseIcon();
			}
		}
		
		/// <summary>
		/// 마우스 커서
		/// </summary>
		public int MousePointer
		{
			get
			{
				return m_MousePointer;
			}
			set
			{
				// The helper gets the new value before it is stored; CustomMouseIcon then applies
				// the icon stream if the value is 99.
				TalretecCommon.TalretecCheckBoxPropertyMousePointer(this, value);
				m_MousePointer = value;
				CustomMouseIcon();
			}
		}

        public int MultiSelect
        {
            get
            {
                return m_MultiSelect;
            }
            set
            {
                m_MultiSelect = value;
            }
        }

        public Stream Picture
        {
            get
            {
                return m_pImage;
            }
            set
            {
                m_pImage = value;
                // The stream is only stored; OnPaint hands it to the paint helper on the next
                // repaint.
                if (Created)
                    Invalidate();
            }
        }

        public int PicturePosition
        {
            get
            {
                return m_PicturePosition;
            }
            set
            {
                m_PicturePosition = value;
            }
        }

        public int SelectionMargin
        {
            get
            {
                return m_SelectionMargin;
            }
            set
            {
                m_SelectionMargin = value;
            }
        }

		protected override bool ShowFocusCues
		{
			get
			{
				// Always true, so focus rectangles and mnemonic underlines show however focus
				// arrived.
				return true;
			}
		}

		protected override bool ShowKeyboardCues
		{
			get
			{
				return true;
			}
		}

        public int SpecialEffect
        {
            get
            {
                return m_SpecialEffect;
            }
            set
            {
                m_SpecialEffect = value;
                if (Created)
                    Invalidate();
            }
        }

        public bool WordWrap
        {
            get
            {
                return m_WordWrap;
            }
            set
            {
                m_WordWrap = value;
            }
        }
		
		public virtual bool IsLoadedResource
		{
			get
			{
				// False when no events object exists.
				return m_pEvents?.LoadedResource ?? false;
			}
		}
		
		public virtual Size ControlSize
		{
			set
			{
				// The value is stored as the events object's OrgSize before Size is assigned, so
				// it is already set when the resize messages from that assignment reach WndProc.
				if (m_pEvents != null)
				{
					m_pEvents.OrgSize = value;
				}
				Size = value;
			}
		}
		
		public virtual Font ControlFont
		{
			set
			{
				// Like ControlSize, the font is recorded on the events object before it is
				// applied.
				if (m_pEvents != null)
				{
					m_pEvents.OrgFont = value;
				}
				Font = value;
			}
		}
		
		#endregion
		#region "이벤트"
		
		public virtual void OnLoadedResource()
		{
			m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);
		}
				
		/// <summary>
		/// Empty override: CheckBox's own click handling, which toggles Checked and raises Click,
		/// does not run, so a click alone does not change Checked.
		/// </summary>
		protected override void OnClick(EventArgs mevent)
		{
		}
				
		public virtual void OnClick()
		{
			// Reports a click to the events object; unlike the protected override it takes no
			// arguments and leaves Checked alone.
			m_pEvents.OnEvent_Click(this, EventArgs.Empty);
		}
				
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// After the base handles the message, a WM_WINDOWPOSCHANGED outside any Form is read
			// as a WINDOWPOS, and its cx and cy (new width and height) are sent as a Size zoom;
			// e.g. a resize to 120×30 sends SizeF(120, 30).
			if (m.Msg == WM_WINDOWPOSCHANGED && m.LParam != IntPtr.Zero && FindForm() == null && m_pEvents != null)
			{
				unsafe
				{
					IntPtr ptr = m.LParam;
					tagWINDOWPOS *pp = (tagWINDOWPOS*)ptr.ToPointer();
					SizeF pfactor = new SizeF((float)pp->cx, (float)pp->cy);
					m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Size, pfactor));
				}
			}
			// Outside a Form, each message is also passed to the ActiveX host once the handle
			// exists and while the control is not disposed.
			if (FindForm() == null && IsDisposed == false && Created == true)
			{
				m_pEvents.ActiveXControlSendMessage(ref m);
			}
		}
		
		public override bool PreProcessMessage(ref Message msg)
		{
			// The host sees the message first; base preprocessing then runs on the same message,
			// which the host may have changed.
			m_pEvents.OnEvent_PreProcessMessage(this, ref msg);
			return base.PreProcessMessage(ref msg);
		}

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			// After the base has scaled the bounds, the same factor goes to the host as a Factor
			// zoom, separate from the Size zooms sent from WndProc.
			m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
		}
		
		[HandleProcessCorruptedStateExceptions()]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposes components, the events object and both streams; base.Dispose follows in
				// finally even if one of these throws.
				try
				{
					var _with0 = this;
					if ((_with0.components != null))
					{
						_with0.components.Dispose();
					}
					if ((m_pEvents != null))
					{
						m_pEvents.Dispose();
					}
					if ((m_pImage != null))
					{
						m_pImage.Close();
					}
					if ((m_pMouseIcon != null))
					{
						m_pMouseIcon.Close();
					}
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
		#region "+a"

		void CustomMouseIcon()
		{
			// A cursor is built only when MousePointer is 99 and an icon stream exists; otherwise
			// the current Cursor stays as it is.
			if ((m_MousePointer == 99) & (m_pMouseIcon != null))
			{
				Cursor prev = m_CustomCursor;
				m_CustomCursor = new Cursor(m_pMouseIcon);
				// The new cursor is assigned before the old one is disposed, so the control is not
				// left pointing at a disposed cursor.
				Cursor = m_CustomCursor;
				if (prev != null)
					prev.Dispose();
				// Rewinding lets the next rebuild read the icon from the start of the stream.
				m_pMouseIcon.Position = 0L;
			}
		}
		#endregion

        #region We Create
        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics graphics = pevent.Graphics;
            Rectangle clientRectangle = ClientRectangle;
            Color backColor = BackColor;
            // The whole client area is cleared to BackColor first, which is Transparent while
            // BackStyle is 0.
            graphics.Clear(backColor);
            bool flag = MouseIsDown();
            GraphicsState grfx = graphics.Save();
            // When the mouse is up but the drawn state differs from Checked, the base content is
            // drawn smaller. For example, a press draws the button down and sets m_DrawCheckState
            // true, while Checked stays false because OnClick does not toggle it. In that case a
            // focus rectangle is drawn 3 px inside the edge, and the base content is clipped 2 px
            // further in and shifted by 1 px.
            if (!flag && m_DrawCheckState != Checked)
            {
                Rectangle clientRectangle2 = clientRectangle;
                clientRectangle2.Inflate(-3, -3);
                ControlPaint.DrawFocusRectangle(graphics, clientRectangle2);
                clientRectangle2.Inflate(-2, -2);
                graphics.TranslateTransform(1f, 1f);
                graphics.SetClip(clientRectangle2);
            }
            // Base painting runs under that clip and offset; restoring the state removes them
            // before the picture and border are drawn.
            base.OnPaint(pevent);
            graphics.Restore(grfx);
            GraphicsState grfx2 = graphics.Save();
            // m_pImage goes with the client rectangle to TalretecCommon.CleanTransparency inside
            // its own saved state, so changes that call makes to the Graphics stay out of the
            // border drawing.
            TalretecCommon.CleanTransparency(m_pImage, graphics, clientRectangle, -1, -1, -1, false);
            graphics.Restore(grfx2);
            GraphicsState grfx3 = graphics.Save();
            // A held mouse button always gives a sunken border and marks the drawn state as
            // pressed; otherwise the border follows Checked, sunken when checked and raised when
            // not.
            if (flag)
            {
                ControlPaint.DrawBorder3D(graphics, clientRectangle, Border3DStyle.Sunken);
                m_DrawCheckState = true;
            }
            else
            {
                m_DrawCheckState = Checked;
                if (m_DrawCheckState)
                {
                    ControlPaint.DrawBorder3D(graphics, clientRectangle, Border3DStyle.Sunken);
                }
                else
                {
                    ControlPaint.DrawBorder3D(graphics, clientRectangle, Border3DStyle.Raised);
                }
            }
            graphics.Restore(grfx3);
        }
        #endregion

        #region "foucus"

        /// <summary>
        /// tab 키 이벤트 처리
        /// </summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Base key handling runs first and its result is returned unchanged; a Tab pressed
            // while focused is then also reported to the host as a KeyDown.
            bool result = base.ProcessCmdKey(ref msg, keyData);

            if (keyData == Keys.Tab && Focused)
            {
                m_pEvents.OnEvent_KeyDown(this, new System.Windows.Forms.KeyEventArgs(Keys.Tab));
            }
            return result;
        }
        #endregion "foucus"

        #region "drag & drop"

		/**
		 * @brief   드래그앤 드롭이 실행되는 Control에서 발생
		 */
        protected override void OnDragDrop(System.Windows.Forms.DragEventArgs drgevent)
        {
            // The drag handlers pass straight through to the base class.
            base.OnDragDrop(drgevent);
		}

		/**
		 * @brief   드래그앤 드롭하려는 객체가 Control에 들어왔을 때 발생
		 */
        protected override void OnDragEnter(System.Windows.Forms.DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
		}

		/**
		 * @brief   드래그앤 드롭 과정에서 Control을 벋어났을 때 발생
		 */
        protected virtual void OnDragLeave(System.Windows.Forms.DragEventArgs drgevent)
        {
            base.OnDragLeave(drgevent);
		}


		/**
		 * @brief   드래그앤 드롭하려는 객체가 Control 위에 있을 때 발생
		 */
        protected override void OnDragOver(System.Windows.Forms.DragEventArgs drgevent)
        {
			base.OnDragOver(drgevent);
		}

		#endregion

		#endregion

        #region "Validation"
        protected override void OnValidated(EventArgs e)
        {
            // AfterUpdate is raised only when the host did not cancel BeforeUpdate; base Validated
            // handlers run either way.
            if (!m_pEvents.CancelBeforeUpdate)
            {
                m_pEvents.OnEvent_AfterUpdate_TEST(this, e);
            }
            base.OnValidated(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
			// A null argument is replaced with a non-cancelled one, and the host's BeforeUpdate
			// sees the same object that base Validating handlers then get, so they see any Cancel
			// the host set.
			var cancelEventArgs = e ?? new CancelEventArgs(false);
            m_pEvents.OnEvent_BeforeUpdate_TEST(this, cancelEventArgs);
            base.OnValidating(cancelEventArgs);
        }
		#endregion
        #region "Key"
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // The host sees the key first; KeyPress handlers then get the same args, including any
            // change the host made to Handled or KeyChar.
            m_pEvents.OnEvent_KeyPress(this, e);
            base.OnKeyPress(e);
        }

        protected override void OnKeyUp(KeyEventArgs kevent)
        {
            base.OnKeyUp(kevent);
        }
		#endregion
        #region "Focus"
        protected override void OnEnter(EventArgs e)
        {
            // Enter and Exit go to the host before the base raises Enter and Leave.
            this.m_pEvents.OnEvent_Enter_TEST(this, e);
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            this.m_pEvents.OnEvent_Exit_TEST(this, e);
            base.OnLeave(e);
        }
        #endregion

        #region "Check Change"

        protected override void OnCheckedChanged(EventArgs e)
        {
            // Base CheckedChanged handlers run first; then CancelDoubleClick is reset and the
            // drawn state follows Checked before the host's Change event runs.
            base.OnCheckedChanged(e);
            m_pEvents.CancelDoubleClick = false;
            m_DrawCheckState = Checked;
            m_pEvents.OnEvent_Change_TEST(this, e);
        }

        #endregion

        #region "mouse event"
		protected override void OnMouseDown(MouseEventArgs mevent)
		{
            // A second click reports DblClick first; if CancelDoubleClick is set afterwards, the
            // press ends there, with no MouseDown sent to the host and no base handling.
            if (mevent.Clicks > 1)
            {
                m_pEvents.OnEvent_DblClick(this, mevent);
                if (m_pEvents.CancelDoubleClick)
                {
                    return;
                }
            }
            m_pEvents.OnEvent_MouseDown(this, mevent);
			base.OnMouseDown(mevent);
		}

		protected override void OnMouseMove(MouseEventArgs mevent)
		{
			// Mouse moves reach the host before base MouseMove handlers.
			m_pEvents.OnEvent_MouseMove(this, mevent);
			base.OnMouseMove(mevent);
		}
        #endregion
        #region "Others"
        /// <summary>
        /// Sets the button appearance, two states, fixed size and CausesValidation off, then the
        /// VBA-style defaults: BackStyle 1 (opaque), SpecialEffect 2, WordWrap true, and empty
        /// accelerator and group. m_BackColor takes the base's initial color so that BackStyle can
        /// restore it later. GetFlag is looked up two levels above the runtime type (for a
        /// ToggleButton that is ButtonBase) as a non-public instance method taking one int. If the
        /// lookup fails, only the debug assertion trips, and MouseIsDown returns false.
        /// </summary>
        private void InitializeComponent()
        {
            Appearance = Appearance.Button;
            ThreeState = false;
            ((ButtonBase)this).AutoSize = false;
            CausesValidation = false;

            m_pMouseIcon = null;
            m_MousePointer = 0;
            m_Accelerator = "";
            m_GroupName = "";
            m_WordWrap = true;
            m_SelectionMargin = 1;
            m_IntegralHeight = 1;
            m_BackStyle = 1;
            m_MultiSelect = 0;
            m_SpecialEffect = 2;
            m_Lock = false;
            m_HideSelection = true;
            m_AutoWordSelect = true;
            m_BorderSupress = false;

            m_BackColor = BackColor;
            m_DrawCheckState = Checked;

            GetFlag = GetType().BaseType.BaseType.GetMethod("GetFlag", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(int) }, null);
            Debug.Assert(GetFlag != null);
        }
        /// <summary>
        /// Calls ButtonBase's flag lookup with the WState_MouseIsDown value and converts the boxed
        /// result; with no GetFlag method or a null result it returns false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        private bool MouseIsDown()
        {
            object flag = null;
            bool bRet = false;
            flag = (GetFlag != null) ? GetFlag.Invoke(this, new object[] { 2 /*WState_MouseIsDown*/ }) : null;
            bRet = (flag != null) ? Convert.ToBoolean(flag) : false;
            return bRet;
        }
        #endregion
    }
}
