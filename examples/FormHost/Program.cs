// The engine's part for the form controls, and no more: it lays the engine's memory out below 4 GB,
// creates each control type on a UserForm, lets IControl.OnLoadedResource wire the events, prints each
// event that reaches its listener, and calls property handlers and the list API as the engine would.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FensaFen;
using TalretecVBA;

/// <summary>
/// Stands in for the engine around the form controls and counts failed checks; the count decides
/// the exit code.
/// </summary>
static unsafe class Program
{
    /// <summary>
    /// Maps each dispatch pointer's address to the control name given to NewDispatch, so OnEvent
    /// can name the sender.
    /// </summary>
    static readonly Dictionary<long, string> s_names = new Dictionary<long, string>();
    /// <summary>
    /// Event names keyed by the dispId the listener receives; an unknown id prints as an empty
    /// name.
    /// </summary>
    static readonly Dictionary<int, string> s_events = new Dictionary<int, string>
    {
        [-600] = "Click", [-601] = "DblClick", [-602] = "KeyDown", [-603] = "KeyPress", [-604] = "KeyUp", [-605] = "MouseDown",
        [-606] = "MouseMove", [-607] = "MouseUp", [-2147384830] = "Enter", [-2147384829] = "Exit", [-2147384831] = "BeforeUpdate",
        [-2147384832] = "AfterUpdate", [2] = "Change", [3] = "BeforeDragOver", [4] = "BeforeDropOrPaste", [768] = "AddControl",
        [770] = "Layout", [771] = "RemoveControl", [772] = "Scroll", [774] = "Activate", [777] = "Terminate", [2002] = "DropButtonClick",
        [1541] = "GotFocus", [1542] = "LostFocus",
    };
    /// <summary>
    /// Kept in a static field so the delegate stays reachable while native code holds the pointer
    /// made from it.
    /// </summary>
    static FireEventProc s_fire;
    /// <summary>
    /// One listener is shared by every dispatch, so all events come through OnEvent.
    /// </summary>
    static CTalretecVBAInternalEventsListener* s_listener;
    static int s_failures;
    /// <summary>
    /// Records "name event" pairs for CheckEvents; it is cleared after each look.
    /// </summary>
    static readonly List<string> s_seen = new List<string>();

    // The listener the engine hangs at dispatch +4: it prints the event and its arguments.
    static int OnEvent(ITalretecVBADispatch* pDispatch, int dispId, int argc, tagTVariant* argv)
    {
        // TryGetValue leaves name or eventName null for an unknown key, and the line still prints.
        s_names.TryGetValue((long)pDispatch, out string name);
        s_events.TryGetValue(dispId, out string eventName);
        var args = new List<string>();
        for (int i = 0; i < argc; i++)
        {
            tagTVariant* v = argv + i;
            // With the VARIANT by-reference bit (0x4000) set, the value is read through byref;
            // otherwise it is read in place.
            byte* p = (v->vt & 0x4000) != 0 ? (byte*)v->byref : (byte*)&v->llVal;
            // The low twelve bits give the VARIANT type: 2 and 11 are 16-bit (short, bool), 4 is a
            // float, and every other type is read as a 32-bit int.
            switch (v->vt & 0xFFF)
            {
                case 2: case 11: args.Add(((short*)p)->ToString()); break;
                case 4: args.Add(((float*)p)->ToString("0.##")); break;
                default: args.Add((*(int*)p).ToString()); break;
            }
        }
        Console.WriteLine("event {0} {1} {2}({3})", name, dispId, eventName, string.Join(", ", args));
        s_seen.Add(name + " " + eventName);
        return 0;
    }

    static ITalretecVBADispatch* NewDispatch(string name)
    {
        // The dispatch and its class block come from engine memory, which this host keeps below 4
        // GB, so their addresses fit the engine's 32-bit fields.
        var dispatch = (ITalretecVBADispatch*)TalretecVBA.EngineMemory.Alloc(24);
        dispatch->pEventListener = s_listener;
        dispatch->pClass = (IClass*)TalretecVBA.EngineMemory.Alloc(16);
        s_names[(long)dispatch] = name;
        return dispatch;
    }

