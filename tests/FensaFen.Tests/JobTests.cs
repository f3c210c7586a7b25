/*
 * Builds a form through the Engine test harness, adds the scripting controls to it, then drives
 * them with Windows Forms calls and posted window messages and checks the event ids that the
 * engine's listener records. Each test creates its own Engine in a using block and adds controls
 * through factory lambdas that receive the dispatch pointer. It calls Show before any events are
 * expected, and most tests then call OnLoadedResource so the control's handlers are hooked before
 * input arrives. Values come back as tagTVariant structs, read through Engine.Text or through
 * their vt and value fields.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TalretecVBA;
using Xunit;

namespace FensaFen.Tests
{
    // One test a job: the controls on a form, and what reaches the engine's listener.
    public unsafe class JobTests
    {
        /// <summary>
        /// Event ids as the listener records them, compared below against engine.Ids and
        /// engine.Events.
        /// </summary>
        const int Click = -600, KeyDown = -602, KeyPress = -603, KeyUp = -604, Change = 2, DropButtonClick = 2002;

        [Fact]
        public void AllFifteenControlsAppearAndLoadTheirEvents()
        {
            using (var engine = new Engine())
            {
                // Fourteen controls are built here, and the Page added to the MultiPage below
                // makes the fifteenth; index 7 is the MultiPage, cast back below.
                Control[] controls =
                {
                    engine.Add("CheckBox1", d => new CheckBox((ITalretecVBADispatch*)d, null)),
                    engine.Add("ComboBox1", d => new ComboBox((ITalretecVBADispatch*)d, null)),
                    engine.Add("CommandButton1", d => new CommandButton((ITalretecVBADispatch*)d, null)),
                    engine.Add("Frame1", d => new Frame((ITalretecVBADispatch*)d, null)),
                    engine.Add("Image1", d => new Image((ITalretecVBADispatch*)d, null)),
                    engine.Add("Label1", d => new Label((ITalretecVBADispatch*)d, null)),
                    engine.Add("ListBox1", d => new ListBox((ITalretecVBADispatch*)d, null)),
                    engine.Add("MultiPage1", d => new MultiPage((ITalretecVBADispatch*)d, null)),
                    engine.Add("OptionButton1", d => new OptionButton((ITalretecVBADispatch*)d, null)),
                    engine.Add("ScrollBar1", d => new ScrollBar((ITalretecVBADispatch*)d, null)),
                    engine.Add("SpinButton1", d => new SpinButton((ITalretecVBADispatch*)d, null)),
                    engine.Add("TabStrip1", d => new TabStrip((ITalretecVBADispatch*)d, null)),
                    engine.Add("TextBox1", d => new TextBox((ITalretecVBADispatch*)d, null)),
                    engine.Add("ToggleButton1", d => new ToggleButton((ITalretecVBADispatch*)d, null)),
                };
                // The Page is built from its own dispatch and goes into the MultiPage's TabPages,
                // not onto the form, so the form's count below stays at 14.
                var page = new Page(engine.Dispatch("Page1"));
                ((MultiPage)controls[7]).TabPages.Add(page);
                engine.Show();
                foreach (Control control in controls)
                {
                    // hpu must return 1 for each control after hps runs on the same address, 48
                    // bytes before the wrapper; the control's name is the assertion message, so a
                    // failure names the control.
                    WControl* wrapper = engine.Wrapper(control);
                    global::Module1.hps((WControl*)((byte*)wrapper - 48));
                    Assert.True(1 == global::Module1.hpu((WControl*)((byte*)wrapper - 48)), control.Name);
                    Assert.True(control.Visible && control.Created, control.Name);
                }
                Assert.Equal(14, engine.Form.Controls.Count);
                Assert.Same(page, ((MultiPage)controls[7]).TabPages[0]);
            }
        }

        [Fact]
        public void AClickReachesTheListener()
        {
            using (var engine = new Engine())
            {
                var button = engine.Add("CommandButton1", d => new CommandButton((ITalretecVBADispatch*)d, null));
                engine.Show();
                button.OnLoadedResource();
                button.PerformClick();
                Assert.Equal(new[] { Click }, engine.Ids("CommandButton1"));
            }
        }

        [Fact]
        public void KeysAndTextTypedIntoTheTextBoxReachTheListener()
        {
            using (var engine = new Engine())
            {
                var textBox = engine.Add("TextBox1", d => new TextBox((ITalretecVBADispatch*)d, null));
                engine.Show();
                textBox.OnLoadedResource();
                textBox.Focus();
                Application.DoEvents();
                // Keys must go to whichever control really holds focus, which can be a child or a
                // grandchild of the TextBox; the search flattens the children and their children,
                // each child ahead of its own, and takes the first focused one.
                Control inner = textBox.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Prepend(c)).First(c => c.Focused);
                // Key down, then key up, for 'A' (65); the key-up lParam sets the top two bits and
                // gives a repeat count of 1.
                Engine.Post(inner, 0x100, 'A', 1);
                Engine.Post(inner, 0x101, 'A', unchecked((int)0xC0000001));
                Assert.Equal("a", textBox.TextValue);
                var keys = engine.Events.Where(e => e.Id == KeyDown || e.Id == KeyPress || e.Id == KeyUp || e.Id == Change).ToList();
                Assert.Equal(new[] { KeyDown, KeyPress, Change, KeyUp }, keys.Select(e => e.Id));
                // KeyDown carries key code 65 and 0; KeyPress carries 97, the lower-case letter,
                // matching the "a" that reached the text.
                Assert.Equal(new[] { 65, 0 }, keys[0].Args);
                Assert.Equal(new[] { 97 }, keys[1].Args);
            }
        }

        [Fact]
        public void AChoiceInTheListBoxReachesTheListener()
        {
            using (var engine = new Engine())
            {
                var listBox = engine.Add("ListBox1", d => new ListBox((ITalretecVBADispatch*)d, null));
                engine.Show();
                listBox.OnLoadedResource();
                listBox.ColumnCount = 1;
                foreach (string item in new[] { "apple", "banana", "cherry" })
                    listBox.AddItem((uint)listBox.Items.Count, Engine.Bstr(item));
                // Drops the events raised while the items were added, so only the selection's
                // events are compared.
                engine.Events.Clear();
                listBox.Items[1].Selected = true;
                Application.DoEvents();
                Assert.Equal(new[] { Change, Click }, engine.Ids("ListBox1"));
                tagTVariant value;
                listBox.GetValue(1, &value);
                Assert.Equal("banana", Engine.Text(&value));
            }
        }

        [Fact]
        public void AChoiceInTheComboBoxReachesTheListener()
        {
            using (var engine = new Engine())
            {
                var comboBox = engine.Add("ComboBox1", d => new ComboBox((ITalretecVBADispatch*)d, null));
                engine.Show();
                comboBox.OnLoadedResource();
                foreach (string item in new[] { "red", "green", "blue" })
                    comboBox.AddItem((uint)comboBox.ListBox.Items.Count, Engine.Bstr(item));
                engine.Events.Clear();
                comboBox.DropDownList();
                Application.DoEvents();
                Assert.True(comboBox.ListBox.Visible);
                comboBox.ListBox.Items[2].Selected = true;
                Rectangle row = comboBox.ListBox.Items[2].Bounds;
                // Mouse down and up 3 pixels inside the third row's bounds; the point packs y into
                // the high 16 bits and x into the low, so a row at (0,32) gives 35 << 16 | 3.
                Engine.Post(comboBox.ListBox, 0x201, 1, (row.Y + 3) << 16 | (row.X + 3));
                Engine.Post(comboBox.ListBox, 0x202, 0, (row.Y + 3) << 16 | (row.X + 3));
                Assert.False(comboBox.IsDisposed);
                // Other ids may appear as well, so only the first two of these two kinds are
                // compared.
                Assert.Equal(new[] { DropButtonClick, Change }, engine.Ids("ComboBox1").Where(id => id == DropButtonClick || id == Change).Take(2));
                tagTVariant value;
                global::Module1.hii((WComboBox*)engine.Wrapper(comboBox), null, &value);
                Assert.Equal("blue", Engine.Text(&value));
            }
        }

        [Fact]
        public void PropertyHandlersChangeAndReturnWhatTheControlShows()
        {
            using (var engine = new Engine())
            {
                var button = engine.Add("CommandButton1", d => new CommandButton((ITalretecVBADispatch*)d, null));
                engine.Show();
                WControl* wrapper = engine.Wrapper(button);
                // vt 5 marks a double, and the same variant goes to both setters.
                tagTVariant value = default;
                value.vt = 5;
                value.dblVal = 75;
                Assert.Equal(0, global::Module1.hqk(wrapper, &value, null));
                Assert.Equal(0, global::Module1.hqo(wrapper, &value, null));
                // The setters scale by 4/3, so 75 becomes 100 pixels, while the getter gives back
                // 75.0 as a double.
                Assert.Equal(100, button.Left);
                Assert.Equal(100, button.Top);
                tagTVariant left;
                global::Module1.hql(wrapper, null, &left);
                Assert.Equal(5, left.vt);
                Assert.Equal(75.0, left.dblVal);
            }
        }
    }
}
