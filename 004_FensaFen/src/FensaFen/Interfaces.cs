using System;
using System.Drawing;
using System.Windows.Forms;

namespace FensaFen
{
    /// <summary>What the engine asks of every control it creates (reached through Module1.hps/hpu/hpv).</summary>
    public interface IControl
    {
        bool IsLoadedResource { get; }
        Size ControlSize { set; }
        Font ControlFont { set; }
        void OnLoadedResource();
        void OnClick();
    }

    /// <summary>The list API shared by ListBox, ComboBox and the list data sources.</summary>
    public unsafe interface IListViewDataSource
    {
        tagSAFEARRAY* DataSource { get; set; }
        tagSAFEARRAY* ColumnData { get; set; }
        tagSAFEARRAY* ListData { get; set; }
        void AddItem(uint index, ushort* text);
        void PutItem(uint row, uint col, ushort* text);
        void RemoveItem(uint index);
        void GetValue(int column, tagTVariant* pResult);
        bool SetValue(int column, ushort* text);
        int GetColumnItems(int col, int row, tagTVariant* pResult);
        int GetRowsItems(int col, int row, tagTVariant* pResult);
    }

    [Flags]
    public enum TransparentEventType
    {
        Sys = 1,
        Mouse = 2,
        SupportClick = 4,
        SupportUpDown = 8,
    }

    public interface ITransparentEventsBaseCore
    {
        void AddControl(Control pControl);
        void AddControls(params Control[] pControls);
    }

    public interface ITransparentMouseEvents
    {
        void AddControlToMouseEvent(Control pControl);
    }

    public interface ITransparentEvents : ITransparentEventsBaseCore
    {
        void AddEvent(Control pControl, TransparentEventType type);
        void RemoveEvent(Control pControl, TransparentEventType type);
    }

    public delegate void CompleteLayoutHandler();
    public delegate void ColumnChangingEventHandler(int ColumnCount);
    public delegate void ColumnChangedEventHandler();
}

public enum clsIDCacheIndex
{
    csIDNone,
    csIDFrame,
    csIDSelection,
}