    // The engine's wrapper of a control: the handlers' WControl lies 48 bytes in, with the gcroot<Control> at +8
    // (the list and combo handlers also read it at +4, +140 and +188).
    static WControl* NewWrapper(Control control)
    {
        byte* outer = (byte*)TalretecVBA.EngineMemory.Alloc(512);
        // The handle to the control is stored as a 32-bit value; a null control, as for the form,
        // still gets a handle.
        int handle = GCHandle.ToIntPtr(GCHandle.Alloc(control)).ToInt32();
        // The returned pointer is the inner WControl, 48 bytes into the block; Main subtracts 48
        // again to reach the outer block.
        WControl* inner = (WControl*)(outer + 48);
        foreach (int offset in new[] { 4, 8, 140, 188 })
            *(int*)((byte*)inner + offset) = handle;
        return inner;
    }

    static void Check(string what, object expected, object actual)
    {
        bool ok = Equals(expected, actual);
        if (!ok) s_failures++;
        Console.WriteLine("{0} {1}: {2}", ok ? "ok  " : "FAIL", what, actual);
    }

    static string Text(tagTVariant* v)
    {
        ushort* text;
        // A negative result from Module1.kyn yields "?"; otherwise the characters are copied into
        // a managed string before the buffer is handed to Module1.kyo.
        if (Module1.kyn(v, &text) < 0) return "?";
        string s = new string((char*)text);
        Module1.kyo(text);
        return s;
    }

