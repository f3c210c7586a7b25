using System;
using System.Windows.Forms;

namespace FensaFen
{
    /// <summary>What the engine asks of every control it creates (reached through Module1.hps/hpu/hpv).</summary>
    public interface IControl
    {
        bool IsLoadedResource { get; }
        void OnLoadedResource();
        void OnClick();
    }

    /// <summary>Marks ListBox, ComboBox and the list data sources; nothing is called through it.</summary>
    public interface IListViewDataSource
    {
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
