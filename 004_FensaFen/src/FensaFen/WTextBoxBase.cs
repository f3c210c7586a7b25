/*
 * A borderless RichTextBox that passes key, focus and paint work to its grandparent control when
 * it is not hosted on a form, and copies its window contents into a device context supplied with
 * message 15. WndProc records state from incoming messages in private flags (m_ValueTextChange,
 * m_InputImeState). OnTextChanged then reads those flags to decide whether to raise the event,
 * move the caret to the end and send message 15 to the grandparent. The Text setter and
 * OnTextChanged share m_TextChangedFlag.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using FensaFen;
using System.Drawing;
using System.Security;
using System.Runtime.ExceptionServices;

namespace FensaFen
{
	public class WTextBoxBase : RichTextBox
	{
		/// <summary>
		/// If InitializeComponent throws, the control is disposed before the exception propagates.
		/// </summary>
		public WTextBoxBase()		
		{
			bool initialized = false;
			try
			{
				this.InitializeComponent();
				initialized = true;
			}
			finally
			{
				if (!initialized)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Sends message 211 with wParam 1 and the width of a measured "A" in the current font, or
		/// 0 when margin is false. For example, if "A" measures 9 pixels, lParam is 9. The flag is
		/// stored first so OnFontChanged can reapply it, and reading Handle creates the window if
		/// needed.
		/// </summary>
		public unsafe void setSelectionMargin(bool margin)
		{
			this.m_SelectionMargin = margin;
			IntPtr hwnd = base.Handle;
			if (margin)
			{
				Size size = this.Size;
				Size size1;
				using (Graphics measureGraphics = this.CreateGraphics())
				{
					size1 = TextRenderer.MeasureText(measureGraphics, "A", this.Font, size, TextFormatFlags.NoPadding);
				}
				ushort width = (ushort)size1.Width;

				Module1.SendMessageW((HWND__*)hwnd.ToPointer(), 211u, 1u, width);
			}
			else
			{
				Module1.SendMessageW((HWND__*)hwnd.ToPointer(), 211u, 1u, 0);
			}
		}
		/// <summary>
		/// The grandparent sees the message first; base processing runs only when there is no
		/// grandparent or it does not handle the message.
		/// </summary>
		public override bool PreProcessMessage(ref Message msg)
		{
			bool flag;
			if (this.Parent == null || this.Parent.Parent == null)
			{
				flag = base.PreProcessMessage(ref msg);
			}
			else
			{
				flag = (!this.Parent.Parent.PreProcessMessage(ref msg) ? base.PreProcessMessage(ref msg) : true);
			}
			return flag;
		}
		


		public Rectangle InnerMargin
		{
			get
			{
				return this.m_InnerMargin;
			}
			set
			{
				this.m_InnerMargin = value;
			}
		}
		

		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				// Base TextChanged is raised here only if m_TextChangedFlag is still set after the
				// assignment, which happens when OnTextChanged ran while m_InputImeState was true
				// and skipped the event.
				if (!base.Text.Equals(value))
				{
					base.Text = value;
					if (this.m_TextChangedFlag)
					{
						base.OnTextChanged(EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Reports true regardless of visibility or enabled state when accessed through this type.
		/// </summary>
		public bool CanFocus
		{
			get
			{
				return true;
			}
		}

		public bool EnterKeyBehavior
		{
			get
			{
				return this.m_EnterKeyBehavior;
			}
			set
			{
				this.m_EnterKeyBehavior = value;
			}
		}

		public bool ChangeSelection
		{
			get
			{
				return this.m_ChangeSelection;
			}
			set
			{
				this.m_ChangeSelection = value;
			}
		}
		private void ReleaseResources()
		{
			IContainer container = this.components;
			if (container != null)
			{
				container.Dispose();
			}
		}


		protected override unsafe void WndProc(ref Message m)
		{
			// Message 1097 marks the next text change as one that moves the caret to the end, but
			// only when ChangeSelection is on and the window exists.
			if (m.Msg == 1097 && (m_ChangeSelection && base.Created))
			{
				this.m_ValueTextChange = true;
			}
			base.WndProc(ref m);
			int msg = m.Msg;
			if (msg == 269)
			{
				this.m_InputImeState = true;

			}
			else
			{
				if (msg == 270)
				{
					this.m_InputImeState = false;
				}
			}
			if (m.Msg != 15)
			{
				// Messages 7 and 8 are relayed with zero parameters to the grandparent only when
				// no form hosts this control.
				if (base.FindForm() == null && (m.Msg == 7 || m.Msg == 8))
				{
					Control parent = base.Parent != null ? base.Parent.Parent : null;
					if (parent != null)
					{
						IntPtr intPtr = parent.Handle;
						Module1.SendMessageW((HWND__*)intPtr.ToPointer(), (uint)m.Msg, 0u, 0);
					}
				}
			}
			else
			{
				if (object.ReferenceEquals((object)m.LParam, null))
				{
					return;
				}
				IntPtr lParam = m.LParam;
				// Under Mono lParam of a paint message is no device context.
				if (lParam.ToPointer() == null || Type.GetType("Mono.Runtime") != null)
				{
					return;
				}
				// LParam is used as the target device context. The client area is copied into it
				// at the offset given by InnerMargin's Left and Top, with the caret hidden during
				// the copy.
				Graphics graphic = Graphics.FromHwnd(base.Handle);
				Graphics graphic1 = Graphics.FromHdc(m.LParam);
				IntPtr hdc = graphic.GetHdc();
				IntPtr intPtr1 = graphic1.GetHdc();
				IntPtr hdc1 = intPtr1;
				void* pointer = intPtr1.ToPointer();
				void* pointer1 = hdc.ToPointer();

				IntPtr handle = base.Handle;
				Module1.HideCaret((HWND__*)handle.ToPointer());
				Rectangle clientRectangle = this.ClientRectangle;
				Rectangle rectangle = this.ClientRectangle;
				Module1.BitBlt((HDC__*)pointer, this.m_InnerMargin.Left, this.m_InnerMargin.Top, rectangle.Width, clientRectangle.Height, (HDC__*)pointer1, 0, 0, 13369376u);
				graphic1.ReleaseHdc(hdc1);
				graphic.ReleaseHdc(hdc);
				graphic1.Dispose();
				graphic.Dispose();
				IntPtr handle1 = base.Handle;
				Module1.ShowCaret((HWND__*)handle1.ToPointer());
			}
		}
		
		/// <summary>
		/// While m_InputImeState is set, the event is suppressed and m_TextChangedFlag stays true.
		/// Otherwise, after a change flagged by message 1097, the selection collapses to the end
		/// and message 15 is sent to the grandparent, if any.
		/// </summary>
		protected unsafe override void OnTextChanged(EventArgs e)
		{
			this.m_TextChangedFlag = true;
			if (!this.m_InputImeState)
			{
				base.OnTextChanged(e);
				if (this.m_ValueTextChange)
				{
					base.SelectionLength = 0;
					this.SelectionStart = base.TextLength;
					IntPtr handle = (this.Parent != null && this.Parent.Parent != null) ? this.Parent.Parent.Handle : IntPtr.Zero;
					void* pointer = handle.ToPointer();


					void* pointer2 = pointer;
					if (pointer != null)
					{
						Module1.SendMessageW((HWND__*)pointer2, 15u, 0u, 0);
					}
					this.m_ValueTextChange = false;
				}
				this.m_TextChangedFlag = false;
			}
			return;
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			// The margin width depends on the font, so it is remeasured.
			this.setSelectionMargin(this.m_SelectionMargin);
		}
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.IsInputKey = false;
			}
			base.OnPreviewKeyDown(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			int num;
			// flag (Tab) and num (Return) can be set only when no form hosts the control. On a
			// form, Enter with EnterKeyBehavior off moves focus to the next control; Ctrl+Enter
			// does not.
			bool flag = (base.FindForm() != null || e.KeyCode != Keys.Tab ? false : true);
			num = (base.FindForm() != null || e.KeyCode != Keys.Return ? 0 : 1);
			if (num == 1 && this.EnterKeyBehavior)
			{
				base.OnKeyDown(e);
			}
			else if (!flag || !this.AcceptsTab)
			{
				base.OnKeyDown(e);
				if (e.KeyCode == Keys.Return || flag)
				{
					if (!e.Control && base.FindForm() != null)
					{
						if (this.EnterKeyBehavior)
						{
							return;
						}
						else
						{
							e.Handled = true;
							base.FindForm().SelectNextControl(this, true, true, true, true);
						}
					}
				}
			}
			else
			{
				base.OnKeyDown(e);
			}
		}
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Backspace skips base handling, so KeyPress handlers never see it.
			if (e.KeyChar != '\b')
			{
				base.OnKeyPress(e);
			}
		}
		

		private void InitializeComponent()
		{
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			this.m_SelectionMargin = true;
			this.m_ValueTextChange = false;
			this.m_InputImeState = false;
			this.m_TextChangedFlag = false;
			this.m_ChangeSelection = true;
			this.BorderStyle = BorderStyle.None;
			this.LanguageOption = this.LanguageOption | RichTextBoxLanguageOptions.UIFonts;
		}

		/// <summary>
		/// The base disposal runs even if disposing components throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (!disposing)
			{
				base.Dispose(false);
			}
			else
			{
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
		private Rectangle m_InnerMargin;

		private IContainer components;

		private bool m_SelectionMargin;

		private bool m_ValueTextChange;

		private bool m_TextChangedFlag;

		private bool m_EnterKeyBehavior;

		private bool m_InputImeState;

		private bool m_ChangeSelection;
	}
}