    [STAThread]
    static int Main()
    {
        s_fire = OnEvent;
        s_listener = (CTalretecVBAInternalEventsListener*)TalretecVBA.EngineMemory.Alloc(16);
        // The listener must be filled in before any NewDispatch call, because each dispatch copies
        // s_listener.
        s_listener->pfnFireEvent = Marshal.GetFunctionPointerForDelegate(s_fire);

        var dispatch = NewDispatch("UserForm1");
        // The form gets a wrapper around a null control, since no handler here reads the form's
        // control.
        var form = new FensaFen.Form(dispatch, NewWrapper(null)) { Text = "UserForm1", ClientSize = new Size(640, 420) };
        var wrappers = new Dictionary<Control, IntPtr>();
        // Each control gets its own dispatch and is constructed with a zero WControl. Its wrapper
        // is made afterwards and recorded in wrappers for the handler calls.
        T Add<T>(string name, Func<IntPtr, IntPtr, T> create, int x, int y, int w, int h) where T : Control
        {
            var d = NewDispatch(name);
            T control = create((IntPtr)d, IntPtr.Zero);
            form.Controls.Add(control);
            control.Name = name;
            control.Text = name;
            control.SetBounds(x, y, w, h);
            wrappers[control] = (IntPtr)NewWrapper(control);
            return control;
        }

        var checkBox = Add("CheckBox1", (d, c) => new FensaFen.CheckBox((ITalretecVBADispatch*)d, (WControl*)c), 10, 10, 140, 24);
        var comboBox = Add("ComboBox1", (d, c) => new FensaFen.ComboBox((ITalretecVBADispatch*)d, (WControl*)c), 160, 10, 140, 24);
        var button = Add("CommandButton1", (d, c) => new FensaFen.CommandButton((ITalretecVBADispatch*)d, (WControl*)c), 310, 10, 140, 30);
        var frame = Add("Frame1", (d, c) => new FensaFen.Frame((ITalretecVBADispatch*)d, (WControl*)c), 460, 10, 170, 90);
        var image = Add("Image1", (d, c) => new FensaFen.Image((ITalretecVBADispatch*)d, (WControl*)c), 10, 50, 140, 50);
        var label = Add("Label1", (d, c) => new FensaFen.Label((ITalretecVBADispatch*)d, (WControl*)c), 160, 50, 140, 24);
        var listBox = Add("ListBox1", (d, c) => new FensaFen.ListBox((ITalretecVBADispatch*)d, (WControl*)c), 310, 50, 140, 90);
        var multiPage = Add("MultiPage1", (d, c) => new FensaFen.MultiPage((ITalretecVBADispatch*)d, (WControl*)c), 10, 150, 200, 120);
        var optionButton = Add("OptionButton1", (d, c) => new FensaFen.OptionButton((ITalretecVBADispatch*)d, (WControl*)c), 220, 150, 140, 24);
        var scrollBar = Add("ScrollBar1", (d, c) => new FensaFen.ScrollBar((ITalretecVBADispatch*)d, (WControl*)c), 370, 150, 160, 20);
        var spinButton = Add("SpinButton1", (d, c) => new FensaFen.SpinButton((ITalretecVBADispatch*)d, (WControl*)c), 540, 150, 24, 40);
        var tabStrip = Add("TabStrip1", (d, c) => new FensaFen.TabStrip((ITalretecVBADispatch*)d, (WControl*)c), 220, 190, 200, 80);
        var textBox = Add("TextBox1", (d, c) => new FensaFen.TextBox((ITalretecVBADispatch*)d, (WControl*)c), 430, 200, 200, 24);
        var toggleButton = Add("ToggleButton1", (d, c) => new FensaFen.ToggleButton((ITalretecVBADispatch*)d, (WControl*)c), 430, 240, 140, 30);
        // The picture the engine hands an Image: a small drawing of its own.
        using (var bitmap = new Bitmap(32, 32))
        {
            using (var graphics = Graphics.FromImage(bitmap))
                graphics.FillEllipse(Brushes.SteelBlue, 0, 0, 31, 31);
            var stream = new System.IO.MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            // The stream stays open after the bitmap is disposed, so the Image keeps the PNG
            // bytes.
            image.Picture = stream;
        }
        foreach (string caption in new[] { "Page1", "Page2" })
        {
            var page = new FensaFen.Page(NewDispatch(caption)) { Text = caption };
            multiPage.TabPages.Add(page);
        }
        tabStrip.TabPages.Add("Tab1");
        tabStrip.TabPages.Add("Tab2");
        // With fourteen controls on the form and two pages, this prints 16 names.
        Console.WriteLine("controls {0}: {1}", form.Controls.Count + multiPage.TabPages.Count, string.Join(" ", GetNames(form, multiPage)));

        // The engine lets the form and each control wire their events once their resources are loaded.
        form.OnLoadedResource();
        // The checks run once the form is shown, so focus, the pointer and posted messages have
        // real windows to act on.
        form.Shown += (s, e) =>
        {
            foreach (var pair in wrappers)
                Module1.hps((WControl*)((byte*)pair.Value - 48));
            Application.DoEvents();

            Console.WriteLine("-- click");
            button.PerformClick();
            Application.DoEvents();
            Console.WriteLine("-- key and text in the TextBox");
            textBox.Focus();
            Application.DoEvents();
            Type(textBox, "ab");
            Application.DoEvents();
            Check("TextBox typed", "ab", textBox.TextValue);
            textBox.TextValue = "hello";
            Application.DoEvents();
            Check("TextBox text", "hello", textBox.TextValue);

            Console.WriteLine("-- list items through the list API");
            listBox.ColumnCount = 1;
            comboBox.ColumnCount = 1;
            foreach (string item in new[] { "apple", "banana", "cherry" })
                fixed (char* t = item) listBox.AddItem((uint)listBox.Items.Count, (ushort*)t);
            foreach (string item in new[] { "red", "green", "blue" })
                fixed (char* t = item) comboBox.AddItem((uint)comboBox.ListBox.Items.Count, (ushort*)t);
            Check("ListBox items", 3, listBox.Items.Count);
            tagTVariant value;
            // Column 0, row 1 reads the second item, so "banana" is expected.
            listBox.GetColumnItems(0, 1, &value);
            Check("ListBox List(1, 0)", "banana", Text(&value));

            Console.WriteLine("-- choice in the ListBox");
            listBox.Focus();
            // Row 2 is "cherry"; the click lands 5 pixels in from its left edge, at the vertical
            // middle.
            Rectangle row = listBox.Items[2].Bounds;
            ClickAt(listBox, new Point(row.X + 5, row.Y + row.Height / 2));
            listBox.GetValue(1, &value);
            Check("ListBox Value", "cherry", Text(&value));

            Console.WriteLine("-- choice in the ComboBox with the mouse");
            comboBox.Focus();
            // Earlier events are dropped so that only those from the drop-down choice are checked.
            s_seen.Clear();
            ClickAt(comboBox, new Point(comboBox.Width - 5, comboBox.Height / 2));
            Rectangle bounds = comboBox.ListBox.Items[1].Bounds;
            // The list counts as shown only if it is visible and item 1's bounds are non-empty and
            // lie on the primary screen.
            Check("ComboBox list shown", true, comboBox.ListBox.Visible && Screen.PrimaryScreen.Bounds.Contains(comboBox.ListBox.RectangleToScreen(bounds)) && !bounds.IsEmpty);
            ClickAt(comboBox.ListBox, new Point(bounds.X + 5, bounds.Y + bounds.Height / 2));
            CheckEvents("ComboBox1", "DropButtonClick", "Change", "Click");
            Module1.hii((WComboBox*)wrappers[comboBox], null, &value);
            Check("ComboBox Value (handler)", "green", Text(&value));

            Console.WriteLine("-- properties through the handlers");
            WControl* wrapper = (WControl*)wrappers[button];
            value = default;
            // VARIANT type 5 is a double; the same variant is first set through Module1.hqk, then
            // read back through Module1.hql.
            value.vt = 5; value.dblVal = 240;
            Module1.hqk(wrapper, &value, null);
            Module1.hql(wrapper, null, &value);
            Check("CommandButton Left (points, handler)", 240.0, value.dblVal);
            // The expected pixels assume 96 pixels per 72 points: 240 × 96 / 72 = 320, and for the
            // Label 120 gives 160.
            Check("CommandButton Left (pixels, shown)", 320, button.Left);
            value.vt = 5; value.dblVal = 120;
            Module1.hqg((WControl*)wrappers[label], &value, null);
            Check("Label Width (pixels, shown)", 160, label.Width);
            checkBox.Value = CheckState.Checked;
            Check("CheckBox Value", CheckState.Checked, checkBox.Value);
            fixed (char* tip = "Tip text")
            {
                // VARIANT type 8 is a string, allocated in engine memory like the rest of the
                // engine's data.
                value.vt = 8; value.bstrVal = TalretecVBA.EngineMemory.AllocString("Tip text");
                Module1.hqa((WControl*)wrappers[textBox], &value, null);
                tagTVariant tipValue;
                Module1.hqb((WControl*)wrappers[textBox], null, &tipValue);
                Check("TextBox ControlTipText", "Tip text", Text(&tipValue));
            }
            Console.WriteLine("-- clear the ListBox (handler)");
            FensaFen.Module1.jsg((WListBox*)wrappers[listBox], null, null);
            Check("ListBox items after Clear", 0, listBox.Items.Count);

            Console.WriteLine("-- a click on each other control");
            ClickAt(checkBox, new Point(8, checkBox.Height / 2));
            CheckEvents("CheckBox1", "Click", "Change");
            // The Checked value set above is toggled by the click, so Unchecked is expected.
            Check("CheckBox Value after the click", CheckState.Unchecked, checkBox.Value);
            ClickAt(optionButton, new Point(8, optionButton.Height / 2));
            CheckEvents("OptionButton1", "Click", "Change");
            ClickAt(toggleButton, new Point(toggleButton.Width / 2, toggleButton.Height / 2));
            CheckEvents("ToggleButton1", "MouseDown");
            ClickAt(spinButton, new Point(spinButton.Width / 2, 5));
            CheckEvents("SpinButton1", "Change");
            ClickAt(scrollBar, new Point(scrollBar.Width - 5, scrollBar.Height / 2));
            CheckEvents("ScrollBar1", "Change");
            Rectangle tab = multiPage.GetTabRect(1);
            ClickAt(multiPage, new Point(tab.X + tab.Width / 2, tab.Y + tab.Height / 2));
            CheckEvents("MultiPage1", "Change", "Click");
            tab = tabStrip.GetTabRect(1);
            ClickAt(tabStrip, new Point(tab.X + tab.Width / 2, tab.Y + tab.Height / 2));
            CheckEvents("TabStrip1", "Change", "Click");
            ClickAt(label, new Point(5, 5));
            CheckEvents("Label1", "Click");
            ClickAt(image, new Point(5, 5));
            CheckEvents("Image1", "Click");
            // The Frame's group box and panel answer WM_NCHITTEST with HTTRANSPARENT, so the window system hands a
            // click on them to the Frame (Mono keeps the panel's own answer).
            Click(frame, new Point(frame.Width / 2, frame.Height / 2));
            CheckEvents("Frame1", "Click");

            // Closing the form after 1.5 s ends Application.Run, and Main then reports the result.
            var timer = new Timer { Interval = 1500 };
            timer.Tick += (t, a) => { timer.Stop(); form.Close(); };
            timer.Start();
        };
        Application.Run(form);
        // Failures inside the Shown handler are counted only if it ran to the end before the form
        // closed.
        Console.WriteLine(s_failures == 0 ? "all checks passed" : s_failures + " checks failed");
        return s_failures == 0 ? 0 : 1;
    }

