/*
 * Wraps a Windows Forms label for a TalretecVBA dispatch object, using the same construction,
 * event helper, zoom reporting and message forwarding as CommandButton, and paints its own text.
 * Text is kept in a separate field and reads as empty while the base paints, so the base draws no
 * text. OnPaint then draws the picture, asks Module1.ctw for a text rectangle, and measures and
 * places the text inside it. Wrapping flags and the disabled colour come from non-public framework
 * methods found by reflection in InitializeComponent, with fallbacks when they are not found.
 * BackColor, BackStyle, BorderStyles and SpecialEffect keep a stored colour and the border
 * settings in step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TalretecVBA;

namespace FensaFen {
    public class Label : System.Windows.Forms.Label, IControl {
        // Fields
        private unsafe TalretecVBA.IClass* m_pClass;
        /// <summary>
        /// Event helper built in the constructor. Most overrides call it without a null check.
        /// </summary>
        private WUIControlEvent m_pEvents;
        private Stream m_pImage;
        private Stream m_pMouseIcon;
        /// <summary>
        /// The text actually shown. The Text getter hides it during the base paint.
        /// </summary>
        private string m_Text;
        private string m_Accelerator;
        private int m_MousePointer;
        private int m_BackStyle;
        private int m_PicturePosition;
        private int m_SpecialEffect;
        private int m_BorderStyle;
        private bool m_WordWrap;
        private Color m_BorderClr;
        /// <summary>
        /// Colour applied whenever BackStyle is non-zero. The BackColor setter writes here even
        /// while the label is transparent.
        /// </summary>
        private Color m_BackColor;
        /// <summary>
        /// True only around base.OnPaint, which makes Text read as empty there.
        /// </summary>
        private bool painting;
        /// <summary>
        /// Reflected methods. Either may be null, and the helpers below then use their fallbacks.
        /// </summary>
        private MethodInfo createTextFormatFlags;
        private MethodInfo disabledTextColor;
        private Container components;
        
        // Methods
        public unsafe Label(ITalretecVBADispatch* pDispatch, WControl *pControl) {
            // The class pointer is read at a fixed offset. If the helper or InitializeComponent
            // throws, the finally block disposes the half-built label and the exception
            // propagates.
            this.m_pClass = *(TalretecVBA.IClass**)((byte*)pDispatch + 8);
            bool initialized = false;
            try {
                this.m_pEvents = new WUIControlEvent(pDispatch, pControl);
                this.InitializeComponent();
                initialized = true;
            } finally {
                if (!initialized)
                    base.Dispose(true);
            }
        }

        public unsafe TalretecVBA.IClass* talretecVBAClass {
            get {
                return m_pClass;
            }
        }
        
        public int BorderStyles {
            get {
                return this.m_BorderStyle;
            }
            set {
                // A non-zero border style clears SpecialEffect. Both values go to Module1.ctw when
                // painting.
                this.m_BorderStyle = value;
                if (value != 0)
                    this.m_SpecialEffect = 0;
                if (this.Created)
                    this.Invalidate();
            }
        }
        
        public override Color BackColor {
            get {
                return base.BackColor;
            }
            // Stores the colour but applies it only when BackStyle is non-zero. While BackStyle is
            // 0 the getter returns Transparent and the stored colour waits. Example: with
            // BackStyle 0, setting Blue still reads Transparent, and BackStyle 1 then shows Blue.
            set {
            	this.m_BackColor = value;
                if (this.m_BackStyle != 0)
                    base.BackColor = this.m_BackColor;
            }
        }

        public Color BorderColor {
            get {
                return this.m_BorderClr;
            }
            set {
                this.m_BorderClr = value;
                this.Invalidate();
            }
        }

        public Stream Picture {
            get {
                return this.m_pImage;
            }
            set {
                this.m_pImage = value;
                if (this.Created)
                    this.Invalidate();
            }
        }

        public Stream MouseIcon {
            get {
                return this.m_pMouseIcon;
            }
            set {
                this.m_pMouseIcon = value;
                this.CustomMouseIcon();
            }
        }

        public string Accelerator {
            get {
                return this.m_Accelerator;
            }
            set {
                // Keeps only the first character, e.g. "Open" becomes "O". An empty string is
                // kept, and null throws on Length. The current Text is re-marked through
                // Module1.MarkAccelerator.
                this.m_Accelerator = value.Length > 0 ? value.Substring(0, 1) : value;
                this.Text = Module1.MarkAccelerator(this.Text, this.m_Accelerator);
            }
        }

        public int BackStyle {
            get {
                return this.m_BackStyle;
            }
            set {
                this.m_BackStyle = value;
                // Value 0 saves the current colour unless it is already Transparent, then goes
                // transparent. Any other value applies the stored colour, which
                // InitializeComponent seeds with the default BackColor.
                if (value == 0) {
                    if (base.BackColor != Color.Transparent)
                        this.m_BackColor = base.BackColor;
                    base.BackColor = Color.Transparent;
                } else
                    base.BackColor = this.m_BackColor;
            }
        }

        public int SpecialEffect {
            get {
                return this.m_SpecialEffect;
            }
            set {
                this.m_SpecialEffect = value;
                // A non-zero effect sets the Windows Forms BorderStyle to None. The m_BorderStyle
                // value from BorderStyles is left unchanged.
                if (value != 0)
                    this.BorderStyle = BorderStyle.None;
                if (this.Created)
                    this.Invalidate();
            }
        }

        public int MousePointer {
            get {
                return this.m_MousePointer;
            }
            set {
                // Module1.hpk receives the value first. CustomMouseIcon then applies MouseIcon
                // only when the pointer is 99.
                Module1.hpk(this, value);
                this.m_MousePointer = value;
                this.CustomMouseIcon();
            }
        }

        public int PicturePosition {
            get {
                return this.m_PicturePosition;
            }
            set {
                this.m_PicturePosition = value;
            }
        }

        public bool WordWrap {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.m_WordWrap;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.m_WordWrap = value;
            }
        }

        /// <summary>
        /// Mnemonic underlines are always drawn, whatever the system keyboard-cue setting.
        /// </summary>
        protected override bool ShowKeyboardCues {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return true;
            }
        }

        public override unsafe string Text {
            get {
                // While painting is set, which happens only inside base.OnPaint, the getter
                // returns an empty string so the base draws no text. Otherwise it returns the
                // stored text, which stays null until first set.
                if (!painting)
                    return this.m_Text;
                return "";
            }
            set {
                // Only the field changes, not the base text. Outside a Form, a message is sent
                // synchronously to this label's own handle, which creates the handle if needed.
                // Inside a Form, Refresh repaints at once.
                this.m_Text = value;
                if (this.FindForm() == null)
                    Module1.SendMessageW((HWND__*)this.Handle.ToPointer(), 15U, 0U, 0);
                else
                    this.Refresh();
            }
        }

        public virtual bool IsLoadedResource {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                bool flag;
                if (this.m_pEvents != null) {
                    flag = this.m_pEvents.LoadedResource;
                } else {
                    flag = false;
                }
                return flag;
            }
        }
        
        public virtual Size ControlSize {
            set {
                if (this.m_pEvents != null)
                    this.m_pEvents.OrgSize = value;
                base.Size = value;
            }
        }

        public virtual Font ControlFont {
            set {
                if (this.m_pEvents != null)
                    this.m_pEvents.OrgFont = value;
                this.Font = value;
            }
        }

        /// <summary>
        /// Wires the helper and raises Loaded. No paint hookup is needed, because OnPaint is
        /// overridden.
        /// </summary>
        public virtual void OnLoadedResource() {
            this.m_pEvents.initializeEvents(this);
            this.m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);
        }
        
        public virtual void OnClick() {
            this.m_pEvents.OnEvent_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// The base handles the message first. Outside a Form, a position change is reported as a
        /// Size zoom from two ints read from LParam at offsets 16 and 20, and then every message
        /// goes to the helper while the label is created and not disposed.
        /// </summary>
        protected override unsafe void WndProc(ref Message m) {
            base.WndProc(ref m);
            if (m.Msg == WEvent.WM_WINDOWPOSCHANGED && (this.FindForm() == null && this.m_pEvents != null)) {
                byte* windowPos = (byte*)m.LParam.ToPointer();
                this.m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Size, new SizeF((float) *(int*)(windowPos + 16), (float) *(int*)(windowPos + 20))));
            }
            if (this.FindForm() == null && !this.IsDisposed && this.Created)
                this.m_pEvents.ActiveXControlSendMessage(ref m);
        }

        /// <summary>
        /// Ignores the proposed size and returns the current client size, so auto-sizing layout
        /// neither grows nor shrinks the label.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize) {
            return this.ClientSize;
        }

        /// <summary>
        /// Releases the container, the helper and both streams, each one after a null check.
        /// </summary>
        private void ReleaseResources() {
            if (this.components != null)
                ((IDisposable)this.components).Dispose();
            IDisposable pEvents = this.m_pEvents;
            if (pEvents != null)
                pEvents.Dispose();
            if (this.m_pImage != null)
                this.m_pImage.Close();
            if (this.m_pMouseIcon != null)
                this.m_pMouseIcon.Close();
        }

        protected override void OnPaint(PaintEventArgs e) {
            // The base paint runs with Text reading empty, so it draws without text. The flag is
            // cleared before this class draws the stored text.
            painting = true;
            base.OnPaint(e);
            painting = false;
            Graphics graphics = e.Graphics;
            Color lp;
            Rectangle clientRectangle;
            Rectangle clientRectangle2;
            Rectangle rectangle3;
            // Graphics state is saved around Module1.ctv, so any clip or transform it leaves does
            // not affect the border and text drawing.
            GraphicsState gstate = graphics.Save();
            lp = this.ForeColor;
            clientRectangle = this.ClientRectangle;

            Module1.ctv(this.m_pImage, graphics, clientRectangle, lp, this.Font, Text, m_PicturePosition);
            graphics.Restore(gstate);

            clientRectangle2 = this.ClientRectangle;
            Size size;
            Size size2;
            Size size3;
            Point point;
            Point point2;
            // Module1.ctw receives the effect, the border style and the boxed border colour, and
            // returns the rectangle the text is fitted into.
            Rectangle r = Module1.ctw(graphics, clientRectangle2, m_SpecialEffect, m_BorderStyle, (System.ValueType)m_BorderClr);
            TextFormatFlags textFormatFlags = CreateTextFormatFlags();
            size3 = r.Size;
            // The first measure is taken without TextBoxControl. If the result is wider than
            // r.Width + 1, the text is measured again without NoFullWidthCharacterBreak too, then
            // without NoPadding too, and if it is still too wide the width is clamped to r.Width.
            // Example: with r.Width 100, a first width of 120 leads to the second pass.
            Size proposedSize = System.Windows.Forms.TextRenderer.MeasureText(graphics, Text, Font, size3, textFormatFlags & ~TextFormatFlags.TextBoxControl);
            int num2 = r.Width + 1;
            if (proposedSize.Width > num2) {
                size2 = r.Size;
                proposedSize = System.Windows.Forms.TextRenderer.MeasureText(graphics, Text, Font, size2, textFormatFlags & ~(TextFormatFlags.TextBoxControl | TextFormatFlags.NoFullWidthCharacterBreak));
                int num3 = r.Width + 1;
                if (proposedSize.Width > num3) {
                    size = r.Size;
                    proposedSize = System.Windows.Forms.TextRenderer.MeasureText(graphics, Text, Font, size, textFormatFlags & ~(TextFormatFlags.NoPadding | TextFormatFlags.TextBoxControl | TextFormatFlags.NoFullWidthCharacterBreak));
                    int num4 = r.Width + 1;
                    if (proposedSize.Width > num4) {
                        proposedSize.Width = r.Width;
                    }
                }
            }
            // The text box keeps the height and top of r, and only X moves with the alignment
            // flags. Example: r.X 4, r.Width 100, text 60 wide: Right gives X 44, HorizontalCenter
            // gives 4 + 40 / 2 = 24, and otherwise X stays 4.
            int num5 = proposedSize.Width;
            int height = r.Height;
            point = r.Location;
            int num = point.X;
            point2 = r.Location;
            int top = point2.Y;
            if (textFormatFlags.HasFlag(TextFormatFlags.Right)) {
                Size rightSize = r.Size;
                num = r.X + rightSize.Width - num5;
            } else {
                if (textFormatFlags.HasFlag(TextFormatFlags.HorizontalCenter)) {
                    size = r.Size;
                    num = r.X + (size.Width - num5) / 2;
                }
            }
            Size size4 = new Size(num5, height);
            Point p = new Point(num, top);
            rectangle3 = new Rectangle(p, size4);
            // Drawing uses the full flags, including TextBoxControl. A disabled label uses
            // DisabledTextColor instead of ForeColor.
            if (this.Enabled) {
                System.Windows.Forms.TextRenderer.DrawText(graphics, this.Text, this.Font, rectangle3, this.ForeColor, textFormatFlags);
            } else {
                Color lp3 = DisabledTextColor();
                System.Windows.Forms.TextRenderer.DrawText(graphics, this.Text, this.Font, rectangle3, lp3, textFormatFlags);
            }
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified) {
            base.ScaleControl(factor, specified);
            // Scaling happens first, and then the factor is reported to the helper as a Factor
            // zoom.
            this.m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
        }

        /// <summary>
        /// Creates the container released in ReleaseResources and seeds m_BackColor from the
        /// current BackColor. The format-flag method is looked up, with no parameters, on the base
        /// type of the runtime type, and the disabled-colour method on TextRenderer. Both searches
        /// cover static and non-public members and give null when nothing matches.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            this.UseCompatibleTextRendering = false;
            this.m_pMouseIcon = null;
            this.m_Accelerator = "";
            this.m_WordWrap = true;
            Color borderClr = Color.Black;
            this.m_BorderClr = borderClr;
            this.m_BackStyle = 1;
            this.m_MousePointer = 0;
            this.m_SpecialEffect = 0;
            this.m_BackColor = this.BackColor;
            Type type = typeof(TextRenderer);
            this.createTextFormatFlags = this.GetType().BaseType.GetMethod("CreateTextFormatFlags", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            this.disabledTextColor = type.GetMethod("DisabledTextColor", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
        }
        
        /// <summary>
        /// Without the reflected method, the flags are NoPadding alone and WordWrap has no effect.
        /// Otherwise the returned value is converted to int, a fixed constant is added, and
        /// WordWrap adds TextBoxControl, WordBreak and NoFullWidthCharacterBreak. OnPaint's
        /// measuring passes then strip some of these one by one when the text does not fit.
        /// </summary>
        private TextFormatFlags CreateTextFormatFlags() {
            TextFormatFlags textFormatFlags = TextFormatFlags.NoPadding;
            if (this.createTextFormatFlags != null) {
                textFormatFlags = (TextFormatFlags)(Convert.ToInt32(this.createTextFormatFlags.Invoke(this, Type.EmptyTypes)) + 268435456);
                if (this.m_WordWrap)
                    textFormatFlags = textFormatFlags | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak | TextFormatFlags.NoFullWidthCharacterBreak;
            }
            return textFormatFlags;
        }

        /// <summary>
        /// Starts from ControlPaint.Dark of the back colour. When the reflected TextRenderer method
        /// was found, its result replaces that colour; it is called statically with BackColor as
        /// its one argument.
        /// </summary>
        private Color DisabledTextColor() {
            Color color = ControlPaint.Dark(this.BackColor);
            if (this.disabledTextColor != null)
                color = (Color)this.disabledTextColor.Invoke(null, new ValueType[1] {
                this.BackColor
                });
            return color;
        }

        /// <summary>
        /// Acts only when MousePointer is 99 and an icon stream is set. A new Cursor is built on
        /// each call, and the stream is rewound so it can be read again.
        /// </summary>
        private void CustomMouseIcon() {
            if (this.m_MousePointer == 99 && this.m_pMouseIcon != null) {
                this.Cursor = new Cursor(this.m_pMouseIcon);
                this.m_pMouseIcon.Position = 0;
            }
        }
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            // On explicit disposal, resources are released and the base is still disposed if
            // releasing throws. From a finalizer, only the base runs.
            if (disposing) {
                try {
                    this.ReleaseResources();
                } finally {
                    base.Dispose(true);
                }
            } else
                base.Dispose(disposing);
        }
    }
}
