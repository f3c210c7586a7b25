/*
 * A composite text-box control that hosts a rich text box, a hidden password box and an optional
 * drop button inside an inner panel, and forwards its activity to a WDropControlEvent wrapper
 * built from the native dispatch pointer. The constructor creates that wrapper and the child
 * controls, but OnLoadedResource must run afterwards to pick the visible text box and hook the
 * child events the wrapper relies on. Each paint message recomputes a border rectangle through
 * Module1.ctw; that rectangle then sets the inner panel's bounds and the rich text box's inner
 * margin. When the control is not on a Form, window messages, size changes and focus changes are
 * passed to the wrapper.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using TalretecVBA;

namespace FensaFen
{
    public class TextBox : UserControl, IControl
    {
        /// <summary>
        /// Class pointer taken from the dispatch passed to the constructor and exposed unchanged
        /// through talretecVBAClass.
        /// </summary>
        private unsafe IClass*   m_pClass;
        /// <summary>
        /// Event wrapper used by almost every handler; it is null only if its own construction
        /// failed, and the null checks appear only in IsLoadedResource, ControlSize, ControlFont,
        /// ReleaseResources and the window-position branch of WndProc.
        /// </summary>
        private WDropControlEvent m_pEvents;
        private bool             m_SelectionMargin;
        private bool             m_IntegralHeight;
        private bool             m_WordWrap;
        private bool             m_AutoTab;
        private bool             m_AutoWordSelect;
        private Color            m_BackColor;
        private int              m_BackStyle;
        private Color            m_BorderColor;
        private bool             m_BordersSuppress;
        private int              m_BorderStyle;
        private bool             m_DragBehavior;
        private int              m_DropButtonStyle;
        private int              m_EnterFieldBehavior;
        /// <summary>
        /// Raised by OnMouseDown and OnMouseDoubleClick and cleared by OnMouseUp, so it counts
        /// presses since the last release.
        /// </summary>
        private int              m_MouseDownCount;
        private Stream           m_pMouseIcon;
        private int              m_MousePointer;
        private int              m_ShowDropButtonWhen;
        private int              m_SpecialEffect;
        private string           m_Text;
        /// <summary>
        /// Rectangle inside the drawn border, written on each paint message and reused by
        /// OnSizeChanged to place UpPanel.
        /// </summary>
        private Rectangle        m_BorderRect;
        private Control.ControlCollection m_pControls;

        private Container components;
        private System.Windows.Forms.Button button;
        private System.Windows.Forms.Panel UpPanel;
        private System.Windows.Forms.TextBox passWordTextBox;
        private WTextBoxBase richTextBox;

        public unsafe TextBox(ITalretecVBADispatch* pDispatch,WControl* pCheckBox)
        {
            IClass* pClass = pDispatch->pClass;
            this.m_pClass = pClass;
            bool bReturn = false;
            try
            {
                // If the wrapper or InitializeComponent throws, bReturn stays false and the
                // finally block disposes the base control before the exception propagates.
                this.m_pEvents = new WDropControlEvent(pDispatch, pCheckBox);            
                InitializeComponent();
                bReturn = true;
            }
            finally
            {
                if (!bReturn)
                {
                    base.Dispose(true);
                }
            }

        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool PreProcessMessage(ref Message msg)
        {
            // The rich text box's Sys and Mouse transparent-event entries are removed before the
            // wrapper and the base class see the message.
            this.m_pEvents.TransparentEvent.RemoveEvent(this.richTextBox, TransparentEventType.Sys);
            this.m_pEvents.TransparentEvent.RemoveEvent(this.richTextBox, TransparentEventType.Mouse);
            this.m_pEvents.OnEvent_PreProcessMessage(this, ref msg);
            return base.PreProcessMessage(ref msg);
        }

        public unsafe IClass* talretecVBAClass
        {
            get
            {
                return m_pClass;
            }
        }

        public bool AutoTab
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_AutoTab;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_AutoTab = value;
            }
        }

        public bool AutoWordSelect
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_AutoWordSelect;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_AutoWordSelect = value;
            }
        }

        /// <summary>
        /// While BackStyle is 0 the getter reports Transparent, but the setter still stores the
        /// colour so it can be reapplied when BackStyle becomes nonzero.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return m_BackStyle == 0 ? System.Drawing.Color.Transparent : m_BackColor;
            }
            set
            {
                m_BackColor = value;
                // With BackStyle 0 only the stored colour changes; the control, UpPanel and rich
                // text box keep their current colour.
                if (this.m_BackStyle == 0)
                    return;
                base.BackColor = value;
                this.UpPanel.BackColor = value;
                this.richTextBox.BackColor = value;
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
                // Going to 0 paints everything Transparent while m_BackStyle still holds the old
                // value, so the BackColor setter does not return early; the saved colour is then
                // restored into m_BackColor so it survives for a later nonzero BackStyle.
                if (value == 0)
                {
                    Color color = this.m_BackColor;
                    this.m_BackColor = color;
                    Color transparent = System.Drawing.Color.Transparent;
                    this.BackColor = transparent;
                    this.m_BackColor = color;
                }
                else
                {
                    // The style is set before calling BackColor so the setter's early return for
                    // style 0 is skipped and the stored colour is applied to all three controls.
                    m_BackStyle = value;
                    this.BackColor = this.m_BackColor;
                }
                m_BackStyle = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return m_BorderColor;
            }
            set
            {
                m_BorderColor = value;
                this.Invalidate();
            }
        }

        public int BorderType
        {
            get
            {
                return m_BorderStyle;
            }
            set
            {
                // A nonzero border type clears the special effect, so at most one of the two is
                // nonzero after this setter; both values are passed to Module1.ctw when painting.
                m_BorderStyle = value;
                if (value != 0)
                    m_SpecialEffect = 0;
                // Invalidate is skipped before the handle exists; the first paint uses the stored
                // values anyway.
                if (this.Created)
                    this.Invalidate();
            }
        }

        public bool BordersSuppress
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_BordersSuppress;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_BordersSuppress = value;
            }
        }

        public bool DragBehavior
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_DragBehavior;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_DragBehavior = value;
            }
        }

        public int DropButtonStyle
        {
            get
            {
                return m_DropButtonStyle;
            }
            set
            {
                m_DropButtonStyle = value;
            }
        }

        public bool Enabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
               
                return base.Enabled;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // The inner rich text box is switched first, then the control itself.
                richTextBox.Enabled = value;
                base.Enabled = value;
            }
        }        

        public int EnterFieldBehavior
        {
            get
            {
                return m_EnterFieldBehavior;
            }
            set
            {
                m_EnterFieldBehavior = value;
            }
        }

        public bool IntegralHeight
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_IntegralHeight;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_IntegralHeight = value;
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
                // Reapplied so a new icon takes effect at once when MousePointer is already 99.
                this.CustomMouseIcon();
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
                // The pointer is applied to the control and to the rich text box, which covers
                // most of the visible area; CustomMouseIcon then replaces the cursor if a custom
                // icon is selected.
                Module1.hpk(this, value);                
                Module1.hpk(this.richTextBox, value);
                m_MousePointer = value;
                this.CustomMouseIcon();
            }
        }

        public bool SelectionMargin
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_SelectionMargin;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_SelectionMargin = value;
                this.richTextBox.setSelectionMargin(value);
            }
        }

        public int ShowDropButtonWhen
        {
            get
            {
                return m_ShowDropButtonWhen;
            }
            set
            {
                m_ShowDropButtonWhen = value;
                // Values 0 and 1 hide the button here; for 1, OnEnter shows it and OnLeave hides
                // it again, and a press in the text box raises DropButtonClick. Value 2 keeps it
                // visible, and other values leave its visibility unchanged.
                if (value == 0)
                {
                    this.button.Visible = false;
                }
                else if (value == 1)
                {
                    this.button.Visible = false;
                }
                else if (value == 2)
                {
                    this.button.Visible = true;
                }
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
                // Assigning through BorderType also clears the border style and invalidates if
                // created, so the two settings stay exclusive.
                if (value != 0)
                    this.BorderType = 0;

                if (this.Created)
                    this.Invalidate();
            }
        }

        public bool WordWrap
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_WordWrap;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_WordWrap = value;
            }
        }

        public string TextValue
        {
            get
            {
                return m_Text;
            }
            set
            {
                m_Text = value;
                // In single-line mode line breaks are shown as a pilcrow, so "a\r\nb" is displayed
                // as "a¶b". Once OnLoadedResource has hooked TextChanged, a change in the
                // displayed text makes OnTextChanged copy that displayed string into m_Text.
                bool multiline = ((RichTextBox)this.RichTextBox).Multiline;
                if (multiline.Equals(false))
                {
                    if (value.Contains("\r\n"))
                    {
                        value = value.Replace("\r\n", "¶");
                    }
                }
                this.RichTextBox.Text = value;
            }
        }

        public WTextBoxBase RichTextBox
        {
            get
            {
                return this.richTextBox;
            }
        }

        public System.Windows.Forms.TextBox PassWordTextBox
        {
            get
            {
                return passWordTextBox;
            }
        }    

        public override bool AutoSize
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // AutoSize reads and writes the rich text box's setting, not the UserControl's.
                return this.richTextBox.AutoSize;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.richTextBox.AutoSize = value;
            }
        }

        public virtual bool IsLoadedResource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Reports false until the wrapper exists.
                if (this.m_pEvents != null)
                    return this.m_pEvents.LoadedResource;
                return false;
            }
        }
        public virtual System.Drawing.Size ControlSize
        {
            set
            {
                // The wrapper records the size as its original size before it is applied.
                if (this.m_pEvents != null)
                    this.m_pEvents.OrgSize = value;
                base.Size = value;
            }
        }
        public virtual System.Drawing.Font ControlFont
        {
            set
            {
                // The wrapper records the font as its original font before it is applied.
                if (this.m_pEvents != null)
                    this.m_pEvents.OrgFont = value;
                this.Font = value;
            }
        }

        public virtual void OnLoadedResource()
        {                        
            // A nonzero PasswordChar makes the plain password box visible and hides the rich text
            // box; otherwise the rich text box is shown.
            if (!this.passWordTextBox.PasswordChar.Equals('\0'))
            {
                this.passWordTextBox.Visible = true;
                this.richTextBox.Visible = false;
            }
            else
            {
                this.passWordTextBox.Visible = false;
                this.richTextBox.Visible = true;
            }

            this.richTextBox.Paint += new PaintEventHandler(this.TextBox_Paint);

            // The wrapper is initialised and given UpPanel and the transparent children before
            // OnEvent_Loaded fires; the local mouse and text handlers are attached only after that
            // notification.
            this.m_pEvents.initializeEvents(this);
            this.m_pEvents.AddPassCtrl(this.UpPanel);
            this.m_pEvents.TransparentEvent.AddControls(this.richTextBox, this.button);
            this.m_pEvents.OnEvent_Loaded(this, System.EventArgs.Empty);
            
            this.richTextBox.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.richTextBox.TextChanged += new EventHandler(this.OnTextChanged);
            
            this.button.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.button.VisibleChanged += new EventHandler(this.button_VisibleChanged);

            // Focus notifications from the rich text box are forwarded only when, at load time,
            // the control is not placed on a Form.
            if (this.FindForm() == null)
            {
                this.richTextBox.GotFocus += new EventHandler(this.OnTextBox_GotFocus);
                this.richTextBox.LostFocus += new EventHandler(this.OnTextBox_LostFocus);
            }
        }

        public virtual void OnClick()
        {
            this.m_pEvents.OnEvent_Click(this, System.EventArgs.Empty);
        }

        private void ReleaseResources()
        {
            if (this.components != null)
            {
                // The components container and the event wrapper are disposed in that order, each
                // only when non-null.
                this.components.Dispose();
            }
            if (this.m_pEvents != null)
            {
                 this.m_pEvents.Dispose();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // base.Dispose(true) runs in the finally block, so the base control is
                    // disposed even if releasing the wrapper throws.
                    this.ReleaseResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        protected override unsafe void WndProc(ref Message m)
        {
            // A paste message is reported to the wrapper before the base class processes it.
            if (m.Msg == 0x0302)
            {
                this.m_pEvents.OnEvent_Paste(this);
            }
            base.WndProc(ref m);

            if (m.Msg == WEvent.WM_WINDOWPOSCHANGED)
            {
                // Only when hosted outside a Form: the new width and height are read as ints at
                // byte offsets 0x10 and 0x14 of the WINDOWPOS structure and sent to the wrapper as
                // a size zoom.
                if(this.FindForm() == null && this.m_pEvents != null && m.LParam != IntPtr.Zero)
                {
                    tagWINDOWPOS* windowPos = (tagWINDOWPOS*)m.LParam.ToPointer();
                    SizeF newSize = new SizeF(*((int*)((int)windowPos + 0x10)), *((int*)((int)windowPos + 0x14)));                  
                    this.m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Size, newSize));
                }
            }
            else if (m.Msg == 0x000f)
            {
                bool hasHdc;
                // A non-zero LParam on a paint message is taken as a device context to draw the
                // border into; otherwise a Graphics is made from the control's own window.
                if (((m.LParam != null) && (m.LParam.ToPointer() != null)))
                {
                    hasHdc = true;
                }
                else
                {
                    hasHdc = false;
                }
                // Under Mono the LParam of a paint message is not a device context, so the
                // window-handle path is used there.
                if (hasHdc && Type.GetType("Mono.Runtime") == null) // under Mono lParam of a paint message is no device context
                {
                    Graphics graphics = Graphics.FromHdc(m.LParam);
                    Rectangle clientRect = ClientRectangle;
                    m_BorderRect = Module1.ctw(graphics, clientRect, this.m_SpecialEffect, this.m_BorderStyle, this.m_BorderColor);
                    this.richTextBox.InnerMargin = this.m_BorderRect;

                    // Location and size are written only when they differ, which avoids extra
                    // layout and UpPanel_Resize calls on every paint.
                    if(!this.UpPanel.Location.Equals(this.m_BorderRect.Location))
                        this.UpPanel.Location = this.m_BorderRect.Location;
                    if(!this.UpPanel.Size.Equals(this.m_BorderRect.Size))
                        this.UpPanel.Size = this.m_BorderRect.Size;
                    graphics.Dispose();
                }
                else
                {
                    Graphics graphics = Graphics.FromHwnd(this.Handle);

                    Rectangle clientRect = ClientRectangle;
                    m_BorderRect = Module1.ctw(graphics, clientRect, this.m_SpecialEffect, this.m_BorderStyle, this.m_BorderColor);
                    graphics.Dispose();
                    this.richTextBox.InnerMargin = this.m_BorderRect;

                    if (!this.UpPanel.Location.Equals(this.m_BorderRect.Location))
                        this.UpPanel.Location = this.m_BorderRect.Location;
                    if (!this.UpPanel.Size.Equals(this.m_BorderRect.Size))
                        this.UpPanel.Size = this.m_BorderRect.Size;
                }
            }
            else if (m.Msg == 0x0317)
            {
                // The device context in WParam is forwarded as a paint message first to this
                // control and then to the rich text box, so both draw into it.
                IntPtr hdc = m.WParam;
                HWND__* hwnd = (HWND__*)this.Handle.ToPointer();
                Module1.SendMessageW(hwnd, 0x000F, 0U, hdc.ToInt32());

                hwnd = (HWND__*)this.richTextBox.Handle.ToPointer();
                hdc = m.WParam;
                Module1.SendMessageW(hwnd, 0x000F, 0U, hdc.ToInt32());
            }
            else
            {
                // Remaining messages are passed to the wrapper only when the control is outside a
                // Form, not disposed and has a handle; this happens after the base class has
                // processed them.
                if (this.FindForm() == null && this.IsDisposed!=true && this.Created)
                {
                    m_pEvents.ActiveXControlSendMessage(ref m);
                    // On focus gain the inner rich text box takes focus and the caret goes to the
                    // end of its text.
                    if (m.Msg == 0x0007)
                    {
                        this.richTextBox.Focus();
                        this.richTextBox.SelectionStart = this.richTextBox.Text.Length;
                    }
                }
            }
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            this.m_pEvents.OnEvent_DragDrop(this, drgevent);
            // The text is inserted unless the wrapper's DragDrop handler set dragDropAction to 2.
            // Dropping "XY" at index 2 of "hello" gives "heXYllo" with a selection starting at 2
            // of length 2.
            if (this.m_pEvents.dragDropAction != 2)
            {
                object data = drgevent.Data.GetData(DataFormats.Text);
                if (data != null)
                {
                    string text = data.ToString();
                    if (!String.IsNullOrEmpty(text))
                    {
                        Point clientPos = this.RichTextBox.PointToClient(new Point(drgevent.X, drgevent.Y));
                        int selStart = this.RichTextBox.GetCharIndexFromPosition(clientPos);
                        this.Text = this.RichTextBox.Text.Insert(selStart, text);
                        this.RichTextBox.SelectionStart = selStart;
                        this.RichTextBox.SelectionLength = text.Length;
                        this.Focus();
                    }
                }
            }
            // The wrapper's drag-and-drop state is reset with -1 whether or not the text was
            // inserted.
            this.m_pEvents.dragDropCheck(-1, null);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The base MouseUp handling is not called; only the wrapper is notified.
            this.m_MouseDownCount = 0;
            this.m_pEvents.OnEvent_MouseUp(this, e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            this.m_MouseDownCount++;
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            // UpPanel is placed at the border rectangle from the last paint; before the first
            // paint this rectangle is empty.
            this.UpPanel.Location = this.m_BorderRect.Location;
            this.UpPanel.Size = this.m_BorderRect.Size;

            base.OnSizeChanged(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            if (this.m_ShowDropButtonWhen == 1)
                this.button.Visible = true;
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            if (this.m_ShowDropButtonWhen == 1)
                this.button.Visible = false;
            base.OnLeave(e);
        }

        protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            // The base scaling runs first; the wrapper is then told the scale factor as a factor
            // zoom.
            this.m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
        }

        /// <summary>
        /// Builds UpPanel holding the rich text box and the password box, both set to fill, plus a
        /// hidden drop button docked to the right, then sets user-drawn painting with double
        /// buffering and the property defaults (single line, BackStyle 1, SpecialEffect 2,
        /// BorderStyle 0, ShowDropButtonWhen 0).
        /// </summary>
        private void InitializeComponent()
        {
            this.richTextBox = new FensaFen.WTextBoxBase();
            this.button = new System.Windows.Forms.Button();
            this.UpPanel = new System.Windows.Forms.Panel();
            this.passWordTextBox = new System.Windows.Forms.TextBox();
            this.UpPanel.SuspendLayout();
            this.SuspendLayout();
            this.richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox.EnterKeyBehavior = true;
            this.richTextBox.Location = new System.Drawing.Point(0, 0);
            this.richTextBox.Multiline = false;
            this.richTextBox.Name = "textBox";
            this.richTextBox.Size = new System.Drawing.Size(347, 77);
            this.passWordTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.passWordTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.passWordTextBox.Location = new System.Drawing.Point(0, 0);
            this.passWordTextBox.Multiline = false;
            this.passWordTextBox.Name = "pwTextBox";
            this.passWordTextBox.Size = new System.Drawing.Size(347, 77);
            this.passWordTextBox.Visible = false;

            this.button.BackColor = System.Drawing.SystemColors.Control;
            this.button.Dock = System.Windows.Forms.DockStyle.Right;
            this.button.FlatAppearance.BorderSize = 0;
            this.button.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.button.Location = new System.Drawing.Point(361, 0);
            this.button.Name = "button";
            this.button.TabStop = false;
            this.button.Size = new System.Drawing.Size(24, 77);
            this.button.UseVisualStyleBackColor = true;
            this.button.Visible = false;

            this.UpPanel.Controls.Add(this.richTextBox);
            this.UpPanel.Controls.Add(this.passWordTextBox);
            this.UpPanel.Controls.Add(this.button);
            this.UpPanel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.UpPanel.Location = new System.Drawing.Point(0, 0);
            this.UpPanel.Name = "UpPanel";
            this.UpPanel.Size = new System.Drawing.Size(385, 77);
            this.UpPanel.Resize += new System.EventHandler(this.UpPanel_Resize);
            this.UpPanel.ResumeLayout(false);
            this.UpPanel.PerformLayout();
            this.UpPanel.BackColor = this.richTextBox.BackColor;

            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Cursor = Cursors.IBeam;
            this.Controls.Add(this.UpPanel);
            this.Name = "UserTextBox";
            this.Size = new System.Drawing.Size(385, 77);
            BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ResumeLayout(false);                        
                        
            SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick,
                    true);
            SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
  
            this.m_pControls = new Control.ControlCollection(this);
            this.m_pMouseIcon = null;
            this.m_SelectionMargin = true;
            this.AllowDrop = true;
            this.m_WordWrap = true;
            this.m_AutoTab = false;
            this.m_AutoWordSelect = true;
            this.m_BordersSuppress = true;
            this.m_DragBehavior = false;
            this.m_IntegralHeight = true;
            this.m_Text = "";
            this.m_MousePointer = 0;
            this.m_EnterFieldBehavior = 0;
            this.m_BackStyle = 1;
            this.m_DropButtonStyle = 1;
            this.m_SpecialEffect = 2;
            this.m_ShowDropButtonWhen = 0;

            this.PerformLayout();
        }

        private void CustomMouseIcon()
        {
            // The stream is used only when MousePointer is 99; its position is reset to 0 after
            // the Cursor reads it so a later call can read it again.
            if (m_MousePointer == 99)
            {
                Stream icon = this.m_pMouseIcon;
                if (icon != null)
                {
                    this.Cursor = new Cursor(icon);
                    this.m_pMouseIcon.Position = 0;
                }
            }
        }

        #region event function
        private void TextBox_Paint(object sender, PaintEventArgs e)
        {
        }

        private void UpPanel_Resize(object sender, EventArgs e)
        {            
            // The rich text box width is the control width minus 5 minus the button width; with
            // the default 385 and 24 this gives 356, using the control's full height.
            this.richTextBox.Size = new Size(this.Size.Width - 5 - (button.Size.Width), this.Size.Height);
        }

        private void button_VisibleChanged(object sender, EventArgs e)
        {
            // A hidden button lets the text box fill the panel; a visible one docks it left with
            // the same width formula as UpPanel_Resize, leaving room for the button.
            if (this.button.Visible == false)
                this.RichTextBox.Dock = DockStyle.Fill;
            else
            {
                this.RichTextBox.Dock = DockStyle.Left;
                this.RichTextBox.Size = new Size(this.Size.Width - 5 - (button.Size.Width), this.Size.Height);
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // A press on the button always raises DropButtonClick; a press in the text box raises
            // it only when ShowDropButtonWhen is 1.
            if (sender.Equals(this.button))
            {
                this.m_pEvents.OnEvent_DropButtonClick(this, EventArgs.Empty);
            }
            else if (this.m_ShowDropButtonWhen == 1)
            {
                this.m_pEvents.OnEvent_DropButtonClick(this, EventArgs.Empty);
            }
            // With DragBehavior on, a single-click press over a non-empty selection starts a
            // copy-or-move drag of the selected text.
            if (this.m_DragBehavior && e.Clicks == 1)
            {
                String sSelectedtext = this.RichTextBox.SelectedText;
                if (!String.IsNullOrEmpty(sSelectedtext))
                {
                    this.DoDragDrop(sSelectedtext, DragDropEffects.Copy | DragDropEffects.Move);
                }
            }
            this.m_MouseDownCount++;
        }
        
        private void OnTextChanged(object sender, EventArgs e)
        {                                    
            // The displayed text is copied into m_Text before the wrapper's Change notification,
            // so TextValue reads the current text inside that handler.
            this.m_Text = this.RichTextBox.Text;
            this.m_pEvents.OnEvent_Change(this, e);
        }

        private void OnTextBox_GotFocus(object sender, EventArgs e)
        {
            this.m_pEvents.OnEvent_GotFocus(this, e);
        }

        private void OnTextBox_LostFocus(object sender, EventArgs e)
        {
            this.m_pEvents.OnEvent_LostFocus(this, e);
        }
        #endregion
    }
}
