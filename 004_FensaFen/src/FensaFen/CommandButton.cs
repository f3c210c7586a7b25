/*
 * Wraps a Windows Forms button so that a TalretecVBA dispatch object can drive it. The constructor
 * reads a class pointer from the dispatch and builds a WUIControlEvent helper, which receives the
 * control's events. Properties hold Forms-style settings such as BackStyle, Accelerator, Picture
 * and MousePointer, and update the Windows Forms state when they change. After the host calls
 * OnLoadedResource, the helper's events are wired and the picture painter is attached. Mouse-up,
 * click, command-key, scaling and window messages are passed on to the helper, and outside a
 * parent Form each window message is forwarded too.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TalretecVBA;

namespace FensaFen {
    public partial class CommandButton : Button, IControl {
        // Fields
        private unsafe TalretecVBA.IClass* m_pClass;
        /// <summary>
        /// Event helper built in the constructor. Most overrides call it without a null check, so
        /// they depend on construction having succeeded.
        /// </summary>
        private WUIControlEvent m_pEvents;
        /// <summary>
        /// Streams set through Picture and MouseIcon. ReleaseResources closes them, so callers hand
        /// them over to this control.
        /// </summary>
        private Stream m_pImage;
        private Stream m_pMouseIcon;
        private string m_Accelerator;
        private bool m_WordWrap;
        private bool m_Locked;
        private bool m_TakeFocusOnClick;
        /// <summary>
        /// Colour saved when BackStyle switches to 0, so a later non-zero BackStyle can restore it.
        /// It starts as Color.Empty, which means there is nothing to restore.
        /// </summary>
        private Color m_BackColor;
        private int m_BackStyle;
        private int m_PicturePosition;
        private int m_MousePointer;
        /// <summary>
        /// Cursor built from MouseIcon. It is kept so the previous one can be disposed when a new
        /// icon replaces it.
        /// </summary>
        private Cursor m_CustomCursor;
        private Container components;

        // Methods
        public unsafe CommandButton(ITalretecVBADispatch* pDispatch, WControl *pControl) {
            // The class pointer is read from the dispatch object at a fixed offset. If the helper
            // or InitializeComponent throws, the finally block disposes the half-built control
            // because the flag is still false, and the exception still propagates.
            this.m_pClass = *(TalretecVBA.IClass**)((byte*)pDispatch + 8);
            bool initialized = false;
            try {
                this.m_pEvents = new FensaFen.WUIControlEvent(pDispatch, pControl);
                this.InitializeComponent();
                initialized = true;
            } finally {
                if (!initialized)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Returns the pointer read in the constructor. Nothing in this class releases it.
        /// </summary>
        public unsafe TalretecVBA.IClass* talretecVBAClass {
            get {
                return m_pClass;
            }
        }

        public Stream Picture {
            get {
                return this.m_pImage;
            }
            // Repaints only once the control has been created. Before that, the new stream is
            // drawn when painting starts.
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
                // Keeps only the first character, e.g. "Save" becomes "S". An empty string is kept
                // as it is, and null throws on Length. The current Text is then passed through
                // Module1.MarkAccelerator with that character.
                this.m_Accelerator = value.Length > 0 ? value.Substring(0, 1) : value;
                this.Text = Module1.MarkAccelerator(this.Text, this.m_Accelerator);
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

        public bool Locked {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.m_Locked;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.m_Locked = value;
            }
        }

        public bool TakeFocusOnClick {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.m_TakeFocusOnClick;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.m_TakeFocusOnClick = value;
                // Toggles the Selectable style, and UpdateStyles applies it at once, so false
                // stops the button from taking focus.
                base.SetStyle(ControlStyles.Selectable, value);
                base.UpdateStyles();
            }
        }

        public int BackStyle {
            get {
                return this.m_BackStyle;
            }
            set {
                this.m_BackStyle = value;
                // Value 0 stashes the current colour and then goes transparent. The stash is
                // skipped if the colour is already Transparent, so a second 0 keeps the earlier
                // stash. Any other value restores the stash if one exists. Example: with Red
                // showing, 0 stores Red and shows Transparent, and 1 then shows Red again.
                if (value == 0) {
                    if (base.BackColor != Color.Transparent)
                        this.m_BackColor = base.BackColor;
                    base.BackColor = Color.Transparent;
                } else if (!this.m_BackColor.IsEmpty) {
                    base.BackColor = this.m_BackColor;
                }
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

        public int MousePointer {
            get {
                return this.m_MousePointer;
            }
            set {
                // Module1.hpk receives the value first. CustomMouseIcon then applies MouseIcon
                // only when the pointer is 99, so setting MousePointer and MouseIcon in either
                // order ends with the custom cursor.
                Module1.hpk(this, value);
                this.m_MousePointer = value;
                this.CustomMouseIcon();
            }
        }

        /// <summary>
        /// The focus rectangle and mnemonic underlines are always drawn, whatever the system
        /// keyboard-cue setting.
        /// </summary>
        protected override bool ShowFocusCues {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return true;
            }
        }

        protected override bool ShowKeyboardCues {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return true;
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
        /// Order matters here. The helper is wired to this control before CompleteLayout is hooked
        /// and Loaded is raised, and the picture painter is attached last, so Picture is not drawn
        /// before this call.
        /// </summary>
        public virtual void OnLoadedResource() {
            this.m_pEvents.initializeEvents(this);
            this.m_pEvents.CompleteLayout = (CompleteLayoutHandler) Delegate.Combine(this.m_pEvents.CompleteLayout, new CompleteLayoutHandler(this.CommandButton_CompleteLayout));
            this.m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);
            this.Paint += new PaintEventHandler(this.CommandButton_Paint);
        }
        
        /// <summary>
        /// A mouse click reaches the base, and so the Click event, only when its args equal the
        /// ones OnMouseUp stored on the helper. Keyboard and other non-mouse clicks always pass
        /// through.
        /// </summary>
        protected override void OnClick(EventArgs mevent) {
            if (mevent is MouseEventArgs) {
                if (mevent.Equals(this.m_pEvents.ClickEventArgs))
                    base.OnClick(mevent);
            } else
                base.OnClick(mevent);
        }
        
        /// <summary>
        /// Raises the helper's Click event directly, without going through the Windows Forms click
        /// path.
        /// </summary>
        public virtual void OnClick() {
            this.m_pEvents.OnEvent_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Releases the container, the helper, both streams and the custom cursor. Each one is
        /// checked for null first, so this also runs after a partial setup.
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
            if (this.m_CustomCursor != null)
                this.m_CustomCursor.Dispose();
        }

        /// <summary>
        /// The base handles the message first. Outside a Form, a position change is reported as a
        /// Size zoom built from two ints read from LParam at offsets 16 and 20. Every message is
        /// then forwarded to the helper while the control is created and not disposed.
        /// </summary>
        protected override unsafe void WndProc(ref Message m) {
            base.WndProc(ref m);
            if (m.Msg == WEvent.WM_WINDOWPOSCHANGED && (this.FindForm() == null && this.m_pEvents != null)) {
                byte* windowPos = (byte*)m.LParam.ToPointer();
                this.m_pEvents.OnEvent_Zoom(this, new FensaFen.WControlEvent.ZoomEventArgs(FensaFen.WControlEvent.ZoomEventArgs.ZoomType.Size, new SizeF((float) *(int*)(windowPos + 16), (float) *(int*)(windowPos + 20))));
            }
            if (this.FindForm() == null && !this.IsDisposed && this.Created)
                this.m_pEvents.ActiveXControlSendMessage(ref m);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            // The base result is returned unchanged. Only an exact Tab or Return with no
            // modifiers, while this button has focus, is also reported to the helper as KeyDown.
            bool flag = base.ProcessCmdKey(ref msg, keyData);
            if (keyData == Keys.Tab || keyData == Keys.Return) {
                if (this.Focused)
                    this.m_pEvents.OnEvent_KeyDown(this, new KeyEventArgs(keyData));
            }
            return flag;
        }

        protected override void OnMouseUp(MouseEventArgs mevent) {
            // The args are stored before the base runs, so they are in place if the base raises a
            // click from this release.
            this.m_pEvents.ClickEventArgs = mevent;
            base.OnMouseUp(mevent);
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified) {
            base.ScaleControl(factor, specified);
            // Scaling happens first, and then the factor is reported to the helper as a Factor
            // zoom.
            this.m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
        }

        /// <summary>
        /// SupportsTransparentBackColor is needed because BackStyle 0 sets Color.Transparent.
        /// UserPaint and double buffering let the painter draw over the button. Defaults: BackStyle
        /// 1, word wrap and focus on click turned on, and no stashed colour.
        /// </summary>
        private void InitializeComponent() {
            base.SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, true);
            base.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.UseCompatibleTextRendering = false;
            this.m_pMouseIcon = null;
            this.m_MousePointer = 0;
            this.m_BackStyle = 1;
            this.m_Accelerator = "";
            this.m_WordWrap = true;
            this.m_TakeFocusOnClick = true;
            this.m_Locked = false;
            this.m_BackColor = Color.Empty;
        }
        
        /// <summary>
        /// Acts only when MousePointer is 99 and an icon stream is set. The stream is rewound after
        /// reading so a later call can rebuild the cursor. The old cursor is disposed only after
        /// the new one is assigned.
        /// </summary>
        private void CustomMouseIcon() {
            if (this.m_MousePointer == 99 && this.m_pMouseIcon != null) {
                Cursor oldCursor = this.m_CustomCursor;
                this.m_CustomCursor = new Cursor(this.m_pMouseIcon);
                this.Cursor = this.m_CustomCursor;
                this.m_pMouseIcon.Position = 0;
                if (oldCursor != null)
                    oldCursor.Dispose();
            }
        }
        private void CommandButton_Paint(object sender, PaintEventArgs e) {
            Rectangle clientRectangle = base.ClientRectangle;
            // Draws the Picture stream across the client area through Module1.ctv. This handler is
            // attached only in OnLoadedResource.
            Module1.ctv(this.m_pImage, e.Graphics, clientRectangle, -1, -1, -1, false);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            // On explicit disposal, resources are released and the base is still disposed if
            // releasing throws. From a finalizer, only the base runs.
            if (disposing) {
                try {
                    ReleaseResources();
                } finally {
                    base.Dispose(true);
                }
            } else {
                base.Dispose(disposing);
            }
        }
    }
}
