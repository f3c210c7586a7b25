/*
 * A ListView in Details view that acts as a multi-column list box driven by a native host. Row and
 * column data live in a ListViewDataSourceBase object. The VirtualMode setter swaps that object
 * between ListViewVirtualModeDataSource and ListViewDataSource. Assigning DataSource moves into
 * virtual mode, while ColumnData and ListData move out of it. Column layout comes from the data
 * source's ColumnChanging and ColumnChanged callbacks. These add or remove columns and size them
 * from ColumnsWidth, scaled by m_pEvents.ScaleFactor, stretching the last column to fill the
 * client width. Click, change, update and zoom notifications are forwarded to the WUIControlEvent
 * built in the constructor.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using TalretecVBA;
using System.Runtime.ExceptionServices;

namespace FensaFen
{
	public partial class ListBox : ListView, IListViewDataSource, IControl
	{
        private unsafe IClass* m_pClass;
        private WUIControlEvent m_pEvents;
        /// <summary>
        /// The active data source. The VirtualMode setter disposes and replaces it, so any
        /// reference to it held elsewhere can go stale.
        /// </summary>
        private ListViewDataSourceBase m_pListViewDataSource;
        private string m_Tooltip;
        private Color m_BorderColor;
        private int m_BorderStyle;
        private int m_BordersSuppress;
        private int m_BoundColumn;
        private int m_ColumnCount;
        private bool m_ColumnHeads;
        /// <summary>
        /// Unscaled fallback width for columns with no ColumnsWidth entry or an entry of -1.
        /// InitializeComponent sets it to m_DefaultColumnWidth, which is 96.
        /// </summary>
        private float m_OneColumnWidth;
        /// <summary>
        /// Unscaled per-column widths indexed by the original column position. A value of -1 means
        /// the default or fill width, and 0 marks a column that is removed when there is no
        /// DataSource.
        /// </summary>
        private List<float> m_ColumnWidth;
        private Stream m_pMouseIcon;
        private int m_MousePointer;
        private int m_MultiSelectValue;
        private int m_MatchEntry;
        private int m_SpecialEffect;
        private int m_TextColumn;
        /// <summary>
        /// Last requested top row. TopIndex returns it only when items exist but TopItem is null.
        /// </summary>
        private int m_TopIndex;
        private bool m_bUseRowSource;
        private bool m_bIntegralHeight;
        private bool m_bShowToolTip;
        private bool m_bClearToolTip;
        /// <summary>
        /// Set on every selection change and consumed by the OnClick override. It lets Click fire
        /// only after the selection actually changed.
        /// </summary>
        private bool m_bChangeItem;
        private Rectangle m_BorderRect;
        private float m_DefaultColumnWidth;
        private Cursor m_CustomCursor;

		#region components
		// Required designer variable.
		private System.ComponentModel.Container components;

		private void ReleaseResources()
		{
			if (components != null)
			{
				components.Dispose();
            }
            if (m_pEvents != null)
            {
                m_pEvents.Dispose();
            }
            if (m_pListViewDataSource != null)
            {
                m_pListViewDataSource.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// m_DefaultColumnWidth must be set before InitializeComponent, which copies it into
        /// m_OneColumnWidth. The data source must exist before InitializeComponent too, because
        /// that method subscribes to its callbacks. On failure, base.Dispose(true) runs and the
        /// exception propagates.
        /// </summary>
        public unsafe ListBox(ITalretecVBADispatch* pDispatch, WControl* pControl)
        {
            m_pClass = pDispatch->m_pClass;

            m_DefaultColumnWidth = 96.0f;

            bool b = false;
            try
            {
                m_pEvents = new WUIControlEvent(pDispatch, pControl);
                m_pListViewDataSource = new ListViewDataSource(this);

                InitializeComponent();
                b = true;
            }
            finally
            {
                if (!b)
                {
                    base.Dispose(true);
                }
            }
        }

        public virtual unsafe tagSAFEARRAY* DataSource
        {
            get { return m_pListViewDataSource.DataSource; }
            set 
            {
                // A non-null array first switches on virtual mode, which replaces the data source
                // with a virtual one, before the array is assigned. Setting null while not in
                // virtual mode just passes null through.
                if (!VirtualMode && value != null)
                {
                    VirtualMode = true;
                }
                m_pListViewDataSource.DataSource = value;
                // If the array produced no rows, virtual mode is turned off again. That replaces
                // the data source with a fresh ListViewDataSource, so the source holding the array
                // is discarded.
                if (VirtualListSize == 0 && VirtualMode)
                {
                    VirtualMode = false;
                }
            }
        }

        public virtual unsafe tagSAFEARRAY* ColumnData
        {
            get { return m_pListViewDataSource.ColumnData; }
            set
            {
                // ColumnData and ListData always land in a non-virtual ListViewDataSource, because
                // leaving virtual mode first swaps the source.
                if (VirtualMode)
                {
                    VirtualMode = false;
                }
                m_pListViewDataSource.ColumnData = value;
            }
        }

        public virtual unsafe tagSAFEARRAY* ListData
        {
            get { return m_pListViewDataSource.ListData; }
            set
            {
                if (VirtualMode)
                {
                    VirtualMode = false;
                }
                m_pListViewDataSource.ListData = value;
            }
        }

        public virtual int DataSourceColumns
        {
            get
            {
                ListViewDataSourceBase base1 = m_pListViewDataSource;
                return ((base1 == null) ? 0 : base1.DataSourceColumns);
            }
        }

        public unsafe new bool VirtualMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.VirtualMode;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Assigning the current value does nothing, so the data source is rebuilt only on
                // a real change.
                if (base.VirtualMode != value)
                {
                    // WinForms ListView will not switch into virtual mode while it holds items, so
                    // they are cleared first.
                    if (value && base.Items.Count > 0)
                    {
                        base.Items.Clear();
                    }
                    base.VirtualMode = value;
                    if (m_pListViewDataSource != null)
                    {
                        ((IDisposable)m_pListViewDataSource).Dispose();
                    }
                    m_pListViewDataSource = null;
                    base.VirtualListSize = 0;
                    if (value)
                    {
                        m_pListViewDataSource = new ListViewVirtualModeDataSource(this);
                    }
                    else
                    {
                        m_pListViewDataSource = new ListViewDataSource(this);
                    }
                    // The replacement source is a new object, so the two column handlers must be
                    // subscribed again or column layout would stop updating.
                    m_pListViewDataSource.ColumnChanging = (ColumnChangingEventHandler)
                        System.Delegate.Combine(m_pListViewDataSource.ColumnChanging, new ColumnChangingEventHandler(ListBox_ColumnChanging));
                    m_pListViewDataSource.ColumnChanged = (ColumnChangedEventHandler)
                        System.Delegate.Combine(m_pListViewDataSource.ColumnChanged, new ColumnChangedEventHandler(ListBox_ColumnChanged));
                    // Outside a Form, a message built on this control's handle is sent through
                    // m_pEvents and the control is made visible. Reading Handle here creates the
                    // window if it does not exist yet.
                    if (this.FindForm() == null)
                    {
                        Message m = Message.Create(this.Handle, 1, new IntPtr(this.Handle.ToPointer()), new IntPtr(0));
                        m_pEvents.ActiveXControlSendMessage(ref m);
                        this.Visible = true;
                    }
                }
            }
        }

        public unsafe IClass* talretecVBAClass
        {
            get { return m_pClass; }
        }

        public Color BorderColor
        {
            get { return m_BorderColor; }
            set
            {
                m_BorderColor = value;
                if (this.Created)
                    this.Invalidate();
            }
        }

        public int BoundColumn
        {
            get { return m_BoundColumn; }
            set { m_BoundColumn = value; }
        }

        public int BordersSuppress
        {
            get { return m_BordersSuppress; }
            set { m_BordersSuppress = value; }
        }

        public int BorderType
        {
            get { return m_BorderStyle; }
            set
            {
                m_BorderStyle = value;
                if (value != 0)
                    m_SpecialEffect = 0;
                if (this.Created)
                    this.Invalidate();
            }
        }

        public int ColumnCount
        {
            get { return m_ColumnCount; }
            set
            {
                m_ColumnCount = value;
                // A count of 0 hides the header and drops every column. Both -1 and positive
                // counts reload columns through the data source. Other negative values are only
                // stored.
                if (value == 0)
                {
                    this.HeaderStyle = ColumnHeaderStyle.None;
                    this.Columns.Clear();
                }
                else if (value == -1 || value > 0)
                {
                    m_pListViewDataSource.ReloadColumnData();
                }
            }
        }
        
        public bool ColumnHeads
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_ColumnHeads; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                const bool bHeadersCount0 = true;
                m_ColumnHeads = value;

                ColumnHeaderStyle style = ColumnHeaderStyle.None;
                // The header is shown only when ColumnHeads is true and ColumnCount is non-zero.
                // For example, with ColumnCount 0 the style stays None and nothing is rebuilt.
                if (value == bHeadersCount0 && m_ColumnCount != 0)
                    style = ColumnHeaderStyle.Nonclickable;

                if (this.HeaderStyle != style)
                {
                    this.HeaderStyle = style;
                    // Re-assigning ColumnCount reloads the columns under the new header style.
                    this.ColumnCount = m_ColumnCount;
                    this.Visible = true;
                }
            }
        }

        public List<float> ColumnsWidth
        {
            get { return m_ColumnWidth; }
            set
            {
                m_ColumnWidth = value;
                // Re-assigning ColumnCount reloads the columns so the new widths take effect at
                // once.
                this.ColumnCount = m_ColumnCount;
            }
        }

        public int MatchEntry
        {
            get { return m_MatchEntry; }
            set { m_MatchEntry = value; }
        }

        public Stream MouseIcon
        {
            get { return m_pMouseIcon; }
            set 
            {
                m_pMouseIcon = value;
                CustomMouseIcon();
            }
        }

        public int MousePointer
        {
            get { return m_MousePointer; }
            set
            {
                Module1.hpk(this, value);
                m_MousePointer = value;
                CustomMouseIcon();
            }
        }

        public int MultiSelectValue
        {
            get { return m_MultiSelectValue; }
            set
            {
                m_MultiSelectValue = value;
                // Any non-zero value enables multi-select, and only 0 turns it off.
                if (value == 0)
                {
                    this.MultiSelect = false;
                }
                else
                {
                    this.MultiSelect = true;
                }
            }
        }

        public int SpecialEffect
        {
            get { return m_SpecialEffect; }
            set
            {
                m_SpecialEffect = value;
                if (value != 0)
                    m_BorderStyle = 0;
                if (this.Created)
                    this.Invalidate();
            }
        }

        public int TextColumn
        {
            get { return m_TextColumn; }
            set { m_TextColumn = value; }
        }

        public int TopIndex
        {
            get
            {
                int iRet = -1;
                // Returns -1 whenever the list is empty, even if a top index was stored earlier.
                if (this.Items.Count > 0)
                    iRet = (this.TopItem != null) ? this.TopItem.Index : m_TopIndex;
                return iRet;
            }
            set
            {
                m_TopIndex = value;
                // The value is always stored, but the list scrolls only when the index falls
                // within the current items.
                if (value >= 0 && value < this.Items.Count)
                    this.TopItem = this.Items[value];
            }
        }

        public bool UseRowSource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_bUseRowSource; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_bUseRowSource = value; }
        }

        public bool IntegralHeight
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_bIntegralHeight; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_bIntegralHeight = value; }
        }

        public string Tooltip
        {
            get { return m_Tooltip; }
            set { m_Tooltip = value; }
        }

        public HorizontalAlignment TextAlign
        {
            get
            {
                return GetTextAlign();
            }
            set
            {
                SetTextAlign(value);
            }
        }

        public float DefaultColumnWidth
        {
            get { return m_DefaultColumnWidth; }
        }

        public virtual bool IsLoadedResource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_pEvents != null) ? m_pEvents.LoadedResource : false; }
        }

        public virtual System.Drawing.Size ControlSize
        {
            set
            {
                if (m_pEvents != null)
                    m_pEvents.OrgSize = value;
                this.Size = value;
            }
        }

        public virtual System.Drawing.Font ControlFont
        {
            set
            {
                if (m_pEvents != null)
                    m_pEvents.OrgFont = value;
                this.Font = value;
            }
        }

        public virtual void OnLoadedResource()
        {
            m_pEvents.initializeEvents(this);
            m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);
            // Turned off once the host has loaded the control.
            this.CausesValidation = false;
        }

        protected override void OnClick(EventArgs e)
        {
            // In single-select mode, the base Click is raised only if a selection change happened
            // since the last click, and the flag is then cleared. In multi-select mode,
            // base.OnClick is never called.
            if (!this.MultiSelect)
            {
                if (m_bChangeItem)
                    base.OnClick(e);
                m_bChangeItem = false;
            }
        }

        public virtual void OnClick()
        {
            m_pEvents.OnEvent_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// The item and value calls from here on go to whichever data source is active, virtual or
        /// not, at the time of the call.
        /// </summary>
        public virtual unsafe void AddItem(uint index, ushort* text)
        {
            m_pListViewDataSource.AddItem(index, text);
        }

        public virtual unsafe void PutItem(uint row, uint col, ushort* text)
        {
            m_pListViewDataSource.PutItem(row, col, text);
        }

        public virtual void RemoveItem(uint index)
        {
            m_pListViewDataSource.RemoveItem(index);
        }

        public virtual unsafe void GetValue(int column, tagTVariant* pResult)
        {
            m_pListViewDataSource.GetValue(column, pResult);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool SetValue(int column, ushort* text)
        {
            return m_pListViewDataSource.SetValue(column, text);
        }

        public virtual unsafe int GetColumnItems(int col, int row, tagTVariant* pResult)
        {
            return m_pListViewDataSource.GetColumnItems(col, row, pResult);
        }

        public virtual unsafe int GetRowsItems(int col, int row, tagTVariant* pResult)
        {
            return m_pListViewDataSource.GetRowsItems(col, row, pResult);
        }

        /// <summary>
        /// Picks the column count to show. For example, ColumnCount -1 with 3 source columns gives
        /// 3. ColumnCount 2 with 5 gives 2, and ColumnCount 4 with 3 gives 3. A non-positive source
        /// count keeps ColumnCount as it is.
        /// </summary>
        public void ListBox_ColumnChanging(int ColumeCount)
        {
            int iCol, i, iWidth;
            int iColCount = m_ColumnCount;
            int iNewColCount = iColCount;
            if (ColumeCount > 0)
            {
                if (iColCount == -1)
                {
                    iNewColCount = ColumeCount;
                }
                else
                {
                    iNewColCount = ((iColCount <= ColumeCount) ? iColCount : ColumeCount);
                }
            }

            // With ColumnCount -1 and a source count of 0, the columns are left untouched.
            if (iColCount != -1 || ColumeCount != 0)
            {
                // Extra columns are removed from the end, then blank headers are appended until
                // the count matches.
                int iSub = this.Columns.Count - iNewColCount;
                if (0 < iSub)
                {
                    for (i = iSub; i > 0; i--)
                        this.Columns.RemoveAt(this.Columns.Count - 1);
                }

                int iNowCount = this.Columns.Count;
                if (iNowCount < iNewColCount)
                {
                    for (i = iNewColCount - iNowCount; i > 0; i--)
                        this.Columns.Add("");
                }

                float fZoomWidth = m_pEvents.ScaleFactor.Width;
                for (iCol = 0; iCol < iNewColCount; iCol++)
                {
                    float fColWidth;
                    if (m_ColumnWidth.Count > iCol)
                        fColWidth = m_ColumnWidth[iCol];
                    else
                        fColWidth = m_OneColumnWidth;
                    // Widths are truncated to int before scaling. For example, 72.5 at a scale of
                    // 1.25 becomes 72 and then 90. An entry of -1 with the default of 96 at a
                    // scale of 1.5 becomes 144.
                    iWidth = (int)fColWidth;
                    if (iWidth == -1)
                        iWidth = (int)m_OneColumnWidth;
                    iWidth = (int)(fZoomWidth * iWidth);
                    this.Columns[iCol].Width = iWidth;
                }
            }
        }

        /// <summary>
        /// Walks the columns left to right, adding the width used so far into iWidthNull, then
        /// sizes the last column against the client width. bIsNull means there is no DataSource.
        /// bIsLast records that a -1 width was seen while a DataSource exists.
        /// </summary>
        public unsafe void ListBox_ColumnChanged()
        {
            int iLoop, iShow, iWidthPx, iLastCol, iWidth;
            float fWidth;
            bool bIsNull, bIsLast;
            int iWidthNull = 0;
            int iRemoved = 0;

            Size size = this.ClientSize;
            int iCurWidth = size.Width;
            iLastCol = this.Columns.Count - 1;
            bIsNull = ((void*)m_pListViewDataSource.DataSource == null);
            bIsLast = false;
            for (iLoop = 0; iLoop <= iLastCol; iLoop++)
            {
                iWidth = this.Columns[iLoop].Width;
                // iRemoved keeps the index into ColumnsWidth on the original column position after
                // earlier columns have been removed.
                if (m_ColumnWidth.Count > iLoop + iRemoved)
                    fWidth = m_ColumnWidth[iLoop + iRemoved];
                else
                    fWidth = -1;
                iWidthPx = (int)fWidth;
                if (!bIsLast && !bIsNull)
                    bIsLast = (iWidthPx == -1);
                if (iLoop == iLastCol)
                {
                    // A width of -1 on the last column fills whatever client width is left, if
                    // any. For example, a client width of 300 after columns totalling 100 gives
                    // 200.
                    if (iWidthPx == -1)
                    {
                        if (iCurWidth > iWidthNull)
                            this.Columns[iLoop].Width = iCurWidth - iWidthNull;
                    }
                    else if (iWidthPx == 0)
                    {
                        // A zero-width last column that follows other columns: with a DataSource,
                        // the previous column takes the leftover space. Without one, this column
                        // takes it and is then removed below. A lone zero-width column hides the
                        // header and clears the items.
                        if (iLoop >= 1)
                        {
                            if (iCurWidth > iWidthNull)
                            {
                                if (bIsNull == false)
                                {
                                    ColumnHeader header = this.Columns[iLoop - 1];
                                    header.Width = header.Width + (iCurWidth - iWidthNull);
                                    continue;
                                }
                                this.Columns[iLoop].Width = iCurWidth - iWidthNull;
                            }
                        }
                        else
                        {
                            this.HeaderStyle = ColumnHeaderStyle.None;
                            this.Items.Clear();
                        }
                    }
                    else if (iCurWidth > iWidthNull)
                    {
                        this.Columns[iLoop].Width = iCurWidth - iWidthNull;
                    }
                    else if (iLoop > 1)
                    {
                        if (bIsLast)
                        {
                            SizeF sizeF = m_pEvents.ScaleFactor;
                            this.Columns[iLoop].Width = (int)(sizeF.Width * m_OneColumnWidth);
                        }
                    }
                }

                // Without a DataSource, zero-width columns are removed. iLoop and iLastCol step
                // back so the column that shifted into this slot is visited next, and the removed
                // column's width is never counted in iWidthNull.
                if (bIsNull && iWidthPx == 0)
                {
                    this.Columns.RemoveAt(iLoop);
                    iRemoved++;
                    iLastCol--;
                    iLoop--;
                    continue;
                }
                iWidthNull = iWidth + iWidthNull;
            }
        }

        private void InitializeComponent()
        {
            m_bShowToolTip = false;
            m_bClearToolTip = true;

            m_pMouseIcon = null;
            m_BorderStyle = 0;
            m_MousePointer = 0;
            m_SpecialEffect = 2;
            m_ColumnWidth = new List<float>();
            m_OneColumnWidth = m_DefaultColumnWidth;
            m_bIntegralHeight = true;
            m_bChangeItem = false;

            m_ColumnHeads = false;
            this.m_BoundColumn = 1;
            this.m_ColumnCount = 1;
            this.MultiSelectValue = 0;
            this.TextColumn = -1;
            this.TopIndex = -1;
            this.View = System.Windows.Forms.View.Details;
            this.FullRowSelect = true;
            this.Scrollable = true;
            this.ShowItemToolTips = false;
            this.HideSelection = false;
            this.ResizeRedraw = true;
            this.HeaderStyle = ColumnHeaderStyle.None;
            this.AutoResizeColumns(ColumnHeaderAutoResizeStyle.None);

            m_pListViewDataSource.ColumnChanging = (ColumnChangingEventHandler)
                Delegate.Combine(m_pListViewDataSource.ColumnChanging, new ColumnChangingEventHandler(ListBox_ColumnChanging));
            m_pListViewDataSource.ColumnChanged = (ColumnChangedEventHandler)
                Delegate.Combine(m_pListViewDataSource.ColumnChanged, new ColumnChangedEventHandler(ListBox_ColumnChanged));
        }

        private void ForceNotClick()
        {
            Type baseType = this.GetType();
            baseType = baseType.BaseType;
            FieldInfo fieldInfo = baseType.GetField("listViewState", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            FieldInfo fieldInfo2 = baseType.GetField("LISTVIEWSTATE_expectingMouseUp", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            BitVector32 bitVector = (BitVector32)fieldInfo.GetValue(this);
            bitVector[Convert.ToInt32(fieldInfo2.GetValue(this))] = false;
            fieldInfo.SetValue(this, bitVector);
        }

        private void ForceNotMouseUp()
        {
            Type baseType = this.GetType();
            baseType = baseType.BaseType;
            FieldInfo fieldInfo = baseType.GetField("listViewState", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            FieldInfo fieldInfo2 = baseType.GetField("LISTVIEWSTATE_mouseUpFired", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            BitVector32 bitVector = (BitVector32)fieldInfo.GetValue(this);
            bitVector[Convert.ToInt32(fieldInfo2.GetValue(this))] = true;
            fieldInfo.SetValue(this, bitVector);
        }

        private void CustomMouseIcon()
        {
            if (m_MousePointer == 99)
            {
                if (m_pMouseIcon != null)
                {
                    Cursor oldCursor = m_CustomCursor;
                    m_CustomCursor = new Cursor(m_pMouseIcon);
                    this.Cursor = m_CustomCursor;
                    m_pMouseIcon.Position = 0;
                    if (oldCursor != null)
                        oldCursor.Dispose();
                }
            }
        }

        private void ListBox_Paint(object sender, PaintEventArgs e)
        {
            Rectangle rc = Module1.ctw(e.Graphics, e.ClipRectangle, m_SpecialEffect, -1, m_BorderColor);
            m_BorderRect = rc;
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            // A new item is built for each request and filled by the data source for that row
            // index. base is not called, so RetrieveVirtualItem handlers are not raised.
            ListViewItem item = new ListViewItem();

            m_pListViewDataSource.GetItems((uint)e.ItemIndex, item);

            e.Item = item;
        }

        protected override void OnColumnWidthChanging(ColumnWidthChangingEventArgs e)
        {
            // base is not called, so ColumnWidthChanging handlers are never raised.
            return;
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            // The zoom is reported to m_pEvents after the base scaling. Re-assigning ColumnCount
            // then reloads the columns so their widths are recomputed from ScaleFactor.
            m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
            this.ColumnCount = m_ColumnCount;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Column Width를 정리한다.
            if (this.Columns.Count == 1)
            {
                Size size = this.ClientSize;
                this.Columns[0].Width = size.Width;
            }
        }

        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
        {
            // The flag is set on deselection too. The focus change, the base event, the Change
            // notification and the click, however, happen only when an item becomes selected.
            m_bChangeItem = true;

            if (e.IsSelected == true)
            {
                this.FocusedItem = e.Item;
                base.OnItemSelectionChanged(e);

                m_pEvents.OnEvent_Change_TEST(this, e);
                // This calls the OnClick override. Because the flag was just set, single-select
                // mode raises Click here and clears the flag.
                this.OnClick(e);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            m_pEvents.OnEvent_Change_TEST(this, e);
        }

        protected override void OnValidated(EventArgs e)
        {
            // AfterUpdate is raised only when the BeforeUpdate handler did not cancel.
            if (!m_pEvents.CancelBeforeUpdate)
                m_pEvents.OnEvent_AfterUpdate_TEST(this, e);

            base.OnValidated(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            // A null argument is replaced by an uncancelled one. The same object goes to
            // BeforeUpdate and to base, so a cancellation set by the host reaches WinForms
            // validation.
            CancelEventArgs myEvent = (e == null) ? new CancelEventArgs(false) : e;
            m_pEvents.OnEvent_BeforeUpdate_TEST(this, myEvent);
            base.OnValidating(myEvent);
        }

        /// <summary>
        /// The finally block makes sure base.Dispose runs even if releasing the events or data
        /// source throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
