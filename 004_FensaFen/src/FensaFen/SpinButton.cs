/*
 * Implements a spin control as a user control with four docked buttons (up, down, left and right).
 * The paint handler shows either the vertical or the horizontal pair, depending on Orientation and
 * the control's shape. The constructor only builds the child controls and the event object. The
 * paint, mouse and size handlers and the auto-repeat timer are attached later in OnLoadedResource,
 * so stepping and custom drawing take effect only after that call. A press steps Value by
 * SmallChange within Min and Max and starts the timer, whose ticks keep stepping while the button
 * stays held; the Value setter forwards every change to the event object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using TalretecVBA;
using System.Reflection;

namespace FensaFen
{
    public class SpinButton : UserControl, IControl
    {
        /// <summary>
        /// Read from the dispatch structure in the constructor and returned unchanged by
        /// talretecVBAClass.
        /// </summary>
        private unsafe IClass* m_pClass;
        /// <summary>
        /// Receives Change, Click, KeyDown, Zoom and Loaded notifications and window messages. It
        /// is created in the constructor and disposed in ReleaseResources; some members check it
        /// for null and others use it directly.
        /// </summary>
        private WUIControlEvent m_pEvents;
        private int m_BackStyle;
        /// <summary>
        /// Tick interval in milliseconds for repeats after the first one. It starts at 50, and
        /// SpinButton_Click raises it to at least 1 before giving it to the timer.
        /// </summary>
        private int m_Delay;
        /// <summary>
        /// Max and Min bound the steps in SpinButton_Click only. The setters store the value as
        /// given and do not touch Value.
        /// </summary>
        private int m_Max;
        private int m_Min;
        private Stream m_pMouseIcon;
        private int m_MousePointer;
        private int m_NextEnabled;
        /// <summary>
        /// 0 shows up/down and 1 shows left/right. The initial -1 chooses by the control's shape.
        /// Any other value matches no case in SpinButton_Paint, so visibility stays as it was.
        /// </summary>
        private int m_Orientation;
        private int m_PrevEnabled;
        private int m_SmallChange;
        private int m_Value;
        /// <summary>
        /// Colour of the arrows drawn by the button paint handlers, replaced by gray while the
        /// control is disabled; this is separate from ForeColor.
        /// </summary>
        private Color m_UserForeColor;
        private Button btnUp;
        private Button btnDown;
        private Button btnLeft;
        private Button btnRight;
        /// <summary>
        /// Each cue records whether that button's last paint drew a focus rectangle. When focus
        /// later leaves, the button's next paint invalidates its partner so the partner's rectangle
        /// is erased too.
        /// </summary>
        private bool m_UpCue;
        private bool m_LeftCue;
        private bool m_DownCue;
        private bool m_RightCue;
        /// <summary>
        /// Created in OnLoadedResource, with Tag holding the button being held; while it is null,
        /// presses step once and never repeat.
        /// </summary>
        private Timer m_ContinueClick;
        /// <summary>
        /// Child collection of the hidden fill panel. The Controls override hands this out so that
        /// controls added from outside land in that panel and not beside the four buttons.
        /// </summary>
        private Control.ControlCollection m_pControls;
        private Container components;

        /// <summary>
        /// The class pointer is read before anything can throw. If creating the event object or the
        /// child controls throws, the finally block runs base disposal before the exception
        /// propagates.
        /// </summary>
        public unsafe SpinButton(ITalretecVBADispatch* pDispatch, WControl* pControl) : base()
        {
            m_pClass = pDispatch->pIClass;
            bool succeeded = false;
            try
            {
                m_pEvents = new WUIControlEvent(pDispatch, pControl);
                InitializeComponent();
                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                {
                    base.Dispose(true);
                }
            }
        }

        public unsafe IClass* talretecVBAClass
        {
            get
            {
                return m_pClass;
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

        public int Max
        {
            get
            {
                return m_Max;
            }
            set
            {
                m_Max = value;
            }
        }

        public int Min
        {
            get
            {
                return m_Min;
            }
            set
            {
                m_Min = value;
            }
        }

        /// <summary>
        /// The stream is applied as the cursor right away only if MousePointer is already 99;
        /// otherwise it is just stored.
        /// </summary>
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
                // The shared helper maps the pointer value first; CustomMouseIcon then replaces
                // the cursor with the stored icon when the value is 99.
                Utilities.SetVBAMousePointer(this, value);
                m_MousePointer = value;
                CustomMouseIcon();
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

        public int Orientation
        {
            get
            {
                return m_Orientation;
            }
            set
            {
                m_Orientation = value;
                // Invalidate makes SpinButton_Paint run again and reapply button visibility for
                // the new orientation.
                this.Invalidate();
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

        public int SmallChange
        {
            get
            {
                return m_SmallChange;
            }
            set
            {
                m_SmallChange = value;
            }
        }

        public int Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                // No clamping or equality check: any value is stored and Change is raised even if
                // the value is unchanged. Before the window handle exists, only the repaint is
                // skipped.
                m_Value = value;

                if (m_pEvents != null)
                {
                    m_pEvents.OnEvent_Change(this, EventArgs.Empty);
                }

                if (this.Created)
                    this.Invalidate();

            }
        }

        public Color UserForeColor
        {
            set
            {
                m_UserForeColor = value;
            }
            get
            {
                return m_UserForeColor;
            }
        }

        /// <summary>
        /// Hides the base property. Inside InitializeComponent, before m_pControls is assigned,
        /// this still returns base.Controls, which is how the panel and the four buttons become
        /// direct children; afterwards callers get the panel's collection.
        /// </summary>
        public new Control.ControlCollection Controls
        {
            get
            {
                System.Windows.Forms.Control.ControlCollection controlCollection = this.m_pControls;
                if (controlCollection == null)
                {
                    controlCollection = base.Controls;
                }
                return controlCollection;
            }
        }

        public Button UpButton
        {
            get
            {
                return btnUp;
            }
        }

        public Button DownButton
        {
            get
            {
                return btnDown;
            }
        }

        public Button LeftButton
        {
            get
            {
                return btnLeft;
            }
        }

        public Button RightButton
        {
            get
            {
                return btnRight;
            }
        }

        #region Read Designer Stream
        /// <summary>
        /// False when no event object exists, otherwise the event object's LoadedResource flag.
        /// </summary>
        public virtual bool IsLoadedResource
        {
            get
            {
                bool retValue;
                if (m_pEvents != null)
                    retValue = m_pEvents.LoadedResource;
                else
                    retValue = false;

                return retValue;
            }
        }

        /// <summary>
        /// 컨트롤의 크기를 설정한다.
        /// </summary>
        public virtual Size ControlSize
        {
            set
            {
                // The event object keeps this as the original size before the control is resized.
                // After OnLoadedResource, that resize reruns initializeSize through SizeChanged.
                if (m_pEvents != null)
                    m_pEvents.OrgSize = value;

                this.Size = value;
            }
        }

        /// <summary>
        /// 컨트롤의 글꼴을 설정한다.
        /// </summary>
        public virtual Font ControlFont
        {
            set
            {
                // The event object keeps the font as the original before it is applied to the
                // control.
                if (m_pEvents != null)
                    m_pEvents.OrgFont = value;

                this.Font = value;
            }
        }

        /// <summary>
        /// Completes setup after designer data is read. It sizes the buttons, lets the event object
        /// attach its handlers, registers the buttons with the transparent-event helper and raises
        /// Loaded. Then it attaches this control's own handlers and creates the timer. Every
        /// attachment is a +=, so each call adds the handlers again and replaces the timer.
        /// </summary>
        public virtual void OnLoadedResource()
        {
            initializeSize();
            // Used without a null check, so this needs the constructor to have completed.
            m_pEvents.initializeEvents(this);

            Control[] array = new Control[4];
            array[0] = this.btnUp;
            array[1] = this.btnDown;
            array[2] = this.btnLeft;
            array[3] = this.btnRight;
            ((ITransparentEventsBaseCore)m_pEvents.TransparentEvent).AddControls(array);

            // Loaded is raised before the paint, mouse and size handlers below are attached, so
            // code run by Loaded sees a control that does not yet step or draw arrows.
            this.m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);

            this.btnUp.Paint += new PaintEventHandler(this.btnUp_Paint);
            this.btnDown.Paint += new PaintEventHandler(this.btnDown_Paint);
            this.btnLeft.Paint += new PaintEventHandler(this.btnLeft_Paint);
            this.btnRight.Paint += new PaintEventHandler(this.btnRight_Paint);

            // MouseDown rather than Click drives stepping, so the value changes on press and the
            // repeat timer can start while the button is held.
            this.btnUp.MouseDown += new MouseEventHandler(this.SpinButton_Click);
            this.btnDown.MouseDown += new MouseEventHandler(this.SpinButton_Click);
            this.btnLeft.MouseDown += new MouseEventHandler(this.SpinButton_Click);
            this.btnRight.MouseDown += new MouseEventHandler(this.SpinButton_Click);

            // Release of any button stops the timer and ends auto-repeat.
            this.btnUp.MouseUp += new MouseEventHandler(this.SpinButton_Up);
            this.btnDown.MouseUp += new MouseEventHandler(this.SpinButton_Up);
            this.btnLeft.MouseUp += new MouseEventHandler(this.SpinButton_Up);
            this.btnRight.MouseUp += new MouseEventHandler(this.SpinButton_Up);

            this.Paint += new PaintEventHandler(this.SpinButton_Paint);
            this.SizeChanged += new EventHandler(this.SpinButton_SizeChanged);

            // The timer is created stopped and has no interval yet; SpinButton_Click sets both
            // before starting it.
            m_ContinueClick = new Timer();
            m_ContinueClick.Tick += new EventHandler(OnContinueClick);
        }
        #endregion

        public virtual void OnClick()
        {
            // No null check on the event object, unlike the property getters above.
            m_pEvents.OnEvent_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// 이벤트를 처리하는 객체를 해제한다.
        /// </summary>
        private void ReleaseResources()
        {
            // The timer is stopped before being disposed, and the event object is released last,
            // after the sources that raise events through it.
            if (components != null)
                components.Dispose();


            Timer continueClick = m_ContinueClick;
            if ((continueClick != null) && (continueClick.Enabled == true))
                m_ContinueClick.Stop();

            Timer temp1 = m_ContinueClick;
            if (temp1 != null)
                temp1.Dispose();

            IDisposable temp = m_pEvents;
            if (temp != null)
                temp.Dispose();

        }

        /// <summary>
        /// 메시지가 처리되면 이벤트를 발생하는 키 처리기를 재정의한다.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Base processing runs first and its result is returned unchanged. keyData must equal
            // Tab exactly, so Shift+Tab carries the Shift flag and raises nothing.
            bool retValue = base.ProcessCmdKey(ref msg, keyData);

            //탭키 처리
            if (keyData == Keys.Tab)
            {
                if (this.ContainsFocus || this.Focused)
                    this.m_pEvents.OnEvent_KeyDown(this, new System.Windows.Forms.KeyEventArgs(Keys.Tab));
            }

            return retValue;
        }

        /// <summary>
        /// 포커스를 잃을 때 발생하는 이벤트를 재정의한다.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Passing true repaints the buttons as well, so each button's paint handler sees the
            // lost focus and drops its focus rectangle.
            this.Invalidate(true);
        }

        /// <summary>
        /// 포커스를 받을 때 발생하는 이벤트를 재정의한다.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);

            // Two calls cover both layouts: a hidden button cannot take focus, so btnUp keeps
            // focus in vertical layout and btnLeft takes it in horizontal layout.
            this.btnUp.Focus();
            this.btnLeft.Focus();
        }

        /// <summary>
        /// 메시지를 처리하는 콜백 함수를 재정의한다.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // Messages reach the event object only when no Form is found among the ancestors and
            // the control is created and not disposed.
            if ((FindForm() == null) && !IsDisposed && Created)
            {
                m_pEvents.ActiveXControlSendMessage(ref m);
            }
        }

        ///<summary>
        ///컨트롤 확대, 축소
        ///</summary>
        ///<param name="factor"></param>
        ///<param name="specified"></param>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            // The Zoom notification carries the same factor the base just scaled by, for example
            // SizeF(1.5, 1.5).
            m_pEvents.OnEvent_Zoom(this,
                                  new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor,
                                                                  factor));
        }
        #region Initialize
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnLeft = new System.Windows.Forms.Button();
            this.btnRight = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.btnUp.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnUp.Location = new System.Drawing.Point(0, 0);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(80, 40);
            this.btnUp.TabIndex = 0;
            this.btnUp.Text = "";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.TabStop = false;

            this.btnDown.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnDown.Location = new System.Drawing.Point(0, 40);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(80, 40);
            this.btnDown.TabIndex = 0;
            this.btnDown.Text = "";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.TabStop = false;

            this.btnLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnLeft.Location = new System.Drawing.Point(0, 0);
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.Size = new System.Drawing.Size(40, 80);
            this.btnLeft.TabIndex = 0;
            this.btnLeft.Text = "";
            this.btnLeft.UseVisualStyleBackColor = true;
            this.btnLeft.TabStop = false;

            this.btnRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnRight.Location = new System.Drawing.Point(40, 0);
            this.btnRight.Name = "btnRight";
            this.btnRight.Size = new System.Drawing.Size(40, 80);
            this.btnRight.TabIndex = 0;
            this.btnRight.Text = "";
            this.btnRight.UseVisualStyleBackColor = true;
            this.btnRight.TabStop = false;

            Panel helperPanel = new Panel();
            helperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            helperPanel.Location = new System.Drawing.Point(0, 0);
            helperPanel.Size = new System.Drawing.Size(0, 0);
            helperPanel.TabStop = false;
            helperPanel.Hide();


            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(helperPanel);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnLeft);
            this.Controls.Add(this.btnRight);
            this.Name = "SpinButton1";
            this.Size = new System.Drawing.Size(80, 80);
            this.ResumeLayout(false);

            m_pMouseIcon = null;
            m_MousePointer = 0;
            m_Orientation = -1;
            m_Max = 100;
            m_Min = 0;
            m_Value = 0;
            m_SmallChange = 1;
            m_Delay = 50;
            m_PrevEnabled = 0;
            m_NextEnabled = 0;
            m_BackStyle = 1;
            Color color = Color.Gray;
            this.ForeColor = color;
            m_pControls = helperPanel.Controls;
        }
        #endregion

        private void CustomMouseIcon()
        {
            // 99 is the only pointer value that uses the custom stream. Position is reset to 0
            // after the Cursor reads it, so the next call can read the stream again.
            if (m_MousePointer == 99)
            {
                Stream temp = m_pMouseIcon;
                if (temp != null)
                {
                    this.Cursor = new Cursor(temp);
                    m_pMouseIcon.Position = 0;
                }
            }
        }

        /// <summary>
        /// 컨트롤의 크기를 초기화 해준다.
        /// </summary>
        private void initializeSize()
        {
            // Half the control in each direction, e.g. 80x80 gives four 40x40 buttons, and 81x81
            // also gives 40x40 through integer division. Docking then stretches the other side:
            // top and bottom buttons span the full width, left and right buttons the full height.
            Size size = new Size(this.Size.Width / 2, this.Size.Height / 2);
            this.btnUp.Size = size;
            this.btnDown.Size = size;
            this.btnLeft.Size = size;
            this.btnRight.Size = size;
        }

        /// <summary>
        /// Each tick repeats a step for the button in Tag, but only while its non-public
        /// MouseIsPressed, MouseIsOver and MouseIsDown properties all read true. If any property is
        /// absent, its flag stays false and no step happens. Moving the pointer off the held button
        /// pauses stepping without stopping the timer.
        /// </summary>
        private void OnContinueClick(object sender, EventArgs e)
        {
            if (this.m_ContinueClick.Tag != null)
            {
                Button targetBtn = (Button)this.m_ContinueClick.Tag;

                PropertyInfo mouseIsDownProp;
                PropertyInfo mouseIsOverProp;
                PropertyInfo mouseIsPressedProp;

                Boolean mouseIsPresse = false;
                Boolean BottonIsOver = false;
                Boolean MouseIsDown = false;

                mouseIsPressedProp = targetBtn.GetType().GetProperty("MouseIsPressed", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
                mouseIsDownProp = targetBtn.GetType().GetProperty("MouseIsDown", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
                mouseIsOverProp = targetBtn.GetType().GetProperty("MouseIsOver", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
                if (mouseIsPressedProp != null)
                    mouseIsPresse = Convert.ToBoolean(mouseIsPressedProp.GetValue(targetBtn, null));

                if (mouseIsOverProp != null)
                    BottonIsOver = Convert.ToBoolean(mouseIsOverProp.GetValue(targetBtn, null));

                if (mouseIsDownProp != null)
                    MouseIsDown = Convert.ToBoolean(mouseIsDownProp.GetValue(targetBtn, null));

                if ((mouseIsPresse == true) && (BottonIsOver == true) && (MouseIsDown == true))
                {
                    // A null MouseEventArgs marks this as a repeat: SpinButton_Click then switches
                    // the interval to Delay and does not restart the timer.
                    SpinButton_Click(targetBtn, null);
                }
            }
        }

        /// <summary>
        /// 컨트롤이 다시 그려질 때 발생하는 이벤트 : 새로운 종류의 버튼을 그려준다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpinButton_Paint(object sender, PaintEventArgs e)
        {
            // Visibility is applied while painting, so orientation changes show up on the next
            // paint. In auto mode a square control counts as vertical, because only Width greater
            // than Height selects the left/right pair.
            switch (this.m_Orientation)
            {
                case 0: //세로
                    this.btnUp.Visible = true;
                    this.btnDown.Visible = true;
                    this.btnLeft.Visible = false;
                    this.btnRight.Visible = false;
                    break;
                case 1: //가로
                    this.btnUp.Visible = false;
                    this.btnDown.Visible = false;
                    this.btnLeft.Visible = true;
                    this.btnRight.Visible = true;
                    break;
                case -1: //자동
                    if (this.Width > this.Height)
                    {
                        this.btnUp.Visible = false;
                        this.btnDown.Visible = false;
                        this.btnLeft.Visible = true;
                        this.btnRight.Visible = true;
                    }
                    else
                    {
                        this.btnUp.Visible = true;
                        this.btnDown.Visible = true;
                        this.btnLeft.Visible = false;
                        this.btnRight.Visible = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// 컨트롤의 사이즈를 조절할 때 발생하는 이벤트 - 컨트롤의 크기를 초기화한다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpinButton_SizeChanged(object sender, EventArgs e)
        {
            // Attached only in OnLoadedResource; before that, size changes leave the button sizes
            // alone.
            this.initializeSize();
        }

        /// <summary>
        /// 컨트롤 버튼을 클릭할 때 발생한다. - Value 값을 조절한다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpinButton_Click(object sender, MouseEventArgs e)
        {
            // Up and Right increase, Down and Left decrease. The guard plus Math.Min/Max keeps
            // steps in range: Value 98, SmallChange 5, Max 100 gives Math.Min(103, 100) = 100. At
            // 100 the guard skips the set, so no Change is raised.
            if (sender.Equals(this.btnUp))
            {
                if (this.Value < this.m_Max)
                    this.Value = Math.Min(this.Value + this.m_SmallChange, this.m_Max);
            }
            else if (sender.Equals(this.btnDown))
            {
                if (this.Value > this.m_Min)
                    this.Value = Math.Max(this.Value - this.m_SmallChange, this.m_Min);
            }
            else if (sender.Equals(this.btnLeft))
            {
                if (this.Value > this.m_Min)
                    this.Value = Math.Max(this.Value - this.m_SmallChange, this.m_Min);
            }
            else if (sender.Equals(this.btnRight))
            {
                if (this.Value < this.m_Max)
                    this.Value = Math.Min(this.Value + this.m_SmallChange, this.m_Max);
            }

            // A press (e non-null) sets a 500 ms first delay. Timer repeats use Delay with a floor
            // of 1: Delay 50 gives 50 ms and Delay 0 gives 1 ms. Tag is set and the timer started
            // only on a press while it is stopped.
            Timer continueClick = this.m_ContinueClick;
            if (continueClick != null)
            {
                if (e != null)
                    continueClick.Interval = 500;
                else
                    continueClick.Interval = Math.Max(1, this.m_Delay);

                if ((e != null) && (this.m_ContinueClick.Enabled == false))
                {
                    this.m_ContinueClick.Tag = sender;
                    this.m_ContinueClick.Start();
                }
            }
        }

        private void SpinButton_Up(object sender, MouseEventArgs e)
        {
            // Stops on release of any button; Tag keeps the old button until the next press
            // replaces it.
            Timer continueClick = this.m_ContinueClick;

            if (continueClick != null)
                continueClick.Stop();
        }

        /// <summary>
        /// Up 버튼을 그릴 때 발생하는 이벤트 - Focus가 있을 경우에는 점선을 그린다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUp_Paint(object sender, PaintEventArgs e)
        {
            // Focus outside the control: clear the cue, and if a focus rectangle was drawn last
            // time, invalidate btnDown so its rectangle goes too. Focus inside: draw the dotted
            // rectangle 3 pixels in. Only the focused button invalidates its partner, which stops
            // the two handlers from invalidating each other endlessly.
            if ((this.Focused == false) && (this.ContainsFocus == false))
            {
                if (this.m_UpCue)
                    this.btnDown.Invalidate();

                this.m_UpCue = false;
            }
            else
            {
                this.m_UpCue = true;
                Rectangle rectangle = ((Control)sender).ClientRectangle;
                rectangle.Inflate(-3, -3);
                ControlPaint.DrawFocusRectangle(e.Graphics, rectangle);

                if (this.btnUp.Focused)
                    this.btnDown.Invalidate();
            }

            float num;
            float num2;
            float num3;
            float num4;

            // Half the shorter side, e.g. 20 for a 40x40 button. The line is only 0.1 pixels long,
            // so the visible arrow is almost entirely the triangle cap, which extends back from
            // the start point, here upward.
            int penWidth = (this.btnUp.Size.Width > this.btnUp.Size.Height) ? this.btnUp.Size.Height / 2 : this.btnUp.Size.Width / 2;
            Color color;

            color = this.m_UserForeColor;
            if (this.Enabled.Equals(false))
                color = Color.Gray;

            Pen p1 = new Pen(color, penWidth);

            p1.StartCap = System.Drawing.Drawing2D.LineCap.Triangle;

            num4 = (this.btnUp.Size.Width / 2);
            // Integer arithmetic before the float conversion: height 40 gives 40 / 5 * 3 = 24, so
            // the arrow's base sits at y 24 and its tip rises above it.
            num3 = (this.btnUp.Size.Height / 5 * 3);
            num2 = (this.btnUp.Size.Width / 2);
            num = (float)((this.btnUp.Size.Height / 5 * 3) + 0.1);
            e.Graphics.DrawLine(p1, num4, num3, num2, num);
            p1.Dispose();
        }

        /// <summary>
        /// Down 버튼을 그릴 때 발생하는 이벤트 - Focus가 있을 경우에는 점선을 그린다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDown_Paint(object sender, PaintEventArgs e)
        {
            // Same focus-cue handling as btnUp_Paint, paired with btnUp.
            if ((this.Focused == false) && (this.ContainsFocus == false))
            {
                if (this.m_DownCue)
                    this.btnUp.Invalidate();

                this.m_DownCue = false;
            }
            else
            {
                this.m_DownCue = true;
                Rectangle rectangle = ((Control)sender).ClientRectangle;
                rectangle.Inflate(-3, -3);
                ControlPaint.DrawFocusRectangle(e.Graphics, rectangle);

                if (this.btnDown.Focused)
                    this.btnUp.Invalidate();
            }

            float num;
            float num2;
            float num3;
            float num4;

            // Mirror of btnUp_Paint. The line runs downward and the cap sits at its end, so the
            // triangle points down; height 40 puts the base at 40 / 5 * 2 = 16.
            int penWidth = (this.btnDown.Size.Width > this.btnDown.Size.Height) ? this.btnDown.Size.Height / 2 : this.btnDown.Size.Width / 2;
            Color color;

            color = this.m_UserForeColor;
            if (this.Enabled.Equals(false))
                color = Color.Gray;

            Pen p1 = new Pen(color, penWidth);

            p1.EndCap = System.Drawing.Drawing2D.LineCap.Triangle;


            num4 = (this.btnDown.Size.Width / 2);
            num3 = (float)((this.btnDown.Size.Height / 5 * 2) - 0.1);
            num2 = (this.btnDown.Size.Width / 2);
            num = ((this.btnDown.Size.Height / 5 * 2));
            e.Graphics.DrawLine(p1, num4, num3, num2, num);
            p1.Dispose();
        }

        /// <summary>
        /// Left 버튼을 그릴 때 발생하는 이벤트 - Focus가 있을 경우에는 점선을 그린다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLeft_Paint(object sender, PaintEventArgs e)
        {
            // Same focus-cue handling as btnUp_Paint, paired with btnRight.
            if ((this.Focused == false) && (this.ContainsFocus == false))
            {
                if (this.m_LeftCue)
                    this.btnRight.Invalidate();

                this.m_LeftCue = false;
            }
            else
            {
                this.m_LeftCue = true;
                Rectangle rectangle = ((Control)sender).ClientRectangle;
                rectangle.Inflate(-3, -3);
                ControlPaint.DrawFocusRectangle(e.Graphics, rectangle);

                if (this.btnLeft.Focused)
                    this.btnRight.Invalidate();
            }

            float num;
            float num2;
            float num3;
            float num4;

            // The line runs rightward with the cap at its start, so the triangle points left;
            // width 40 puts the base at x 24.
            int penWidth = (this.btnLeft.Size.Width > this.btnLeft.Size.Height) ? this.btnLeft.Size.Height / 2 : this.btnLeft.Size.Width / 2;
            Color color;

            color = this.m_UserForeColor;
            if (this.Enabled.Equals(false))
                color = Color.Gray;

            Pen p1 = new Pen(color, penWidth);

            p1.StartCap = System.Drawing.Drawing2D.LineCap.Triangle;

            num4 = (float)((this.btnLeft.Size.Width / 5 * 3 - 0.1));
            num3 = (this.btnLeft.Size.Height / 2);
            num2 = ((this.btnLeft.Size.Width / 5 * 3));
            num = (this.btnLeft.Size.Height / 2);
            e.Graphics.DrawLine(p1, num4, num3, num2, num);
            p1.Dispose();
        }

        /// <summary>
        /// Right 버튼을 그릴 때 발생하는 이벤트 - Focus가 있을 경우에는 점선을 그린다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRight_Paint(object sender, PaintEventArgs e)
        {
            // Same focus-cue handling as btnUp_Paint, paired with btnLeft.
            if ((this.Focused == false) && (this.ContainsFocus == false))
            {
                if (this.m_RightCue)
                    this.btnLeft.Invalidate();

                this.m_RightCue = false;
            }
            else
            {
                this.m_RightCue = true;
                Rectangle rectangle = ((Control)sender).ClientRectangle;
                rectangle.Inflate(-3, -3);
                ControlPaint.DrawFocusRectangle(e.Graphics, rectangle);

                if (this.btnRight.Focused)
                    this.btnLeft.Invalidate();
            }

            float num;
            float num2;
            float num3;
            float num4;

            // The line runs rightward with the cap at its end, so the triangle points right; width
            // 40 puts the base at x 16.
            int penWidth = (this.btnRight.Size.Width > this.btnRight.Size.Height) ? this.btnRight.Size.Height / 2 : this.btnRight.Size.Width / 2;
            Color color;

            color = this.m_UserForeColor;
            if (this.Enabled.Equals(false))
                color = Color.Gray;

            Pen p1 = new Pen(color, penWidth);

            p1.EndCap = System.Drawing.Drawing2D.LineCap.Triangle;

            num4 = (float)((this.btnRight.Size.Width / 5 * 2) - 0.1);
            num3 = (this.btnRight.Size.Height / 2);
            num2 = (this.btnRight.Size.Width / 5 * 2);
            num = (this.btnRight.Size.Height / 2);
            e.Graphics.DrawLine(p1, num4, num3, num2, num);
            p1.Dispose();
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // A call with disposing false goes straight to the base. An explicit dispose releases
            // the timer and event object first, and the finally block runs base disposal even if
            // that release throws.
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }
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
}
