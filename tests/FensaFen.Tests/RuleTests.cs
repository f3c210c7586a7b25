/*
 * Checks the finer rules of the controls through the same Engine harness. It covers how the
 * position setters convert the variant they get, how a ListBox keeps its rows in ListData and
 * shows them through Items, ColumnData and its value, and where tooltips are kept. It also covers
 * how controls behave under Mono, under repeated setters and when BeforeUpdate is cancelled.
 * Private members are reached by reflection where no public path exists, and event ids recorded by
 * the engine are compared.
 */
using System.Linq;
using System.Windows.Forms;
using TalretecVBA;
using Xunit;

namespace FensaFen.Tests
{
    public unsafe class VariantConversionTests
    {
        // What the engine hands a setter: a number as text, a reference to a variant, or Null.
        [Fact]
        public void PositionHandlersTakeTextAndReferencesAndRefuseNull()
        {
            using (var engine = new Engine())
            {
                var button = engine.Add("CommandButton1", d => new CommandButton((ITalretecVBADispatch*)d, null));
                engine.Show();
                WControl* wrapper = engine.Wrapper(button);
                // vt 8 is a BSTR; the padded " 75 " must parse as 75, which the 4/3 scale turns
                // into 100 pixels.
                var text = new tagTVariant { vt = 8, bstrVal = Engine.Bstr(" 75 ") };
                Assert.Equal(0, global::Module1.hqk(wrapper, &text, null));
                Assert.Equal(100, button.Left);
                // The referenced variant lives in engine memory and is reached through pvarVal; vt
                // 12 | 0x4000 is a by-reference variant, so the setter follows the pointer to 37.5
                // and sets Top to 50.
                var target = (tagTVariant*)EngineMemory.Alloc(16);
                target->vt = 5;
                target->dblVal = 37.5;
                var reference = new tagTVariant { vt = 12 | 0x4000, pvarVal = target };
                Assert.Equal(0, global::Module1.hqo(wrapper, &reference, null));
                Assert.Equal(50, button.Top);
                // vt 1 is Null: the setter returns an error code and Left keeps its earlier 100.
                var none = new tagTVariant { vt = 1 };
                Assert.Equal(-2147221410, global::Module1.hqk(wrapper, &none, null));
                Assert.Equal(100, button.Left);
            }
        }
    }

    public unsafe class ListDataSourceTests
    {
        /// <summary>
        /// Reads one cell, by column and then row, as text through the list's own column accessor.
        /// </summary>
        static string Cell(ListBox list, int col, int row)
        {
            tagTVariant v;
            list.GetColumnItems(col, row, &v);
            return Engine.Text(&v);
        }

        static ListBox NewList(Engine engine)
        {
            var list = engine.Add("ListBox1", d => new ListBox((ITalretecVBADispatch*)d, null));
            // Two columns, so each row takes two entries in ListData.
            list.ColumnCount = 2;
            return list;
        }

