/*
 * Wraps a WinForms UserControl around a bordered group box so that it can act as a frame for the
 * host that creates it through unmanaged dispatch and control pointers. Child controls, the
 * caption, colours and border settings are passed through to the inner group box, while picture,
 * cursor and zoom state is kept on the frame. A WOptionFrameEvent object created in the
 * constructor carries the frame's events; OnLoadedResource must run before those events are wired
 * and before the picture is painted. Window messages and scaling are reported back through that
 * object. WFormEvent applies the same event layer to a whole Form and adds the arguments for a
 * query-close event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using TalretecVBA;

namespace FensaFen
{
	public class Frame : UserControl, IControl
	{
		private unsafe IClass* m_pClass;
		private WOptionFrameEvent m_pEvents;
		private Container components;
		private GroupBoxBase groupBox;
		private Stream m_pImage;
		private Stream m_pMouseIcon;
		private Color m_BorderColor;
		private int m_BorderStyle;
		private int m_SpecialEffect;
		private int m_MousePointer;
		private int m_PictureAlignment;
		private int m_PictureSizeMode;
		private int m_keepScrollBarsVisible;
		private int m_scrollBars;
		private bool m_PictureTiling;
		private Control.ControlCollection m_pControls;
		private Cursor m_customCursor;

		public unsafe Frame(ITalretecVBADispatch* pDispatch, WControl* pControl)
		{
			// The class pointer is the 32-bit value stored eight bytes into the dispatch
			// structure.
			IClass* ptr = (IClass*)(*(int*)((byte*)pDispatch + 8));
			this.m_pClass = ptr;
			this.m_pControls = null;
			// The flag is set only after both steps succeed, so if either one throws, the finally
			// block disposes the half-built control before the exception propagates.
			bool flag = false;
			try
			{
				this.m_pEvents = new WOptionFrameEvent(pDispatch, pControl);
				this.InitializeComponent();
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public unsafe IClass* talretecVBAClass
		{
			get
			{
				return this.m_pClass;
			}
		}

		public Color BorderColor
		{
			get
			{
				return this.groupBox.BorderColor;
			}
			set
			{
				this.groupBox.BorderColor = value;
			}
		}

		public new Control.ControlCollection Controls
		{
			get
			{
				// m_pControls is assigned only at the end of InitializeComponent, so until then
				// callers get the UserControl's own collection, which is where the group box
				// itself is added; after that, new children go into the group box's panel.
				if (this.m_pControls != null)
				{
					return this.groupBox.Panel.Controls;
				}
				return base.Controls;
			}
		}

		public Stream Picture
		{
			get
			{
				return this.m_pImage;
			}
			set
			{
				this.m_pImage = value;
				if (this.Created)
				{
					this.Invalidate(true);
				}
			}
		}

		public Stream MouseIcon
		{
			get
			{
				return this.m_pMouseIcon;
			}
			set
			{
				this.m_pMouseIcon = value;
				this.CustomMouseIcon();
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
				base.Text = value;
				((GroupBox)this.groupBox).Text = value;
			}
		}

		public int BorderType
		{
			get
			{
				return this.groupBox.BorderType;
			}
			set
			{
				this.groupBox.BorderType = value;
			}
		}

		public int SpecialEffect
		{
			get
			{
				return this.groupBox.SpecialEffect;
			}
			set
			{
				this.groupBox.SpecialEffect = value;
			}
		}

		public int MousePointer
		{
			get
			{
				return this.m_MousePointer;
			}
			set
			{
				// The cursor is rebuilt after the new value is stored, so setting MouseIcon and
				// MousePointer in either order ends with the custom cursor applied.
				Module1.hpk(this, value);
				this.m_MousePointer = value;
				this.CustomMouseIcon();
			}
		}

		public int PictureAlignment
		{
			get
			{
				return this.m_PictureAlignment;
			}
			set
			{
				this.m_PictureAlignment = value;
				if (this.Created)
				{
					this.Refresh();
				}
			}
		}

		public int PictureSizeMode
		{
			get
			{
				return this.m_PictureSizeMode;
			}
			set
			{
				this.m_PictureSizeMode = value;
				if (this.Created)
				{
					this.Refresh();
				}
			}
		}

		public bool PictureTiling
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_PictureTiling;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_PictureTiling = value;
				if (this.Created)
				{
					this.Invalidate(true);
				}
			}
		}

		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
				this.groupBox.ForeColor = value;
			}
		}

		public int KeepScrollBarsVisible
		{
			get
			{
				return this.m_keepScrollBarsVisible;
			}
			set
			{
				this.m_keepScrollBarsVisible = value;
				// The current scroll-bar value is assigned again so that it is reapplied under the
				// new keep-visible setting.
				this.ScrollBars = this.m_scrollBars;
			}
		}

		public int ScrollBars
		{
			get
			{
				return this.m_scrollBars;
			}
			set
			{
				this.m_scrollBars = value;
			}
		}

		public new bool Enabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.Enabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.groupBox.Enabled = value;
				base.Enabled = value;
			}
		}

		public virtual bool IsLoadedResource
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result;
				WOptionFrameEvent wOptionFrameEvent = this.m_pEvents;
				if (wOptionFrameEvent != null)
				{
					// Without an events object the frame reports that it is not loaded.
					result = wOptionFrameEvent.LoadedResource;
				}
				else
				{
					result = false;
				}
				return result;
			}
		}

		public virtual Size ControlSize
		{
			set
			{
				WOptionFrameEvent wOptionFrameEvent = this.m_pEvents;
				if (wOptionFrameEvent != null)
				{
					// The size is recorded as the original size on the events object before it is
					// applied.
					wOptionFrameEvent.OrgSize = value;
				}
				this.Size = value;
			}
		}

		public virtual Font ControlFont
		{
			set
			{
				WOptionFrameEvent wOptionFrameEvent = this.m_pEvents;
				if (wOptionFrameEvent != null)
				{
					wOptionFrameEvent.OrgFont = value;
				}
				this.Font = value;
			}
		}

		public virtual void OnLoadedResource()
		{
			// The events object must exist here; the event hooks are set up first, the panel and
			// group box are then registered with it, and Loaded is raised before painting is
			// hooked, so the picture is drawn only after loading.
			this.m_pEvents.initializeEvents((object)this);
			this.m_pEvents.AddPassCtrl(this.groupBox.Panel);
			this.m_pEvents.AddPassCtrl(this.groupBox);
			this.m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);
			this.groupBox.Paint += new PaintEventHandler(this.Panel_Paint);
		}

		public virtual void OnClick()
		{
			this.m_pEvents.OnEvent_Click(this, EventArgs.Empty);
		}

		private void ReleaseResources()
		{
			IDisposable disposable = this.components;
			if (disposable != null)
			{
				disposable.Dispose();
			}
			disposable = this.m_pEvents;
			if (disposable != null)
			{
				disposable.Dispose();
			}
			Stream stream = this.m_pImage;
			if (stream != null)
			{
				stream.Close();
			}
			stream = this.m_pMouseIcon;
			if (stream != null)
			{
				stream.Close();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			string toolTip = FormToolTip.GetToolTip(this);
			if (!string.IsNullOrEmpty(toolTip))
			{
				FormToolTip.AddToolTip(this.groupBox, toolTip);
				FormToolTip.AddToolTip(this.groupBox.Panel, toolTip);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool result = base.ProcessCmdKey(ref msg, keyData);
			// The base result is kept unchanged; Tab is reported as a key-down only when the frame
			// itself, not a child, has focus.
			if (keyData == Keys.Tab && this.Focused)
			{
				this.m_pEvents.OnEvent_KeyDown(this, new KeyEventArgs(Keys.Tab));
			}
			return result;
		}

		protected override unsafe void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// This applies only when the frame is not hosted in a Form; the new width and height
			// from WINDOWPOS go out as a Size-type zoom, e.g. a resize to 300×200 sends a factor
			// of (300, 200).
			if (m.Msg == WEvent.WM_WINDOWPOSCHANGED && m.LParam != IntPtr.Zero && this.FindForm() == null && this.m_pEvents != null)
			{
				IntPtr param = m.LParam;
				tagWINDOWPOS* ptr = (tagWINDOWPOS*)param.ToPointer();
				SizeF factor = new SizeF((float)ptr->cx, (float)ptr->cy);
				this.m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Size, factor));
			}
			// Outside a Form, every message is also forwarded once the handle exists and the
			// control is not disposed.
			if (this.FindForm() == null && !this.IsDisposed)
			{
				if (this.Created)
				{
					this.m_pEvents.ActiveXControlSendMessage(ref m);
				}
			}
		}

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			// Unlike the WndProc path, this sends a Factor-type zoom carrying the scale ratio
			// itself, e.g. (1.5, 1.5).
			this.m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
		}

		private void InitializeComponent()
		{
			this.SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, true);
			System.Windows.Forms.Control.ControlCollection controls = base.Controls;
			GroupBoxBase groupBoxBase = new GroupBoxBase();
			this.groupBox = groupBoxBase;
			groupBoxBase.UseCompatibleTextRendering = false;
			this.groupBox.SuspendLayout();
			this.SuspendLayout();
			this.groupBox.Dock = DockStyle.Fill;
			Point point = new Point(44, 50);
			SizeF sizeF = new SizeF(7f, 12f);
			this.groupBox.Location = point;
			this.groupBox.Name = "groupBox";
			Size size = new Size(196, 127);
			this.groupBox.Size = size;
			this.groupBox.TabIndex = 0;
			this.groupBox.TabStop = false;
			this.AutoScaleDimensions = sizeF;
			this.AutoScaleMode = AutoScaleMode.Inherit;
			controls.Add(this.groupBox);
			this.Name = "Frame";
			Size size2 = new Size(503, 386);
			this.Size = size2;
			this.groupBox.ResumeLayout(false);
			this.ResumeLayout(false);
			this.m_pMouseIcon = null;
			this.m_MousePointer = 0;
			this.m_PictureAlignment = 2;
			this.m_PictureSizeMode = 0;
			this.m_BorderStyle = 0;
			this.m_SpecialEffect = 3;
			this.m_PictureTiling = false;
			this.m_pControls = this.groupBox.Panel.Controls;
		}

		private void CustomMouseIcon()
		{
			// Only the pointer value 99 builds a cursor from the icon stream.
			if (this.m_MousePointer == 99)
			{
				Stream pMouseIcon = this.m_pMouseIcon;
				if (pMouseIcon != null)
				{
					Cursor cursor = new Cursor(pMouseIcon);
					// The new cursor is assigned before the old one is disposed, so the control
					// never holds a disposed cursor.
					this.Cursor = cursor;
					if (this.m_customCursor != null)
					{
						this.m_customCursor.Dispose();
					}
					this.m_customCursor = cursor;
					// The stream is rewound so that a later call can read the icon again.
					this.m_pMouseIcon.Position = 0L;
				}
			}
		}

		private void Panel_Paint(object sender, PaintEventArgs e)
		{
			Size clientSize = this.groupBox.Panel.ClientSize;
			Point location = this.groupBox.Panel.Location;
			Rectangle rectangle = new Rectangle(location, clientSize);
			Rectangle rectangle2 = rectangle;
			// The clip is the panel's rectangle in group-box coordinates grown by one pixel on
			// each side, and the origin is moved to the panel's corner; e.g. a panel at (3,16) of
			// size 190×108 clips to (2,15,192,110).
			rectangle2.Inflate(1, 1);
			e.Graphics.SetClip(rectangle2);
			e.Graphics.TranslateTransform((float)rectangle.X, (float)rectangle.Y);
			Rectangle clientRectangle = this.ClientRectangle;
			Module1.ctv(this.m_pImage, e.Graphics, clientRectangle, this.m_PictureAlignment, -1, this.m_PictureSizeMode, this.m_PictureTiling);
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					// base.Dispose(true) runs in the finally block even if releasing resources
					// throws; the return inside the try still passes through that finally.
					this.ReleaseResources();
					return;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			base.Dispose(false);
		}
	}
	public partial class WFormEvent : WOptionFrameEvent
	{
		public unsafe WFormEvent(ITalretecVBADispatch* pDispatch, WControl* pControl) : base(pDispatch, pControl)
		{
		}

		private void ReleaseResources()
		{
		}

		public override void initializeEvents(object pObject)
		{
			// The object must be a Form, or the cast throws; Activate and Terminate are hooked
			// here, before the base class adds its own handlers.
			Form form = (Form)pObject;
			form.Shown += new EventHandler(this.OnEvent_Activate);
			form.HandleDestroyed += new EventHandler(this.OnEvent_Terminate);
			base.initializeEvents(pObject);
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.ReleaseResources();
					return;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			base.Dispose(false);
		}

		public class QueryCloseArgs : EventArgs
		{
			private bool m_Cancel;

			private WFormEvent.QueryCloseArgs.CloseMode m_CloseMode;

			public enum CloseMode
			{
				vbFormControlMenu,
				vbFormCode,
				vbAppWindows,
				vbAppTaskManager
			}
			/// <summary>
			/// Cancel starts with the value passed in and can be set by handlers, while the close
			/// mode is fixed when the arguments are created.
			/// </summary>
			public QueryCloseArgs([MarshalAs(UnmanagedType.U1)] bool cancel, QueryCloseArgs.CloseMode closeMode)
			{
				this.m_Cancel = cancel;
				this.m_CloseMode = closeMode;
			}

			public bool Cancel
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return this.m_Cancel;
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					this.m_Cancel = value;
				}
			}

			public QueryCloseArgs.CloseMode CloseReason
			{
				get
				{
					return this.m_CloseMode;
				}
			}
		}
	}
}