    // Keys and clicks as the window system delivers them: Xvfb has no window manager to give a window the
    // keyboard, so the messages are posted to Mono's queue directly.
    static void Post(Control control, int message, int wParam, int lParam)
    {
        Assembly forms = typeof(Control).Assembly;
        Type msg = forms.GetType("System.Windows.Forms.Msg");
        // Looks up Mono's XplatUI.PostMessage by reflection, since it and the Msg enum are not
        // public.
        MethodInfo post = forms.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
            new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
        post.Invoke(null, new object[] { control.Handle, Enum.ToObject(msg, message), (IntPtr)wParam, (IntPtr)lParam });
        // Pumping right away makes each posted message take effect before the next one is sent.
        Application.DoEvents();
    }

    // Each key goes down and up; the message loop makes its character from the down message.
    static void Type(Control control, string text)
    {
        Control focused = control;
        // Descends to the child that actually has focus, such as an inner edit window, so the keys
        // reach it.
        while (focused.ContainsFocus && !focused.Focused)
            focused = focused.Controls.Cast<Control>().FirstOrDefault(c => c.ContainsFocus) ?? focused;
        foreach (char c in text)
        {
            // 0x100 and 0x101 are key down and key up. A letter's key code is its upper-case
            // character, so "a" posts 'A'. An lParam of 1 means a repeat count of 1.
            Post(focused, 0x100, char.ToUpperInvariant(c), 1);
            // 0xC0000001 sets the previous-state and transition bits that a key-up carries, with a
            // repeat count of 1.
            Post(focused, 0x101, char.ToUpperInvariant(c), unchecked((int)0xC0000001));
        }
    }

