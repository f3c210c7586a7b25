/*
 * Extends the Windows Forms tab control with host-facing properties (picture, mouse icon, tooltip
 * text, tab orientation and style) and forwards selection, click, key and zoom events to a
 * WUIControlEvent object. WndProc handles some notification messages itself and raises the
 * Selecting, Selected and SelectedIndexChanged sequence, using a value kept in Module1.bqb between
 * two notifications. OnLoadedResource must run after construction to connect events and register
 * the tab pages present at that time for mouse events. The control owns its picture and mouse icon
 * streams and closes them when disposed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Windows.Forms;
using TalretecVBA;
using FensaFen;

namespace FensaFen;

public class TabStrip : TabControl, IControl
{
	private unsafe IClass* m_pClass;

	private WUIControlEvent m_pEvents;

	private string m_Tooltip;

	private Stream m_pImage;

	private Stream m_pMouseIcon;

	private Cursor m_pCustomCursor;

	private int m_MousePointer;

	private int m_TabOrientation;

	private int m_TabStyle;

	private int m_TabFixedWidth;

	private int m_TabFixedHeight;

	private IContainer components;

	protected override bool ShowFocusCues
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return true;
		}
	}

	public unsafe IClass* talretecVBAClass => m_pClass;

	public Stream Picture
	{
		get
		{
			return m_pImage;
		}
		set
		{
			m_pImage = value;
			// Repaints only after the window exists; before that the stored stream is simply used
			// at first paint.
			if (base.Created)
			{
				Invalidate();
			}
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
			m_pMouseIcon = value;
			CustomMouseIcon();
		}
	}

	public int MousePointer
	{
		get
		{
			return m_MousePointer;
		}
		set
		{
			Module1.hpk(this, value);
			m_MousePointer = value;
			CustomMouseIcon();
		}
	}

	public int TabOrientation
	{
		get
		{
			return m_TabOrientation;
		}
		set
		{
			m_TabOrientation = value;
			// Values 0 to 3 map to Top, Bottom, Left and Right; any other value is stored but
			// leaves the alignment unchanged.
			switch (value)
			{
			case 0:
				Alignment = TabAlignment.Top;
				break;
			case 1:
				Alignment = TabAlignment.Bottom;
				break;
			case 2:
				Alignment = TabAlignment.Left;
				break;
			case 3:
				Alignment = TabAlignment.Right;
				break;
			}
			initializeTabWidth();
		}
	}

	public int TabStyle
	{
		get
		{
			return m_TabStyle;
		}
		set
		{
			m_TabStyle = value;
			// 0 gives normal tabs and 1 gives buttons; other values change only the stored number.
			switch (value)
			{
			case 0:
				Appearance = TabAppearance.Normal;
				break;
			case 1:
				Appearance = TabAppearance.Buttons;
				break;
			}
			initializeTabWidth();
		}
	}

	public int TabFixedWidth => m_TabFixedWidth;

	public int TabFixedHeight => m_TabFixedHeight;

	public string Tooltip
	{
		get
		{
			return m_Tooltip;
		}
		set
		{
			m_Tooltip = value;
		}
	}

	public virtual bool IsLoadedResource
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_pEvents?.LoadedResource ?? false;
		}
	}

	public virtual Size ControlSize
	{
		set
		{
			if (m_pEvents != null)
			{
				m_pEvents.OrgSize = value;
			}
			base.Size = value;
		}
	}

	public virtual Font ControlFont
	{
		set
		{
			if (m_pEvents != null)
			{
				m_pEvents.OrgFont = value;
			}
			base.Font = value;
		}
	}

	/// <summary>
	/// If creating the event object or initializing throws, the base control is disposed before the
	/// exception propagates.
	/// </summary>
	public unsafe TabStrip(ITalretecVBADispatch* pDispatch, WControl* pControl)
	{
		m_pClass = pDispatch->pClass;
		bool flag = default(bool);
		try
		{
			m_pEvents = new WUIControlEvent(pDispatch, pControl);
			InitializeComponent();
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(disposing: true);
			}
		}
	}

	public virtual void OnLoadedResource()
	{
		m_pEvents.initializeEvents(this);
		m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);
		WTransparentEvents transparentEvent = (WTransparentEvents)(object)m_pEvents.TransparentEvent;
		// Tooltips are enabled only when FormToolTip holds non-empty text for this control.
		transparentEvent.AllowToolTip = !string.IsNullOrEmpty(FormToolTip.GetToolTip(this));
		// Only pages that exist now are registered, so pages added later get no mouse-event
		// forwarding.
		for (int i = 0; i < TabCount; i++)
		{
			TabPage control = (TabPage)((IList)GetItems())[i];
			transparentEvent.AddControlToMouseEvent(control);
		}
	}

	public virtual void OnClick()
	{
		m_pEvents.OnEvent_Click(this, EventArgs.Empty);
	}

	private void DisposeResources()
	{
		components?.Dispose();
		m_pEvents?.Dispose();
		// Both streams are closed here, so a stream assigned to Picture or MouseIcon must not be
		// used by the caller after disposal.
		m_pImage?.Close();
		m_pMouseIcon?.Close();
		m_pCustomCursor?.Dispose();
	}

	protected override unsafe void WndProc(ref System.Windows.Forms.Message m)
	{
		// While focus is outside the control, the int at byte offset 8 of lParam picks the case;
		// other codes, or focus inside, fall through to base handling.
		if (m.Msg == 78 || m.Msg == 8270)
		{
			if (!ContainsFocus)
			{
				IntPtr lParam = m.LParam;
				uint num = (uint)(*(int*)((byte*)lParam.ToPointer() + 8));
				if (num == 4294966744u)
				{
					IntPtr hWnd = m.HWnd;
					HWND__* hWnd2 = (HWND__*)hWnd.ToPointer();
					Module1.bqb = Module1.SendMessageW(hWnd2, 4875u, 0u, 0);
					return;
				}
				if (num == 4294966745u)
				{
					TabControlCancelEventArgs tabControlCancelEventArgs = new TabControlCancelEventArgs(base.SelectedTab, base.SelectedIndex, cancel: false, TabControlAction.Selecting);
					OnSelecting(tabControlCancelEventArgs);
					// If no Selecting handler cancels, Selected and then SelectedIndexChanged are
					// raised; otherwise 4876 is sent with the value saved earlier in Module1.bqb.
					if (!tabControlCancelEventArgs.Cancel)
					{
						OnSelected(new TabControlEventArgs(base.SelectedTab, base.SelectedIndex, TabControlAction.Selected));
						OnSelectedIndexChanged(EventArgs.Empty);
						return;
					}
					IntPtr hWnd = m.HWnd;
					uint lParam2 = (uint)Module1.bqb;
					HWND__* hWnd2 = (HWND__*)hWnd.ToPointer();
					Module1.SendMessageW(hWnd2, 4876u, lParam2, 0);
					return;
				}
			}
		}
		else if (m.Msg == 296)
		{
			// Message 296 repaints the control and its pages and is not passed to the base class.
			Invalidate(invalidateChildren: true);
			return;
		}
		base.WndProc(ref m);
		if (m.Msg == WEvent.WM_WINDOWPOSCHANGED && m.LParam != IntPtr.Zero && FindForm() == null && m_pEvents != null)
		{
			IntPtr lParam = m.LParam;
			tagWINDOWPOS* ptr = (tagWINDOWPOS*)lParam.ToPointer();
			// Message 71's lParam is read as a tagWINDOWPOS; the ints at offsets 16 and 20 are
			// reported as a Size zoom.
			SizeF size = new SizeF(*(int*)((byte*)ptr + 16), *(int*)((byte*)ptr + 20));
			m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Size, size));
		}
		if (FindForm() == null && !IsDisposed && Created)
		{
			m_pEvents.ActiveXControlSendMessage(ref m);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
	{
		bool result = base.ProcessCmdKey(ref msg, keyData);
		// Unlike the scroll bar, Tab is reported only when the strip itself has focus, not a
		// control on one of its pages.
		if (keyData == Keys.Tab && Focused)
		{
			m_pEvents.OnEvent_KeyDown(this, new KeyEventArgs(Keys.Tab));
		}
		return result;
	}

	protected override void OnSelectedIndexChanged(EventArgs e)
	{
		base.OnSelectedIndexChanged(e);
		// Every index change, including the one raised from WndProc, reaches the host as Change
		// after the base handlers.
		m_pEvents.OnEvent_Change(this, e);
	}

	protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
	{
		base.ScaleControl(factor, specified);
		m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
	}

	private void InitializeComponent()
	{
		base.SizeMode = TabSizeMode.Normal;
		base.ShowToolTips = true;
		initializeTabWidth();
	}

	private void CustomMouseIcon()
	{
		if (m_MousePointer == 99 && m_pMouseIcon != null)
		{
			Stream pMouseIcon = m_pMouseIcon;
			Cursor cursor = new Cursor(pMouseIcon);
			Cursor = cursor;
			m_pCustomCursor?.Dispose();
			m_pCustomCursor = cursor;
			m_pMouseIcon.Position = 0L;
		}
	}

	private unsafe void initializeTabWidth()
	{
		// Reading Handle creates the window if needed, so calling this from the constructor
		// creates the window early; message 4913 is then sent with lParam 10.
		IntPtr handle = Handle;
		HWND__* hWnd = (HWND__*)handle.ToPointer();
		Module1.SendMessageW(hWnd, 4913u, 0u, 10);
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// The base class is disposed through finally even if releasing resources throws.
		if (disposing)
		{
			try
			{
				DisposeResources();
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