        [Fact]
        public void AddItemInsertsAtTheIndexAndRemoveItemDropsTheRow()
        {
            using (var engine = new Engine())
            {
                ListBox list = NewList(engine);
                // The inserts trace as a; a,c; a,b,c; a,b,c,d; index 9 lies past the end of four
                // rows and adds nothing, as the next assertion shows.
                list.AddItem(0, Engine.Bstr("a"));
                list.AddItem(1, Engine.Bstr("c"));
                list.AddItem(1, Engine.Bstr("b"));
                list.AddItem(3, Engine.Bstr("d"));
                list.AddItem(9, Engine.Bstr("e"));
                Assert.Equal(new[] { "a", "b", "c", "d" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                // ListData's element count divided by the two columns gives the rows, 8 / 2 = 4,
                // with a zero column count guarded.
                Assert.Equal(4, list.DataSourceColumns == 0 ? 0 : (int)global::Module1._eatgetElemSize(list.ListData) / list.DataSourceColumns);
                Assert.Equal("c", Cell(list, 0, 2));
                list.RemoveItem(1);
                Assert.Equal(new[] { "a", "c", "d" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal("c", Cell(list, 0, 1));
            }
        }

        [Fact]
        public void PutItemFillsOtherColumnsAndColumnDataIsTransposed()
        {
            using (var engine = new Engine())
            {
                ListBox list = NewList(engine);
                list.AddItem(0, Engine.Bstr("a"));
                list.AddItem(1, Engine.Bstr("b"));
                // PutItem sets row 1, column 1, and the row's ListView sub-item shows the same
                // text.
                list.PutItem(1, 1, Engine.Bstr("b2"));
                Assert.Equal("b2", Cell(list, 1, 1));
                Assert.Equal("b2", list.Items[1].SubItems[1].Text);
                // ColumnData puts each row's cells side by side: with two columns, entries 2 and 3
                // hold row 1's columns 0 and 1.
                tagSAFEARRAY* columns = list.ColumnData;
                Assert.Equal(2u, columns->rgsabound.cElements);
                Assert.Equal("b", Engine.Text((tagTVariant*)columns->pvData + 2));
                Assert.Equal("b2", Engine.Text((tagTVariant*)columns->pvData + 3));
            }
        }

        [Fact]
        public void ListDataMakesTheItemsAndValueFollowsTheChosenRow()
        {
            using (var engine = new Engine())
            {
                ListBox list = NewList(engine);
                engine.Show();
                // The four cells are written column by column: "x" and "y" fill column 0 of rows 0
                // and 1, and "x2" and "y2" fill column 1, so ListData is laid out the other way
                // round from ColumnData.
                tagSAFEARRAY* data = global::Module1.SafeArrayCreateVector(2, 2, 2);
                string[] cells = { "x", "y", "x2", "y2" };
                for (int i = 0; i < 4; i++)
                {
                    ((tagTVariant*)data->pvData)[i].vt = 8;
                    ((tagTVariant*)data->pvData)[i].bstrVal = Engine.Bstr(cells[i]);
                }
                list.ListData = data;
                Assert.Equal(new[] { "x", "y" }, new[] { list.Items[0].Text, list.Items[1].Text });
                Assert.Equal("y2", list.Items[1].SubItems[1].Text);
                tagTVariant value;
                // With no row chosen, the value is Null (vt 1).
                list.GetValue(1, &value);
                Assert.Equal(1, value.vt);
                // Looks up "y2" in the second column, finds row 1 and chooses it; GetValue(0) then
                // gives that row's index, and a text found in no row returns false.
                Assert.True(list.SetValue(2, Engine.Bstr("y2")));
                list.GetValue(0, &value);
                Assert.Equal(1, value.lVal);
                Assert.False(list.SetValue(1, Engine.Bstr("none")));
            }
        }
    }

    public unsafe class ToolTipRegistryTests
    {
        [Fact]
        public void ListsKeepTheirTipThemselvesOthersInTheRegistry()
        {
            using (var engine = new Engine())
            {
                var list = engine.Add("ListBox1", d => new ListBox((ITalretecVBADispatch*)d, null));
                var button = engine.Add("CommandButton1", d => new CommandButton((ITalretecVBADispatch*)d, null));
                // A ListBox keeps its tip in its own Tooltip property, while other controls go
                // into the FormToolTip registry; GetToolTip reads either one.
                FormToolTip.AddToolTip(list, "list tip");
                FormToolTip.AddToolTip(button, "button tip");
                Assert.Equal("list tip", list.Tooltip);
                Assert.Equal("list tip", FormToolTip.GetToolTip(list));
                Assert.Equal("button tip", FormToolTip.GetToolTip(button));
                FormToolTip.Remove(button);
                // After Remove, the registry gives an empty string, not null.
                Assert.Equal("", FormToolTip.GetToolTip(button));
            }
        }

        [Fact]
        public void ControlTipTextHandlerRegistersTheTipAndRefusesNull()
        {
            using (var engine = new Engine())
            {
                var button = engine.Add("CommandButton1", d => new CommandButton((ITalretecVBADispatch*)d, null));
                WControl* wrapper = engine.Wrapper(button);
                // The tip arrives as a BSTR variant, and a Null variant is refused with the same
                // error code the position setters return.
                var tip = new tagTVariant { vt = 8, bstrVal = Engine.Bstr("press me") };
                Assert.Equal(0, global::Module1.hqa(wrapper, &tip, null));
                Assert.Equal("press me", FormToolTip.GetToolTip(button));
                tagTVariant result;
                global::Module1.hqb(wrapper, null, &result);
                Assert.Equal("press me", Engine.Text(&result));
                var none = new tagTVariant { vt = 1 };
                Assert.Equal(-2147221410, global::Module1.hqa(wrapper, &none, null));
            }
        }
    }

    public unsafe class EventRuleTests
    {
        // Mono's ButtonBase raises a click of its own, and its paint message carries no device context.
        [Fact]
        public void UnderMonoAClickTogglesTheCheckBoxOnceAndPaintLeavesTheTextBoxWhole()
        {
            using (var engine = new Engine())
            {
                var checkBox = engine.Add("CheckBox1", d => new CheckBox((ITalretecVBADispatch*)d, null));
                var textBox = engine.Add("TextBox1", d => new TextBox((ITalretecVBADispatch*)d, null));
                textBox.Top = 40;
                engine.Show();
                checkBox.OnLoadedResource();
                // Mouse down and up at (5,5), with y packed into the high 16 bits; the box must
                // flip to checked once and record one Change, then one Click.
                Engine.Post(checkBox, 0x201, 1, 5 << 16 | 5);
                Engine.Post(checkBox, 0x202, 0, 5 << 16 | 5);
                Assert.Equal(CheckState.Checked, checkBox.Value);
                Assert.Equal(new[] { 2, -600 }, engine.Ids("CheckBox1").Where(id => id == 2 || id == -600));
                // A posted paint message with wParam 0; the TextBox must come through it still
                // created.
                Engine.Post(textBox, 0x0F, 0, 1);
                Assert.True(textBox.Created);
            }
        }

        // Setters the engine calls again and again: the accelerator, the back style, the steps.
        [Fact]
        public void SettersKeepTheirStateWhenSetAgain()
        {
            using (var engine = new Engine())
            {
                var button = engine.Add("CommandButton1", d => new CommandButton((ITalretecVBADispatch*)d, null));
                button.Text = "&Save";
                // A matching accelerator leaves "&Save" alone, and clearing it removes the
                // ampersand.
                button.Accelerator = "S";
                Assert.Equal("&Save", button.Text);
                button.Accelerator = "";
                Assert.Equal("Save", button.Text);
                var checkBox = engine.Add("CheckBox1", d => new CheckBox((ITalretecVBADispatch*)d, null));
                checkBox.Text = "Save";
                checkBox.Accelerator = "a";
                // Set twice: the second call must not add another ampersand, so "Save" with "a"
                // gives "S&ave".
                checkBox.Accelerator = "a";
                Assert.Equal("S&ave", checkBox.Text);
                var textBox = engine.Add("TextBox1", d => new TextBox((ITalretecVBADispatch*)d, null));
                textBox.BackColor = System.Drawing.Color.Red;
                // BackStyle 0 twice makes the box transparent; the Red set before is kept, so
                // BackStyle 1 brings it back on the inner RichTextBox even after the repeat.
                textBox.BackStyle = 0;
                textBox.BackStyle = 0;
                Assert.Equal(System.Drawing.Color.Transparent, textBox.BackColor);
                textBox.BackStyle = 1;
                Assert.Equal(System.Drawing.Color.Red, textBox.RichTextBox.BackColor);
                var spin = engine.Add("SpinButton1", d => new SpinButton((ITalretecVBADispatch*)d, null));
                spin.Max = 100;
                spin.SmallChange = 5;
                spin.Value = 98;
                // The private click handler is called with the up button as sender; 98 + 5 is
                // capped at Max, giving 100.
                typeof(SpinButton).GetMethod("SpinButton_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(spin, new object[] { spin.UpButton, null });
                Assert.Equal(100, spin.Value);
                var scrollBar = engine.Add("ScrollBar1", d => new ScrollBar((ITalretecVBADispatch*)d, null));
                scrollBar.LargeChange = 10;
                // Setting SmallChange afterwards must leave LargeChange at 10.
                scrollBar.SmallChange = 2;
                Assert.Equal(10, scrollBar.LargeChange);
            }
        }

        [Fact]
        public void CancelInBeforeUpdateKeepsAfterUpdateBack()
        {
            using (var engine = new Engine())
            {
                var toggle = engine.Add("ToggleButton1", d => new ToggleButton((ITalretecVBADispatch*)d, null));
                engine.Show();
                toggle.OnLoadedResource();
                // The listener answers -1 to the next event, which the BeforeUpdate handler turns
                // into Cancel.
                engine.Answer = -1;
                var e = new System.ComponentModel.CancelEventArgs();
                // The events object is private, so it is read by reflection from m_pEvents,
                // letting both update handlers be called directly.
                var events = (WControlEvent)typeof(ToggleButton).GetField("m_pEvents", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(toggle);
                events.OnEvent_BeforeUpdate(toggle, e);
                events.OnEvent_AfterUpdate(toggle, System.EventArgs.Empty);
                Assert.True(e.Cancel);
                // After the cancel, exactly one id is recorded, -2147384831, and -2147384832 not
                // at all.
                Assert.Equal(new[] { -2147384831 }, engine.Ids("ToggleButton1").Where(id => id == -2147384831 || id == -2147384832));
            }
        }
    }
}
