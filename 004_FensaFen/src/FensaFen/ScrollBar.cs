/*
 * Wraps a vertical and a horizontal Windows Forms scroll bar in one user control and shows only
 * one of them, chosen at paint time from Orientation or from the control's shape. Both bars share
 * Min, Max, Value and step sizes, so switching orientation keeps the position. The constructor
 * only builds the bars; OnLoadedResource must be called afterwards to connect their ValueChanged
 * and Scroll events to the WScrollEvent object that reports Change, Scroll, Click, KeyDown and
 * Zoom to the host. When the control is not inside a Windows Forms form, WndProc also forwards its
 * window messages to that event object.
 */
using System;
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

/// <summary>
/// Both inner bars dock to fill the control and overlap, and ScrollBar_Paint decides which one is
/// visible; m_Value holds the last value reported, which stops the two bars from echoing changes
/// back and forth.
/// </summary>
public class ScrollBar : UserControl, IControl
{
	private unsafe IClass* m_pClass;

	private WScrollEvent m_pEvents;

	private Stream m_pMouseIcon;

	private Cursor m_CustomCursor;

	private int m_MousePointer;

	private int m_BackStyle;

	private int m_Orientation;

	private int m_Value;

	private int m_SmallChange;

	private int m_LargeChange;

	private int m_Delay;

	private int m_PrevEnabled;

	private int m_NextEnabled;

	private bool m_ProportionalThumb;

	private IContainer components;

	private VScrollBar vScrollBar;

	private HScrollBar hScrollBar;

	public unsafe IClass* talretecVBAClass => m_pClass;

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

	/// <summary>
	/// The getter reads whichever bar is visible and returns 0 when neither is. The setter ignores
	/// a value above the shared Maximum and writes it to both bars.
	/// </summary>
	public unsafe int scrollValue
	{
		get
		{
			if (vScrollBar.Visible)
			{
				return vScrollBar.Value;
			}
			if (hScrollBar.Visible)
			{
				return hScrollBar.Value;
			}
			return 0;
		}
		set
		{
			if (vScrollBar.Maximum >= value)
			{
				if (hScrollBar.Visible)
				{
					hScrollBar.Value = value;
				}
				vScrollBar.Value = value;
				hScrollBar.Value = value;
				// With no parent form, the control sends message 15 to its own handle right away
				// so the new position is drawn.
				if (FindForm() == null)
				{
					HWND__* hWnd = (HWND__*)((IntPtr)Handle).ToPointer();
					Module1.SendMessageW(hWnd, 15u, 0u, 0);
				}
			}
		}
	}

	public int Max
	{
		get
		{
			if (vScrollBar.Visible)
			{
				return vScrollBar.Maximum;
			}
			if (hScrollBar.Visible)
			{
				return hScrollBar.Maximum;
			}
			return 0;
		}
		set
		{
			// Lowers Minimum first when the new Maximum is below it, so Minimum never exceeds
			// Maximum; with Min 5, setting Max to 2 makes both 2.
			if (Min > value)
			{
				vScrollBar.Minimum = value;
				hScrollBar.Minimum = value;
			}
			vScrollBar.Maximum = value;
			hScrollBar.Maximum = value;
		}
	}

	public int Min
	{
		get
		{
			if (vScrollBar.Visible)
			{
				return vScrollBar.Minimum;
			}
			if (hScrollBar.Visible)
			{
				return hScrollBar.Minimum;
			}
			return 0;
		}
		set
		{
			// Raises Maximum first when the new Minimum is above it; with Max 10, setting Min to
			// 20 makes both 20, and the equal range then resets both step sizes to 1.
			if (Max < value)
			{
				vScrollBar.Maximum = value;
				hScrollBar.Maximum = value;
			}
			vScrollBar.Minimum = value;
			hScrollBar.Minimum = value;
			if (Min == Max)
			{
				SetSmallChange(1);
				SetLargeChange(1);
			}
		}
	}

	public int Orientation
	{
		get
		{
			return m_Orientation;
		}
		set
		{
			m_Orientation = value;
			Invalidate();
		}
	}

	public int LargeChange
	{
		get
		{
			return m_LargeChange;
		}
		set
		{
			SetLargeChange(value);
		}
	}

	public int SmallChange
	{
		get
		{
			return m_SmallChange;
		}
		set
		{
			SetSmallChange(value);
		}
	}

	public int Delay
	{
		get
		{
			return m_Delay;
		}
		set
		{
			m_Delay = value;
		}
	}

