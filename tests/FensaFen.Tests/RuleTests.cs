using System.Linq;
using System.Windows.Forms;
using TalretecVBA;
using Xunit;

namespace FensaFen.Tests
{
    public unsafe class VariantConversionTests
    {
        const int DISP_E_TYPEMISMATCH = -2147352571, DISP_E_OVERFLOW = -2147352566;

        static int ToInt(tagTVariant v, out int result)
        {
            int value;
            int hr = TMethod.GetParam(&v, &value);
            result = value;
            return hr;
        }

        [Theory]
        [InlineData(2.5, 2)]
        [InlineData(3.5, 4)]
        [InlineData(-1.6, -2)]
        public void DoublesRoundHalvesToEven(double input, int expected)
        {
            var v = new tagTVariant { vt = 5, dblVal = input };
            Assert.Equal(0, ToInt(v, out int result));
            Assert.Equal(expected, result);
        }

        [Fact]
        public void TextBooleansAndReferencesConvert()
        {
            Assert.Equal(0, ToInt(new tagTVariant { vt = 8, bstrVal = Engine.Bstr(" 42 ") }, out int number));
            Assert.Equal(42, number);
            Assert.Equal(0, ToInt(new tagTVariant { vt = 11, boolVal = -1 }, out int flag));
            Assert.Equal(-1, flag);
            var target = (tagTVariant*)EngineMemory.Alloc(16);
            target->vt = 2;
            target->iVal = 7;
            Assert.Equal(0, ToInt(new tagTVariant { vt = 12 | 0x4000, pvarVal = target }, out int referenced));
            Assert.Equal(7, referenced);
        }

        [Fact]
        public void OverflowNullAndNonNumbersAreRefused()
        {
            Assert.Equal(DISP_E_OVERFLOW, ToInt(new tagTVariant { vt = 5, dblVal = 3e9 }, out _));
            Assert.Equal(DISP_E_TYPEMISMATCH, ToInt(new tagTVariant { vt = 8, bstrVal = Engine.Bstr("abc") }, out _));
            Assert.Equal(DISP_E_TYPEMISMATCH, ToInt(new tagTVariant { vt = 1 }, out _));
        }

        [Fact]
        public void TextOfBooleansAndNumbers()
        {
            var yes = new tagTVariant { vt = 11, boolVal = -1 };
            var empty = new tagTVariant { vt = 0 };
            var number = new tagTVariant { vt = 3, lVal = -12 };
            Assert.Equal("True", Engine.Text(&yes));
            Assert.Equal("", Engine.Text(&empty));
            Assert.Equal("-12", Engine.Text(&number));
        }

        [Fact]
        public void CopiesOwnTheirStrings()
        {
            var source = new tagTVariant { vt = 8, bstrVal = Engine.Bstr("text") };
            tagTVariant copy = default;
            Assert.Equal(0, TMethod.VariantCopy(&copy, &source));
            Assert.True(copy.bstrVal != source.bstrVal);
            global::Module1.kxy(&source);
            Assert.Equal(0, source.vt);
            Assert.Equal("text", Engine.Text(&copy));
        }
    }

    public unsafe class ListDataSourceTests
    {
        static string Cell(ListBox list, int col, int row)
        {
            tagTVariant v;
            list.GetColumnItems(col, row, &v);
            return Engine.Text(&v);
        }

        static ListBox NewList(Engine engine)
        {
            var list = engine.Add("ListBox1", d => new ListBox((ITalretecVBADispatch*)d, null));
            list.ColumnCount = 2;
            return list;
        }

        [Fact]
        public void AddItemInsertsAtTheIndexAndRemoveItemDropsTheRow()
        {
            using (var engine = new Engine())
            {
                ListBox list = NewList(engine);
                list.AddItem(0, Engine.Bstr("a"));
                list.AddItem(1, Engine.Bstr("c"));
                list.AddItem(1, Engine.Bstr("b"));
                list.AddItem(3, Engine.Bstr("d"));
                list.AddItem(9, Engine.Bstr("e"));
                Assert.Equal(new[] { "a", "b", "c", "d" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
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
                list.PutItem(1, 1, Engine.Bstr("b2"));
                Assert.Equal("b2", Cell(list, 1, 1));
                Assert.Equal("b2", list.Items[1].SubItems[1].Text);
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
                list.GetValue(1, &value);
                Assert.Equal(1, value.vt);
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
                FormToolTip.AddToolTip(list, "list tip");
                FormToolTip.AddToolTip(button, "button tip");
                Assert.Equal("list tip", list.Tooltip);
                Assert.Equal("list tip", FormToolTip.GetToolTip(list));
                Assert.Equal("button tip", FormToolTip.GetToolTip(button));
                FormToolTip.Remove(button);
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
        [Fact]
        public void CancelInBeforeUpdateKeepsAfterUpdateBack()
        {
            using (var engine = new Engine())
            {
                var toggle = engine.Add("ToggleButton1", d => new ToggleButton((ITalretecVBADispatch*)d, null));
                engine.Show();
                toggle.OnLoadedResource();
                engine.Answer = -1;
                var e = new System.ComponentModel.CancelEventArgs();
                var events = (WControlEvent)typeof(ToggleButton).GetField("m_pEvents", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(toggle);
                events.OnEvent_BeforeUpdate(toggle, e);
                events.OnEvent_AfterUpdate(toggle, System.EventArgs.Empty);
                Assert.True(e.Cancel);
                Assert.Equal(new[] { -2147384831 }, engine.Ids("ToggleButton1").Where(id => id == -2147384831 || id == -2147384832));
            }
        }
    }
}
