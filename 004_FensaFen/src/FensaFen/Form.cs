/*
 * Wraps a WinForms window for the engine. Form keeps the class pointer read from the dispatch
 * object and a WFormEvent, through which it raises Loaded and Click and learns whether layout
 * events are wanted; its scroll properties are mapped onto AutoScroll. WApplicationContext runs
 * such a form in a message loop of its own. WTransparentEvents subscribes to the child controls
 * that make up a composite control and re-raises their clicks, keys and mouse actions on the
 * owner's event object, with a flag set per child deciding which kinds pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FensaFen
{
    /// <summary>The UserForm: the window the engine shows, holding the other controls.</summary>
    public class Form : System.Windows.Forms.Form, IControl
    {
        private unsafe IClass* m_pClass;
        private WFormEvent m_pEvents;

        public unsafe Form(ITalretecVBADispatch* pDispatch, WControl* pControl)
        {
            // The class pointer is taken from the int at byte offset 8 of the dispatch object.
            m_pClass = (IClass*)(*(int*)((byte*)pDispatch + 8));
            m_pEvents = new WFormEvent(pDispatch, pControl);
        }

        public unsafe IClass* talretecVBAClass
        {
            get { return m_pClass; }
        }

        public bool LayoutEvent
        {
            // False until the event object exists; the attribute marshals the bool as one byte for
            // native callers.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_pEvents != null && m_pEvents.LayoutEvent; }
        }

        // The scroll area and position, in pixels; a scroll area makes the form scroll.
        public int ScrollWidth
        {
            get { return AutoScrollMinSize.Width; }
            // Setting either size turns AutoScroll on and keeps the other dimension.
            set { AutoScroll = true; AutoScrollMinSize = new Size(value, AutoScrollMinSize.Height); }
        }

        public int ScrollHeight
        {
            get { return AutoScrollMinSize.Height; }
            set { AutoScroll = true; AutoScrollMinSize = new Size(AutoScrollMinSize.Width, value); }
        }

        public int ScrollLeft
        {
            // WinForms reports a scrolled position as negative, so 120 px scrolled right reads
            // AutoScrollPosition.X = -120 and ScrollLeft = 120.
            get { return -AutoScrollPosition.X; }
            // The setter takes the positive value the getter returns; the other axis is kept by
            // reading ScrollTop.
            set { AutoScrollPosition = new Point(value, ScrollTop); }
        }

        public int ScrollTop
        {
            get { return -AutoScrollPosition.Y; }
            set { AutoScrollPosition = new Point(ScrollLeft, value); }
        }

        public void HideForm()
        {
            Hide();
        }

        public virtual bool IsLoadedResource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_pEvents != null && m_pEvents.LoadedResource; }
        }

        public virtual void OnLoadedResource()
        {
            // Events are wired before Loaded fires, so Loaded handlers see a connected form;
            // unlike the getters this needs m_pEvents to be non-null.
            m_pEvents.initializeEvents(this);
            m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);
        }

        public virtual void OnClick()
        {
            m_pEvents.OnEvent_Click(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            // The event object is released only on explicit disposal, not on the finalizer path.
            if (disposing)
                m_pEvents?.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>The message loop the engine runs a modeless UserForm in.</summary>
    public class WApplicationContext : ApplicationContext
    {
        /// <summary>
        /// Passing the form makes the context end its loop when that form closes.
        /// </summary>
        public WApplicationContext(System.Windows.Forms.Form form) : base(form)
        {
        }
    }

    /// <summary>Passes the events of a control's inner parts on to the control's own event object,
    /// as if the control itself had raised them.</summary>
    public class WTransparentEvents : WTransparentEventsBase, ITransparentEvents, ITransparentMouseEvents
    {
        /// <summary>
        /// Maps each hooked child to the event kinds now let through; handlers are attached once
        /// and the flags are checked each time an event fires.
        /// </summary>
        private readonly WEvent m_pEvents;
        private readonly Dictionary<Control, TransparentEventType> m_Children = new Dictionary<Control, TransparentEventType>();

        public WTransparentEvents(Control pControl, WEvent pEvents) : base(pControl)
        {
            m_pEvents = pEvents;
        }

        public bool AllowToolTip { get; set; }

        public override void AddControl(Control pControl)
        {
            // Full forwarding: keys, mouse moves, clicks and button presses.
            AddEvent(pControl, TransparentEventType.Sys | TransparentEventType.Mouse | TransparentEventType.SupportClick | TransparentEventType.SupportUpDown);
        }

        public override void AddControls(params Control[] pControls)
        {
            foreach (Control control in pControls)
                AddControl(control);
        }

        public void AddControlToMouseEvent(Control pControl)
        {
            // Everything but Sys, so the child's KeyDown and KeyUp are not forwarded; KeyPress
            // still is.
            AddEvent(pControl, TransparentEventType.Mouse | TransparentEventType.SupportClick | TransparentEventType.SupportUpDown);
        }

        public void AddEvent(Control pControl, TransparentEventType type)
        {
            if (pControl == null)
                return;
            // Handlers are attached only the first time a child is seen, so later AddEvent calls
            // widen its flags without doubling events; old is 0 on the first add.
            if (!m_Children.TryGetValue(pControl, out TransparentEventType old))
            {
                pControl.Click += (s, e) => { if (Has(pControl, TransparentEventType.SupportClick)) m_pEvents.OnEvent_Click(m_pParent, e); };
                pControl.DoubleClick += (s, e) => { if (Has(pControl, TransparentEventType.SupportClick)) m_pEvents.OnEvent_DblClick(m_pParent, e); };
                pControl.MouseDown += (s, e) => Mouse(pControl, 0, TransparentEventType.SupportUpDown, e);
                pControl.MouseUp += (s, e) => Mouse(pControl, 1, TransparentEventType.SupportUpDown, e);
                pControl.MouseMove += (s, e) => Mouse(pControl, 2, TransparentEventType.Mouse, e);
                pControl.MouseLeave += (s, e) => { if (AllowToolTip && m_pParent != null) FormToolTip.Hide(m_pParent); };
                // Sys covers the key messages a control may take over itself (its PreProcessMessage); characters always pass.
                pControl.KeyDown += (s, e) => { if (Has(pControl, TransparentEventType.Sys)) m_pEvents.OnEvent_KeyDown(m_pParent, e); };
                pControl.KeyUp += (s, e) => { if (Has(pControl, TransparentEventType.Sys)) m_pEvents.OnEvent_KeyUp(m_pParent, e); };
                pControl.KeyPress += (s, e) => { if (m_pParent != null) m_pEvents.OnEvent_KeyPress(m_pParent, e); };
            }
            // Flags add up: adding Mouse (2) to a child with Sys (1) gives 3.
            m_Children[pControl] = old | type;
        }

        public void RemoveEvent(Control pControl, TransparentEventType type)
        {
            // Handlers stay attached; clearing flags only makes Has refuse, and an unknown child
            // is ignored.
            if (pControl != null && m_Children.TryGetValue(pControl, out TransparentEventType old))
                m_Children[pControl] = old & ~type;
        }

        private bool Has(Control pControl, TransparentEventType type)
        {
            // Every forward needs a parent and at least one of the asked flags.
            return m_pParent != null && m_Children.TryGetValue(pControl, out TransparentEventType types) && (types & type) != 0;
        }

        // Mouse positions are handed on in the parent's client coordinates.
        private void Mouse(Control pControl, int kind, TransparentEventType type, MouseEventArgs e)
        {
            // The tooltip follows any mouse move, even when Mouse forwarding is off for this
            // child.
            if (type == TransparentEventType.Mouse && AllowToolTip && m_pParent != null)
                FormToolTip.ShowToolTip(m_pParent);
            if (!Has(pControl, type))
                return;
            // Converted through screen coordinates: a press at (5,5) in a child placed at (20,10)
            // directly in the parent's client area becomes (25,15).
            Point point = m_pParent.PointToClient(pControl.PointToScreen(e.Location));
            var args = new MouseEventArgs(e.Button, e.Clicks, point.X, point.Y, e.Delta);
            // Mouse forwarding needs m_pEvents to be a WUIControlEvent; any other WEvent makes
            // this cast throw.
            var events = (WUIControlEvent)m_pEvents;
            // Kind 0 is down, 1 up, anything else move, as the subscriptions pass them.
            if (kind == 0)
                events.OnEvent_MouseDown(m_pParent, args);
            else if (kind == 1)
                events.OnEvent_MouseUp(m_pParent, args);
            else
                events.OnEvent_MouseMove(m_pParent, args);
        }
    }
}