    static void Click(Control control, Point point)
    {
        // Left button down (wParam 1 = left button held), then up. lParam packs y high and x low,
        // so (8, 12) becomes 12 << 16 | 8 = 786440.
        Post(control, 0x201, 1, point.Y << 16 | point.X);
        Post(control, 0x202, 0, point.Y << 16 | point.X);
    }

    // The pointer is moved onto the point and clicked there: the innermost window under it takes the click.
    static void ClickAt(Control control, Point point)
    {
        // The pointer is moved too, so controls that read the cursor position or hover state see
        // the same spot.
        Cursor.Position = control.PointToScreen(point);
        Application.DoEvents();
        // Each step subtracts the child's Left and Top, turning the point into that child's client
        // coordinates.
        for (Control child; (child = control.GetChildAtPoint(point, GetChildAtPointSkip.Invisible)) != null; control = child)
            point.Offset(-child.Left, -child.Top);
        // Mono's ListView takes the mouse in an inner window that covers its items.
        if (control is ListView)
        {
            // If the item_control field is absent, the ListView itself takes the click.
            var items = (Control)typeof(ListView).GetField("item_control", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(control) ?? control;
            point = items.PointToClient(control.PointToScreen(point));
            control = items;
        }
        Click(control, point);
    }

    // Each event reached the listener since the last look.
    static void CheckEvents(string name, params string[] events)
    {
        // Only presence is checked: order and any extra events do not count as failures.
        foreach (string eventName in events)
            Check(name + " " + eventName, true, s_seen.Contains(name + " " + eventName));
        s_seen.Clear();
    }

    static IEnumerable<string> GetNames(Control form, TabControl multiPage)
    {
        // Form controls come first, in Controls order, then the MultiPage pages.
        foreach (Control c in form.Controls) yield return c.GetType().Name;
        foreach (Control c in multiPage.TabPages) yield return c.GetType().Name;
    }
}
