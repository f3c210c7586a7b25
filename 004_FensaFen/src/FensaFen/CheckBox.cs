/*
 * Wraps the Windows Forms check box as a hosted control that reports state changes, clicks, key
 * presses, resizes and scaling to a WUIControlEvent sink created in the constructor. The sink is
 * wired to the control's events only in OnLoadedResource. That call also captures the baseline
 * font and size and adds the picture and border painting; the sink ignores zoom events before it.
 * A private m_Value holds the intended check state: mouse-up and non-mouse clicks compute the next
 * state into it, and with ThreeState on, OnCheckStateChanged forces the visible state to match it.
 * When the control is not on a Form, window messages and size changes also go to the sink.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using TalretecVBA;

namespace FensaFen
{
    public class CheckBox : System.Windows.Forms.CheckBox, IControl
    {
        /// <summary>
        /// Unmanaged class pointer taken from the dispatch in the constructor and handed out
        /// unchanged by talretecVBAClass; this class never frees it.
        /// </summary>
        unsafe private IClass* m_pClass;
        /// <summary>
        /// Event sink created in the constructor and disposed with the control in
        /// DestroyDevCheckBox.
        /// </summary>
        private WUIControlEvent m_pEvents;

        /// <summary>
        /// Both streams are closed when the control is disposed, so a stream assigned through
        /// Picture or MouseIcon is owned by the control from then on.
        /// </summary>
        private System.IO.Stream m_pImage;
        private System.IO.Stream m_pMouseIcon;

        private string m_Accelerator;
        private string m_GroupName;

        /// <summary>
        /// m_BackColor keeps the last colour set through BackColor so it can be reapplied when
        /// BackStyle leaves transparent mode; base.BackColor is Transparent meanwhile.
        /// </summary>
        private Color m_BackColor;
        private Color m_ForeColor;

        /// <summary>
        /// Intended check state: with ThreeState on it leads the visible CheckState, which
        /// OnCheckStateChanged forces back to it; otherwise it just follows CheckState.
        /// </summary>
        private CheckState m_Value;

        private int m_BackStyle;
        private int m_MultiSelect;
        private int m_MousePointer;
        private int m_PicturePosition;
        private int m_BordersSuppress;
        private int m_SelectionMargin;
        private int m_AutoWordSelect;
        private int m_HideSelection;
        private int m_SpecialEffect;

        private bool m_IntegralHeight;
        private bool m_WordWrap;

        private System.ComponentModel.Container components = null;

        #region Constructor And Destructor
        /// <summary>
        /// If creating the sink or setting defaults throws, the finally block disposes the partly
        /// built control before the exception propagates.
        /// </summary>
        unsafe public CheckBox(ITalretecVBADispatch* pDispatch, WControl* pCheckBox)
        {   
            m_pClass = pDispatch->pClass;

            bool init = false;
            try
            {
                m_pEvents = new WUIControlEvent(pDispatch, pCheckBox);
                InitializeComponent();

                init = true;
            }
            finally
            {
                if (init == false) Dispose(true);
            }
        }
        #endregion

        #region Methods, protected
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool bDisposing)
        {
            // Managed disposal releases the sink, components and streams first; base.Dispose runs
            // in finally so the window is still released if that cleanup throws.
            if (bDisposing)
            {
                try
                {
                    DestroyDevCheckBox();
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

        private void DestroyDevCheckBox()
        {
            if (components != null) components.Dispose();
            if (m_pEvents != null) m_pEvents.Dispose();
            if (m_pImage != null) m_pImage.Close();
            if (m_pMouseIcon != null) m_pMouseIcon.Close();
        }

        unsafe protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Base processing runs first; the extra work below happens only when the control is
            // not placed on a Form.
            base.WndProc(ref m);
            // The LParam points at a WINDOWPOS whose cx and cy are the new pixel size, reported to
            // the sink as a Size zoom so it can rescale the font.
            if (m.Msg == WEvent.WM_WINDOWPOSCHANGED && m.LParam != IntPtr.Zero &&
                this.FindForm() == null && m_pEvents != null)
            {
                // WM_WINDOWPOSCHANGED
                tagWINDOWPOS* pup = (tagWINDOWPOS*)m.LParam.ToPointer();
                SizeF size = new SizeF(pup->cx, pup->cy);

                m_pEvents.OnEvent_Zoom(this,
                    new WControlEvent.ZoomEventArgs(
                    WControlEvent.ZoomEventArgs.ZoomType.Size, size));
            }

            // Every message, after base handling, is also passed to the sink while the window
            // exists and is not disposed.
            if (this.FindForm() == null && !this.IsDisposed && this.Created)
                m_pEvents.ActiveXControlSendMessage(ref m);
        }

        protected override void OnCheckStateChanged(EventArgs e)
        {
            base.OnCheckStateChanged(e);

            // With ThreeState on, whatever state the base toggle produced is replaced by m_Value,
            // prepared by OnMouseUp or OnClick. When a correction is needed, setting CheckState
            // re-enters this method, finds the states equal and returns, so Change is raised once,
            // by the outer call. Example: Unchecked, mouse-up sets m_Value to Indeterminate, the
            // base lands on another state, and this sets Indeterminate and raises Change.
            if (ThreeState)
            {
                CheckState value = m_Value;
                if (this.CheckState != value)
                {
                    this.CheckState = value;
                    m_pEvents.OnEvent_Change(this, e);
                }
            }
            else
            {
                // Without ThreeState m_Value simply mirrors the new state and every change is
                // reported.
                m_Value = this.CheckState;
                m_pEvents.OnEvent_Change(this, e);
            }
        }

        [return:MarshalAs(UnmanagedType.U1)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool ret = base.ProcessCmdKey(ref msg, keyData);

            // Tab is handled as a navigation key and does not reach the KeyDown handlers, so it is
            // reported to the sink here while focused; the base result is returned unchanged so
            // normal Tab handling continues.
            if (keyData == Keys.Tab && this.Focused)
                m_pEvents.OnEvent_KeyDown(this, new KeyEventArgs(Keys.Tab));

            return ret;
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // The click follows the mouse-up, so m_Value and the sink's ClickEventArgs are ready
            // when OnClick and OnCheckStateChanged run. Three-state cycle: Unchecked to
            // Indeterminate, Indeterminate to Checked, Checked to Unchecked.
            if (ThreeState)
            {
                switch (this.CheckState)
                {
                    case CheckState.Unchecked:
                        m_Value = CheckState.Indeterminate;
                        break;
                    case CheckState.Checked:
                        m_Value = CheckState.Unchecked;
                        break;
                    case CheckState.Indeterminate:
                        m_Value = CheckState.Checked;
                        break;
                }
            }
            else
                m_Value = this.CheckState;

            m_pEvents.ClickEventArgs = mevent;
            base.OnMouseUp(mevent);
        }

        protected override void OnClick(System.EventArgs mevent)
        {
            if (mevent is MouseEventArgs)
            {
                MouseEventArgs mouseArgs = (MouseEventArgs)mevent;
                // Left-button clicks and even click counts go straight to the base unless the sink
                // has cancelled double clicks.
                if (mouseArgs.Button == MouseButtons.Left
                    || mouseArgs.Clicks % 2 == 0)
                {
                    if (!m_pEvents.CancelDoubleClick)
                        base.OnClick(mevent);
                }
                else if (!m_pEvents.CancelDoubleClick)
                {
                    // Other buttons with an odd click count: when three-state and the intended
                    // value is Indeterminate, the sink's Click handler is detached around the base
                    // call so that click is not reported, then reattached.
                    bool change = false;
                    if (this.ThreeState == true && m_Value == CheckState.Indeterminate)
                        change = true;

                    if (change)
                        this.Click -= new System.EventHandler(m_pEvents.OnEvent_Click);
                    base.OnClick(mevent);
                    if (change)
                        this.Click += new System.EventHandler(m_pEvents.OnEvent_Click);
                }
            }
            else
            {
                // Non-mouse clicks, such as from the keyboard, precompute the next state here like
                // OnMouseUp; without ThreeState, OnCheckStateChanged then overwrites m_Value with
                // the actual state.
                switch (this.CheckState)
                {
                    case CheckState.Unchecked:
                        m_Value = CheckState.Indeterminate;
                        break;
                    case CheckState.Checked:
                        m_Value = CheckState.Unchecked;
                        break;
                    case CheckState.Indeterminate:
                        m_Value = CheckState.Checked;
                        break;
                }
                base.OnClick(mevent);
            }
        }

        protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
        {
            // After the base scales the bounds, the factor is sent to the sink as a Factor zoom,
            // which rescales the font from the baseline captured at load.
            base.ScaleControl(factor, specified);

            m_pEvents.OnEvent_Zoom(this,
                new WControlEvent.ZoomEventArgs(
                WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
        }

        #endregion

        #region Methods, public

        unsafe public IClass* talretecVBAClass
        {
            get { return m_pClass; }
        }

        /// <summary>
        /// The stream is drawn by CheckBox_Paint; setting it repaints at once only when the window
        /// exists.
        /// </summary>
        public System.IO.Stream Picture
        {
            set
            {
                m_pImage = value;
                if (this.Created)
                    this.Invalidate();
            }
            get { return m_pImage; }
        }

        /// <summary>
        /// The new icon is applied immediately only when MousePointer already holds the custom
        /// value.
        /// </summary>
        public System.IO.Stream MouseIcon
        {
            set
            {
                m_pMouseIcon = value;
                CustomMouseIcon();
            }
            get { return m_pMouseIcon; }
        }

        /// <summary>
        /// Removes the ampersand in front of the previous accelerator, keeps only the first
        /// character of the new value and marks its first occurrence in Text, preferring an
        /// exact-case match. Example: Text "Save file" and value "fx" give accelerator "f" and
        /// "Save &amp;file"; then value "S" removes that ampersand and gives "&amp;Save file". An
        /// empty value clears the accelerator.
        /// </summary>
        public string Accelerator
        {
            set
            {
                if (m_Accelerator.Length > 0)
                {
                    int nOld = this.Text.ToLower().IndexOf("&" + m_Accelerator.ToLower());
                    if (nOld != -1)
                        this.Text = this.Text.Remove(nOld, 1);
                }
                if (value.Length == 0)
                {
                    m_Accelerator = "";
                    return;
                }
                string accel = value.Substring(0, 1);
                m_Accelerator = accel;

                int nIndex = this.Text.IndexOf(accel);
                if (nIndex == -1)
                    nIndex = this.Text.ToLower().IndexOf(m_Accelerator.ToLower());

                if (nIndex != -1)
                    this.Text = this.Text.Insert(nIndex, "&");
            }
            get { return m_Accelerator; }
        }

        public string GroupName
        {
            set
            {
                m_GroupName = value;
            }
            get { return m_GroupName; }
        }

        /// <summary>
        /// The colour is always remembered but only applied while BackStyle is non-zero; the getter
        /// reports the base colour, which is Transparent in transparent mode.
        /// </summary>
        public override Color BackColor
        {
            set
            {
                m_BackColor = value;
                if (m_BackStyle != 0)
                    base.BackColor = m_BackColor;
            }
            get
            {
                return base.BackColor;
            }
        }

        public override Color ForeColor
        {
            set
            {
                m_ForeColor = value;

                if (this.Enabled)
                    base.ForeColor = m_ForeColor;
                else
                    base.ForeColor = m_ForeColor;
            }
            get
            {
                return base.ForeColor;
            }
        }

        public int BackStyle
        {
            get { return m_BackStyle; }
            // Zero switches to transparent, saving the current colour unless it is already
            // Transparent; any other value reapplies the saved colour through the BackColor
            // setter, which needs m_BackStyle already updated.
            set
            {
                m_BackStyle = value;

                if (value == 0)
                {	// VBAWin32::BackStyleType::fmBackStyleTransparent
                    if (BackColor != Color.Transparent)
                        m_BackColor = BackColor;
                    base.BackColor = Color.Transparent;
                }
                else
                    BackColor = m_BackColor;
            }
        }

        /// <summary>
        /// m_Value is set before CheckState because with ThreeState on, OnCheckStateChanged forces
        /// CheckState back to m_Value; the other order would undo the assignment.
        /// </summary>
        public System.Windows.Forms.CheckState Value
        {
            set
            {
                m_Value = value;
                CheckState = value;
            }
            get
            {
                return m_Value;
            }
        }

        /// <summary>
        /// MultiSelect and the following properties without extra logic are only stored and
        /// returned here.
        /// </summary>
        public int MultiSelect
        {
            get { return m_MultiSelect; }
            set { m_MultiSelect = value; }
        }

        /// <summary>
        /// The value is stored before CustomMouseIcon, which reads m_MousePointer to decide whether
        /// to load the custom cursor.
        /// </summary>
        public int MousePointer
        {
            set
            {
                Module1.SetMousePointer(this, value);
                m_MousePointer = value;
                CustomMouseIcon();
            }
            get { return m_MousePointer; }
        }

        public int PicturePosition
        {
            set { m_PicturePosition = value; }
            get { return m_PicturePosition; }
        }

        public int BordersSuppress
        {
            get { return m_BordersSuppress; }
            set { m_BordersSuppress = value; }
        }

        public int SelectionMargin
        {
            get { return m_SelectionMargin; }
            set { m_SelectionMargin = value; }
        }

        public int AutoWordSelect
        {
            get { return m_AutoWordSelect; }
            set { m_AutoWordSelect = value; }
        }

        public int HideSelection
        {
            get { return m_HideSelection; }
            set { m_HideSelection = value; }
        }

        /// <summary>
        /// 0 selects flat and 2 standard styling; other values leave FlatStyle unchanged. The value
        /// is also passed to DrawSpecialEffect on every paint after loading.
        /// </summary>
        public int SpecialEffect
        {
            set
            {
                m_SpecialEffect = value;
                if (value == 0)
                    this.FlatStyle = FlatStyle.Flat;
                else if (value == 2)
                    this.FlatStyle = FlatStyle.Standard;

                if (this.Created)
                    this.Invalidate();
            }
            get { return m_SpecialEffect; }
        }

        public bool IntegralHeight
        {
            set
            {
                m_IntegralHeight = value;
            }
            get { return m_IntegralHeight; }
        }

        public bool WordWrap
        {
            set
            {
                m_WordWrap = value;
            }
            get { return m_WordWrap; }
        }

        /// <summary>
        /// Focus rectangles and mnemonic underlines are drawn even when the last input came from
        /// the mouse.
        /// </summary>
        protected override bool ShowFocusCues
        {
            get { return true; }
        }

        protected override bool ShowKeyboardCues
        {
            get { return true; }
        }

        /// <summary>
        /// False while the sink is missing; otherwise true once OnLoadedResource has run.
        /// </summary>
        public virtual bool IsLoadedResource
        {
            get
            {
                if (m_pEvents != null)
                    return m_pEvents.LoadedResource;

                return false;
            }
        }

        /// <summary>
        /// The sink's baseline size is updated before resizing, so a Size zoom raised by this
        /// resize compares against the new baseline.
        /// </summary>
        public virtual System.Drawing.Size ControlSize
        {
            set
            {
                if (m_pEvents != null)
                    m_pEvents.OrgSize = value;
                base.Size = value;
            }
        }

        /// <summary>
        /// The baseline font is replaced before the font is applied, so later zooms scale from this
        /// font.
        /// </summary>
        public virtual System.Drawing.Font ControlFont
        {
            set
            {
                if (m_pEvents != null)
                    m_pEvents.OrgFont = value;
                base.Font = value;
            }
        }

        /// <summary>
        /// Order matters: handlers are wired first, then the baseline font and size are captured
        /// and the sink starts accepting zoom events, then picture and border painting is added.
        /// </summary>
        public virtual void OnLoadedResource()
        {
            m_pEvents.initializeEvents(this);

            m_pEvents.OnEvent_Loaded(this, System.EventArgs.Empty);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckBox_Paint);
        }

        /// <summary>
        /// Reports a click to the sink directly, without changing the check state or raising the
        /// control's own Click.
        /// </summary>
        public virtual void OnClick()
        {
            m_pEvents.OnEvent_Click(this, System.EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Sets the defaults before any property is used; m_BackColor starts as the current colour
        /// so a later non-zero BackStyle has something to restore.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, Type.GetType("Mono.Runtime") == null); // Mono's ButtonBase raises the click itself as well
            this.SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.UseMnemonic = true;
            this.UseCompatibleTextRendering = false;

            m_pMouseIcon = null;

            m_Accelerator = "";
            m_Value = CheckState.Unchecked;

            m_BackStyle = 1;
            m_MultiSelect = 0;
            m_MousePointer = 0;
            m_SpecialEffect = 2;
            m_AutoWordSelect = 1;
            m_HideSelection = 1;
            m_SelectionMargin = 1;
            m_BordersSuppress = 0;

            m_WordWrap = true;
            m_IntegralHeight = true;

            m_BackColor = BackColor;
        }

        /// <summary>
        /// Does nothing unless the pointer is the custom value and a stream is set. The stream is
        /// rewound after building the cursor so a later call can read the icon again from the
        /// start.
        /// </summary>
        private void CustomMouseIcon()
        {
            if (m_MousePointer == (int)ComBuiltIn.MousePointer.CUSTOM)
            {
                if (m_pMouseIcon != null)
                {
                    this.Cursor = new Cursor(m_pMouseIcon);
                    m_pMouseIcon.Position = 0;
                }
            }
        }

        /// <summary>
        /// The graphics state is saved and restored around the picture so any transform or clip it
        /// sets does not affect the border drawn afterwards over the whole client area.
        /// </summary>
        private void CheckBox_Paint(object sender, PaintEventArgs e)
        {
            Rectangle rc = ClientRectangle;
            System.Drawing.Drawing2D.GraphicsState state = e.Graphics.Save();
            Module1.DrawPicture(m_pImage, e.Graphics, rc, -1, -1, -1, false);
            e.Graphics.Restore(state);
            Module1.DrawSpecialEffect(e.Graphics, rc, m_SpecialEffect, -1, null);
        }
    }
}
