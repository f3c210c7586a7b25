/*
 * Turns WinForms events into calls on the engine's fire-event function. Each argument is passed as
 * a 16-byte variant in a block that Module1.new allocates. A handler first builds the block with
 * _newArgs and fills one slot per argument with _setArg, then calls _invokeEvent. Afterwards it
 * reads any ByRef answers back with _getArg, writes them into the WinForms event args, and frees
 * the block with Module1.delete. The answers must be read before the delete, because the ByRef
 * values live inside that same block.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FensaFen
{
    // The half of WEvent that hands each WinForms event to the engine: the listener hung at
    // dispatch +4 is called with the event id and the event's arguments as 16-byte variants.
    public unsafe partial class WEvent
    {
        public const int WM_WINDOWPOSCHANGED = 0x0047;
        public const int WM_KEYFIRST = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_SYSKEYDOWN = 0x0104;
        public const int WM_SYSKEYUP = 0x0105;
        public const int DRAGDROP_PASTE = 2;
        public const int DRAGOVER_ENTER = 0;

        /// <summary>
        /// These are the tags written into each variant's vt. VT_BYREF is ORed onto a base type,
        /// and then the value itself sits in the 8-byte slot that belongs to that argument past the
        /// variants.
        /// </summary>
        const ushort VT_I2 = 2, VT_I4 = 3, VT_R4 = 4, VT_DISPATCH = 9, VT_BOOL = 11, VT_BYREF = 0x4000;

        /// <summary>
        /// this() runs first, so the dispatch and control pointers are stored over whatever that
        /// constructor set.
        /// </summary>
        public WEvent(ITalretecVBADispatch* pDispatch, WControl* pWControl) : this()
        {
            m_pDispatch = pDispatch;
            m_pWControl = pWControl;
        }

        // Calls the listener with argc variants; byref arguments point into the same block, past the variants.
        // The block lies in the engine's memory, where its 32-bit pointer slots can reach.
        protected int _invokeEvent(int dispId, int argc, tagTVariant* argv)
        {
            // Without a dispatch the listener is never read. With no listener or no function
            // pointer, nothing fires and 0 comes back, so callers read their ByRef slots
            // unchanged: _fireCancel then returns false, and key codes come back as they went in.
            CTalretecVBAInternalEventsListener* listener = m_pDispatch == null ? null : eventListener;
            if (listener == null || listener->pfnFireEvent == IntPtr.Zero)
                return 0;
            // A fresh delegate is built over the native pointer on every call.
            var fire = (FireEventProc)Marshal.GetDelegateForFunctionPointer(listener->pfnFireEvent, typeof(FireEventProc));
            return fire(m_pDispatch, dispId, argc, argv);
        }

        private static tagTVariant* _newArgs(int argc)
        {
            // Each argument takes 16 bytes for its variant and 8 for its ByRef slot. For example,
            // argc 8 gives 128 + 64 = 192 bytes, and argc 1 gives 24.
            uint size = (uint)(argc * 16 + argc * 8);
            byte* block = (byte*)global::Module1.@new(size);
            // Zeroing leaves every tag and slot at 0, so a ByRef value the engine does not touch
            // reads back as 0.
            for (uint i = 0; i < size; i++)
                block[i] = 0;
            return (tagTVariant*)block;
        }

        private static void _setArg(tagTVariant* argv, int argc, int i, ushort vt, double value)
        {
            tagTVariant* v = argv + i;
            if ((vt & VT_BYREF) != 0)
            {
                // Argument i has its ByRef slot at argc * 16 + i * 8. For argc 8 and i 6 that is
                // 128 + 48 = 176. The stored value uses the base type, not the flagged tag.
                long* target = (long*)((byte*)argv + argc * 16 + i * 8);
                _store(target, (ushort)(vt & ~VT_BYREF), value);
                v->byref = target;
            }
            else
                _store(&v->llVal, vt, value);
            // The tag keeps the VT_BYREF flag, which is how _getArg knows to follow byref.
            v->vt = vt;
        }

        private static void _store(long* target, ushort vt, double value)
        {
            // VT_I2 truncates to a short, VT_BOOL stores -1 for any nonzero value and 0 otherwise,
            // VT_R4 stores a float, and VT_DISPATCH stores a null pointer. Every other tag, VT_I4
            // included, stores an int.
            switch (vt)
            {
                case VT_I2: *(short*)target = (short)value; break;
                case VT_BOOL: *(short*)target = (short)(value != 0 ? -1 : 0); break;
                case VT_R4: *(float*)target = (float)value; break;
                case VT_DISPATCH: *(int*)target = 0; break;
                default: *(int*)target = (int)value; break;
            }
        }

        private static int _getArg(tagTVariant* argv, int i)
        {
            tagTVariant* v = argv + i;
            short* target = (v->vt & VT_BYREF) != 0 ? (short*)v->byref : (short*)&v->llVal;
            // Only VT_I4 is read as a full int; any other tag reads its low 16 bits sign-extended.
            // A VT_BOOL True therefore reads as -1, which is nonzero.
            return (v->vt & ~VT_BYREF) == VT_I4 ? *(int*)target : *target;
        }

        private int _fire(int dispId)
        {
            return _invokeEvent(dispId, 0, null);
        }

        // Fires an event whose only argument is a ByRef Cancel and returns the engine's answer.
        private bool _fireCancel(int dispId)
        {
            // The one-argument block starts with Cancel as a ByRef False, so a listener that never
            // runs leaves it False.
            tagTVariant* argv = _newArgs(1);
            _setArg(argv, 1, 0, VT_BOOL | VT_BYREF, 0);
            _invokeEvent(dispId, 1, argv);
            // Any nonzero answer counts as a cancel.
            bool cancel = _getArg(argv, 0) != 0;
            global::Module1.delete(argv);
            return cancel;
        }

        private static short _shift()
        {
            Keys modifiers = Control.ModifierKeys;
            // The result is a bit mask with Shift as 1, Ctrl as 2 and Alt as 4, so Ctrl+Shift
            // gives 3.
            return (short)(((modifiers & Keys.Shift) != 0 ? 1 : 0) | ((modifiers & Keys.Control) != 0 ? 2 : 0) | ((modifiers & Keys.Alt) != 0 ? 4 : 0));
        }

        private static short _button(MouseButtons buttons)
        {
            // Left is 1, Right is 2 and Middle is 4. The X buttons add nothing, so a lone X button
            // gives 0.
            return (short)(((buttons & MouseButtons.Left) != 0 ? 1 : 0) | ((buttons & MouseButtons.Right) != 0 ? 2 : 0) | ((buttons & MouseButtons.Middle) != 0 ? 4 : 0));
        }

        // Pixels to the points the engine measures in.
        private static float _points(int pixels)
        {
            // 96 pixels give 72 points and 10 pixels give 7.5, whatever the screen's real DPI.
            return pixels * 72f / 96f;
        }

        protected void _invokeMouseEvents(int dispId, object sender, MouseEventArgs e)
        {
            // The argument order is button, shift, X and Y, with the coordinates as points
            // relative to the control.
            tagTVariant* argv = _newArgs(4);
            _setArg(argv, 4, 0, VT_I2, _button(e.Button));
            _setArg(argv, 4, 1, VT_I2, _shift());
            _setArg(argv, 4, 2, VT_R4, _points(e.X));
            _setArg(argv, 4, 3, VT_R4, _points(e.Y));
            _invokeEvent(dispId, 4, argv);
            global::Module1.delete(argv);
        }

        protected void _invokeDragOverEvents(int dispId, int dragState, object sender, DragEventArgs e)
        {
            // Drag coordinates arrive in screen space and are moved into the sender's client
            // space. A null e or a sender that is not a Control gives 0,0.
            Point point = e != null && sender is Control control ? control.PointToClient(new Point(e.X, e.Y)) : Point.Empty;
            tagTVariant* argv = _newArgs(8);
            // The slots are: 0 a ByRef Cancel, 1 and 2 null objects, 3 and 4 X and Y, 5 the drag
            // state, 6 a ByRef effect limited to Copy|Move, and 7 the shift mask.
            _setArg(argv, 8, 0, VT_BOOL | VT_BYREF, 0);
            _setArg(argv, 8, 1, VT_DISPATCH, 0);
            _setArg(argv, 8, 2, VT_DISPATCH, 0);
            _setArg(argv, 8, 3, VT_R4, _points(point.X));
            _setArg(argv, 8, 4, VT_R4, _points(point.Y));
            _setArg(argv, 8, 5, VT_I4, dragState);
            _setArg(argv, 8, 6, VT_I4 | VT_BYREF, e != null ? (int)e.AllowedEffect & 3 : 0);
            _setArg(argv, 8, 7, VT_I2, _shift());
            _invokeEvent(dispId, 8, argv);
            if (e != null)
                e.Effect = _getArg(argv, 0) != 0 ? DragDropEffects.None : (DragDropEffects)(_getArg(argv, 6) & 3);
            global::Module1.delete(argv);
        }

        public void OnEvent_Click(object sender, EventArgs e) { _fire(EVENT_ID_CLICK); }

        public void OnEvent_DblClick(object sender, EventArgs e)
        {
            // The flag is kept only on a WUIControlEvent; other event objects fire and drop the
            // answer.
            bool cancel = _fireCancel(EVENT_ID_DBLCLICK);
            if (this is WUIControlEvent ui)
                ui.CancelDoubleClick = cancel;
        }

        public virtual void OnEvent_Change(object sender, EventArgs e) { _fire(EVENT_ID_CHANGE); }

        public void OnEvent_Enter(object sender, EventArgs e) { _fire(EVENT_ID_ENTER); }

        public void OnEvent_Exit(object sender, EventArgs e)
        {
            // A cancelled Exit puts focus back on the sender.
            if (_fireCancel(EVENT_ID_EXIT) && sender is Control control)
                control.Focus();
        }

        public void OnEvent_BeforeUpdate(object sender, CancelEventArgs e)
        {
            // The answer is recorded for OnEvent_AfterUpdate and also cancels the WinForms
            // validation.
            bool cancel = _fireCancel(EVENT_ID_BEFOREUPDATE);
            if (this is WControlEvent control)
                control.CancelBeforeUpdate = cancel;
            e.Cancel = cancel;
        }

        public void OnEvent_AfterUpdate(object sender, EventArgs e)
        {
            // A WControlEvent skips AfterUpdate after a cancelled BeforeUpdate; any other WEvent
            // always fires it.
            if (!(this is WControlEvent control) || !control.CancelBeforeUpdate)
                _fire(EVENT_ID_AFTERUPDATE);
        }

        public void OnEvent_GotFocus(object sender, EventArgs e) { _fire(EVENT_ID_GOTFOCUS); }

        public void OnEvent_LostFocus(object sender, EventArgs e) { _fire(EVENT_ID_LOSTFOCUS); }

        public void OnEvent_KeyDown(object sender, KeyEventArgs e) { _invokeKeyEvent(EVENT_ID_KEYDOWN, e); }

        public void OnEvent_KeyUp(object sender, KeyEventArgs e) { _invokeKeyEvent(EVENT_ID_KEYUP, e); }

        // KeyCode is ByRef: the engine may change it, or clear it to swallow the key.
        private void _invokeKeyEvent(int dispId, KeyEventArgs e)
        {
            WKeyEventArgs wkey = e as WKeyEventArgs;
            tagTVariant* argv = _newArgs(2);
            // The key code travels as a 16-bit ByRef value.
            _setArg(argv, 2, 0, VT_I2 | VT_BYREF, (int)(wkey != null ? wkey.KeyCode : e.KeyCode));
            _setArg(argv, 2, 1, VT_I2, _shift());
            _invokeEvent(dispId, 2, argv);
            Keys keyCode = (Keys)_getArg(argv, 0);
            // A WKeyEventArgs takes back whatever code the engine returns. Plain KeyEventArgs can
            // only be suppressed, which happens when the engine returns 0; any other change is
            // dropped.
            if (wkey != null)
                wkey.KeyCode = keyCode;
            else if (keyCode == Keys.None)
                e.SuppressKeyPress = true;
            global::Module1.delete(argv);
        }

        public void OnEvent_KeyPress(object sender, KeyPressEventArgs e)
        {
            tagTVariant* argv = _newArgs(1);
            // The character goes out as a 16-bit ByRef code.
            _setArg(argv, 1, 0, VT_I2 | VT_BYREF, e.KeyChar);
            _invokeEvent(EVENT_ID_KEYPRESS, 1, argv);
            int keyAscii = _getArg(argv, 0);
            // An answer of 0 swallows the key. Any other answer replaces the character, so 65
            // becomes 'A'.
            if (keyAscii == 0)
                e.Handled = true;
            else
                e.KeyChar = (char)keyAscii;
            global::Module1.delete(argv);
        }

        public void OnEvent_DragDrop(object sender, DragEventArgs e)
        {
            // The action is paste only on a WUIControlEvent whose dragDropAction equals
            // DRAGDROP_PASTE.
            int action = this is WUIControlEvent ui && ui.dragDropAction == DRAGDROP_PASTE ? fmACTIONPASTE : fmACTIONDRAGDROP;
            Point point = sender is Control control ? control.PointToClient(new Point(e.X, e.Y)) : Point.Empty;
            tagTVariant* argv = _newArgs(8);
            // This is the drag-over layout with the action in slot 3, which shifts X, Y and the
            // drag state out. The effect stays ByRef in slot 6 and Cancel in slot 0.
            _setArg(argv, 8, 0, VT_BOOL | VT_BYREF, 0);
            _setArg(argv, 8, 1, VT_DISPATCH, 0);
            _setArg(argv, 8, 2, VT_DISPATCH, 0);
            _setArg(argv, 8, 3, VT_I4, action);
            _setArg(argv, 8, 4, VT_R4, _points(point.X));
            _setArg(argv, 8, 5, VT_R4, _points(point.Y));
            _setArg(argv, 8, 6, VT_I4 | VT_BYREF, (int)e.AllowedEffect & 3);
            _setArg(argv, 8, 7, VT_I2, _shift());
            _invokeEvent(EVENT_ID_BEFOREDROPORPASTE, 8, argv);
            // A cancel wins over any effect the engine chose.
            e.Effect = _getArg(argv, 0) != 0 ? DragDropEffects.None : (DragDropEffects)(_getArg(argv, 6) & 3);
            global::Module1.delete(argv);
        }

        public void OnEvent_Scroll(object sender, ScrollEventArgs e)
        {
            // Controls that are not scroll bars fire on every scroll. A ScrollBar fires only on
            // ThumbTrack, so a line or page step from a scroll bar fires nothing.
            if (!(sender is System.Windows.Forms.ScrollBar) || e.Type == ScrollEventType.ThumbTrack)
                _fire(EVENT_ID_SCROLL);
        }

        public void OnEvent_DropButtonClick(object sender, EventArgs e) { _fire(EVENT_ID_DROPBUTTONCLICK); }

        public void OnEvent_AddControl(object sender, ControlEventArgs e) { _fire(EVENT_ID_ADDCONTROL); }

        public void OnEvent_RemoveControl(object sender, ControlEventArgs e) { _fire(EVENT_ID_REMOVECONTROL); }

        public void OnEvent_Activate(object sender, EventArgs e) { _fire(EVENT_ID_ACTIVATE); }

        public void OnEvent_Terminate(object sender, EventArgs e) { _fire(EVENT_ID_TERMINATE); }

        // The forms that raise these from their own overrides rather than through subscriptions.
        public void OnEvent_Change_TEST(object sender, EventArgs e) { OnEvent_Change(sender, e); }

        public void OnEvent_Enter_TEST(object sender, EventArgs e) { OnEvent_Enter(sender, e); }

        public void OnEvent_Exit_TEST(object sender, EventArgs e) { OnEvent_Exit(sender, e); }

        public void OnEvent_BeforeUpdate_TEST(object sender, CancelEventArgs e) { OnEvent_BeforeUpdate(sender, e); }

        public void OnEvent_AfterUpdate_TEST(object sender, EventArgs e) { OnEvent_AfterUpdate(sender, e); }
    }
}
