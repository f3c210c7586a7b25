/*
 * Stands in for the engine side of the controls under test. Dispatch structures are allocated in
 * engine memory, and each one points to a single shared listener whose fire-event pointer calls
 * OnEvent. OnEvent finds the owning Engine by the dispatch's address and records the event name,
 * id and integer arguments. If Answer is set, it also writes Answer into the first by-reference
 * argument. The static state is shared by all instances, which is one more reason the tests run
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TalretecVBA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FensaFen.Tests
{
    // The engine's part, as the tests need it: dispatches whose listener records each event, wrappers
    // holding a gcroot to their control, a form to show the controls on.
    public sealed unsafe class Engine : IDisposable
    {
        /// <summary>
        /// Kept in a static field so the delegate is not garbage-collected while native code holds
        /// its function pointer. It must stay declared before s_listener, because static
        /// initializers run in textual order and NewListener reads s_fire.
        /// </summary>
        static readonly FireEventProc s_fire = OnEvent;
        static readonly CTalretecVBAInternalEventsListener* s_listener = NewListener();
        /// <summary>
        /// Keyed by dispatch address, so the static OnEvent can find the Engine that created the
        /// dispatch.
        /// </summary>
        static readonly Dictionary<long, Engine> s_owners = new Dictionary<long, Engine>();

        public readonly List<(string Name, int Id, int[] Args)> Events = new List<(string, int, int[])>();
        public readonly System.Windows.Forms.Form Form = new System.Windows.Forms.Form();
        readonly Dictionary<long, string> m_names = new Dictionary<long, string>();

        static CTalretecVBAInternalEventsListener* NewListener()
        {
            var listener = (CTalretecVBAInternalEventsListener*)EngineMemory.Alloc(16);
            listener->pfnFireEvent = Marshal.GetFunctionPointerForDelegate(s_fire);
            return listener;
        }

        static int OnEvent(ITalretecVBADispatch* pDispatch, int dispId, int argc, tagTVariant* argv)
        {
            var args = new int[argc];
            for (int i = 0; i < argc; i++)
            {
                tagTVariant* v = argv + i;
                // When the 0x4000 bit of vt is set, the value is read through byref; otherwise it
                // sits inline in llVal.
                short* p = (v->vt & 0x4000) != 0 ? (short*)v->byref : (short*)&v->llVal;
                // A low 12-bit type of 3 is read as a 32-bit int; any other type is read as a
                // 16-bit short. For example, vt 0x4002 reads a short through byref.
                args[i] = (v->vt & 0xFFF) == 3 ? *(int*)p : *p;
            }
            // A dispatch not made by Dispatch has no entry here, and the lookup throws
            // KeyNotFoundException.
            Engine engine = s_owners[(long)pDispatch];
            engine.Events.Add((engine.m_names[(long)pDispatch], dispId, args));
            // Only the first argument is written, only when it is by reference and Answer is set,
            // and only 16 bits.
            if (engine.Answer != null && argc > 0 && (argv->vt & 0x4000) != 0)
                *(short*)argv->byref = engine.Answer.Value;
            return 0;
        }

        // What the engine writes back into the first ByRef argument (Cancel, KeyCode, KeyAscii).
        public short? Answer;

        public ITalretecVBADispatch* Dispatch(string name)
        {
            var dispatch = (ITalretecVBADispatch*)EngineMemory.Alloc(24);
            dispatch->pEventListener = s_listener;
            dispatch->pClass = (IClass*)EngineMemory.Alloc(16);
            s_owners[(long)dispatch] = this;
            m_names[(long)dispatch] = name;
            return dispatch;
        }

        // The handlers' WControl, 48 bytes into the wrapper, with the gcroot<Control> at +8 (+4, +140, +188 for lists).
        public WControl* Wrapper(Control control)
        {
            byte* outer = (byte*)EngineMemory.Alloc(512);
            // The GCHandle keeps the control alive, and its 32-bit value is what the handlers read
            // from the wrapper.
            int handle = GCHandle.ToIntPtr(GCHandle.Alloc(control)).ToInt32();
            var inner = (WControl*)(outer + 48);
            foreach (int offset in new[] { 4, 8, 140, 188 })
                *(int*)((byte*)inner + offset) = handle;
            return inner;
        }

        public T Add<T>(string name, Func<IntPtr, T> create) where T : Control
        {
            // The factory receives the dispatch as an IntPtr, so the control's events reach
            // OnEvent under this name.
            T control = create((IntPtr)Dispatch(name));
            Form.Controls.Add(control);
            control.Text = name;
            return control;
        }

        public void Show()
        {
            Form.Show();
            // DoEvents processes the pending messages so the controls are created and shown before
            // the test acts.
            Application.DoEvents();
        }

        /// <summary>
        /// The dispIds fired for one name, in the order they were recorded.
        /// </summary>
        public int[] Ids(string name) => Events.Where(e => e.Name == name).Select(e => e.Id).ToArray();

        // A message as the window system posts it (Xvfb has no window manager to give the keyboard).
        public static void Post(Control control, int message, int wParam, int lParam)
        {
            Assembly forms = typeof(Control).Assembly;
            Type msg = forms.GetType("System.Windows.Forms.Msg");
            // Msg and XplatUI are reached by reflection because they are not public; Enum.ToObject
            // turns the int message into a Msg value.
            forms.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)
                .Invoke(null, new object[] { control.Handle, Enum.ToObject(msg, message), (IntPtr)wParam, (IntPtr)lParam });
            // Processes the posted message at once, so its events are recorded when Post returns.
            Application.DoEvents();
        }

        public static ushort* Bstr(string text) => EngineMemory.AllocString(text);

        public static string Text(tagTVariant* v)
        {
            ushort* text;
            // Module1.kyn must return a non-negative value; the text it hands back is read as a
            // null-terminated UTF-16 string.
            Assert.True(global::Module1.kyn(v, &text) >= 0);
            return new string((char*)text);
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