	public int PrevEnabled
	{
		get
		{
			return m_PrevEnabled;
		}
		set
		{
			m_PrevEnabled = value;
		}
	}

	public int NextEnabled
	{
		get
		{
			return m_NextEnabled;
		}
		set
		{
			m_NextEnabled = value;
		}
	}

	public bool ProportionalThumb
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_ProportionalThumb;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			m_ProportionalThumb = value;
		}
	}

	public int BackStyle
	{
		get
		{
			return m_BackStyle;
		}
		set
		{
			m_BackStyle = value;
		}
	}

	public VScrollBar VScrollBar => vScrollBar;

	public HScrollBar HScrollBar => hScrollBar;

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
	/// If creating the event object or the child bars throws, flag stays false and the base control
	/// is disposed before the exception propagates.
	/// </summary>
	public unsafe ScrollBar(ITalretecVBADispatch* pDispatch, WControl* pControl)
	{
		m_pClass = pDispatch->pClass;
		bool flag = default(bool);
		try
		{
			m_pEvents = new WScrollEvent(pDispatch, pControl);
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

	/// <summary>
	/// Subscribes both bars to the same handlers, so the host gets Scroll from either bar and
	/// Change from whichever bar is visible. Before this call, value changes reach no host event.
	/// </summary>
	public virtual void OnLoadedResource()
	{
		m_pEvents.initializeEvents(this);
		Control[] controls = new Control[2] { vScrollBar, hScrollBar };
		((ITransparentEventsBaseCore)(object)m_pEvents.TransparentEvent).AddControls(controls);
		vScrollBar.ValueChanged += vScrollBar_ValueChanged;
		hScrollBar.ValueChanged += hScrollBar_ValueChanged;
		base.SizeChanged += ScrollBar_SizeChanged;
		base.Paint += ScrollBar_Paint;
		vScrollBar.Scroll += m_pEvents.OnEvent_Scroll;
		hScrollBar.Scroll += m_pEvents.OnEvent_Scroll;
		m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);
	}

	public virtual void OnClick()
	{
		m_pEvents.OnEvent_Click(this, EventArgs.Empty);
	}

	private void DisposeResources()
	{
		components?.Dispose();
		m_pEvents?.Dispose();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
	{
		// Base processing runs first; Tab is then reported to the host only while this control or
		// one of its bars has focus.
		bool result = base.ProcessCmdKey(ref msg, keyData);
		if (keyData == Keys.Tab && (Focused || ContainsFocus))
		{
			m_pEvents.OnEvent_KeyDown(this, new KeyEventArgs(Keys.Tab));
		}
		return result;
	}

	protected override void OnTabIndexChanged(EventArgs e)
	{
		// Copies the container's TabIndex to both inner bars so the visible one takes the same
		// place in tab order.
		vScrollBar.TabIndex = base.TabIndex;
		hScrollBar.TabIndex = base.TabIndex;
		base.OnTabIndexChanged(e);
	}

	protected override unsafe void WndProc(ref System.Windows.Forms.Message m)
	{
		base.WndProc(ref m);
		// For message 71 the code reads lParam as a tagWINDOWPOS, takes the ints at byte offsets
		// 16 and 20 as a width and height, and reports them as a Size zoom.
		if (m.Msg == WEvent.WM_WINDOWPOSCHANGED && m.LParam != IntPtr.Zero && FindForm() == null && m_pEvents != null)
		{
			IntPtr lParam = m.LParam;
			tagWINDOWPOS* ptr = (tagWINDOWPOS*)lParam.ToPointer();
			SizeF size = new SizeF(*(int*)((byte*)ptr + 16), *(int*)((byte*)ptr + 20));
			m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Size, size));
		}
		// Outside a form, every message is also passed on to the host once the window exists and
		// until it is disposed.
		if (FindForm() == null && !IsDisposed && Created)
		{
			m_pEvents.ActiveXControlSendMessage(ref m);
		}
	}

	protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
	{
		base.ScaleControl(factor, specified);
		m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
	}

	/// <summary>
	/// Max is set before Min, so the range becomes 0 to 32767 without hitting the Min &gt; Max
	/// branch. Orientation -1 lets the control's shape pick the bar.
	/// </summary>
	private void InitializeComponent()
	{
		vScrollBar = new VScrollBar();
		hScrollBar = new HScrollBar();
		SuspendLayout();
		vScrollBar.Dock = DockStyle.Fill;
		vScrollBar.Location = new Point(0, 0);
		vScrollBar.Size = new Size(100, 100);
		vScrollBar.TabStop = true;
		hScrollBar.Dock = DockStyle.Fill;
		hScrollBar.Location = new Point(0, 0);
		hScrollBar.Size = new Size(100, 100);
		hScrollBar.TabStop = true;
		base.AutoScaleDimensions = new SizeF(7f, 12f);
		base.AutoScaleMode = AutoScaleMode.Inherit;
		base.AutoSize = true;
		base.Controls.Add(hScrollBar);
		base.Controls.Add(vScrollBar);
		base.Name = "UserControl2";
		base.Size = new Size(100, 100);
		ResumeLayout(performLayout: false);
		base.TabStop = true;
		m_pMouseIcon = null;
		m_MousePointer = 0;
		m_Orientation = -1;
		Max = 32767;
		Min = 0;
		m_Value = 0;
		SmallChange = 1;
		LargeChange = 1;
		m_Delay = 50;
		m_PrevEnabled = 0;
		m_NextEnabled = 0;
		m_BackStyle = 1;
		m_ProportionalThumb = true;
	}

	/// <summary>
	/// Applies only when MousePointer is 99 and an icon stream is set, so it runs from both setters
	/// and works in either order. The stream is rewound to 0 so it can be read again later.
	/// </summary>
	private void CustomMouseIcon()
	{
		if (m_MousePointer == 99 && m_pMouseIcon != null)
		{
			Stream pMouseIcon = m_pMouseIcon;
			Cursor cursor = new Cursor(pMouseIcon);
			Cursor = cursor;
			m_CustomCursor?.Dispose();
			m_CustomCursor = cursor;
			m_pMouseIcon.Position = 0L;
		}
	}

	private void ScrollBar_Paint(object sender, PaintEventArgs e)
	{
		// Orientation -1 picks by shape: at 200 by 20 the control is wider than tall, so the
		// horizontal bar shows. Other values leave visibility as it was.
		switch (m_Orientation)
		{
		case 0:
			vScrollBar.Visible = true;
			hScrollBar.Visible = false;
			break;
		case 1:
			vScrollBar.Visible = false;
			hScrollBar.Visible = true;
			break;
		case -1:
			if (base.Width > base.Height)
			{
				vScrollBar.Visible = false;
				hScrollBar.Visible = true;
			}
			else
			{
				vScrollBar.Visible = true;
				hScrollBar.Visible = false;
			}
			break;
		}
		// Only the visible bar keeps TabStop, so tabbing never lands on the hidden one.
		if (vScrollBar.Visible)
		{
			vScrollBar.TabStop = true;
			hScrollBar.TabStop = false;
		}
		else if (hScrollBar.Visible)
		{
			hScrollBar.TabStop = true;
			vScrollBar.TabStop = false;
		}
	}

	private void ScrollBar_SizeChanged(object sender, EventArgs e)
	{
	}

	private void hScrollBar_ValueChanged(object sender, EventArgs e)
	{
		// Copies the new value to the other bar; that bar's handler then finds m_Value already
		// equal and returns, so Change is raised once, by the visible bar only.
		if (m_Value != hScrollBar.Value)
		{
			int value = (m_Value = hScrollBar.Value);
			SetValueVScrollBar(value);
			if (hScrollBar.Visible)
			{
				m_pEvents.OnEvent_Change(this, e);
			}
		}
	}

	private void vScrollBar_ValueChanged(object sender, EventArgs e)
	{
		if (m_Value != vScrollBar.Value)
		{
			int value = (m_Value = vScrollBar.Value);
			SetValueHScrollBar(value);
			if (vScrollBar.Visible)
			{
				m_pEvents.OnEvent_Change(this, e);
			}
		}
	}

	public void SetValueVScrollBar(int val)
	{
		vScrollBar.Value = val;
	}

	public void SetValueHScrollBar(int val)
	{
		hScrollBar.Value = val;
	}

	public void SetSmallChange(int val)
	{
		val = Math.Abs(val);
		m_SmallChange = val;
		vScrollBar.SmallChange = val;
		hScrollBar.SmallChange = m_SmallChange;
	}

	public void SetLargeChange(int val)
	{
		// Negative steps are made positive, so -5 becomes 5.
		val = Math.Abs(val);
		m_LargeChange = val;
		vScrollBar.LargeChange = val;
		hScrollBar.LargeChange = m_LargeChange;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// The base class is disposed through finally even when releasing the inner components or
		// the event object throws.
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
