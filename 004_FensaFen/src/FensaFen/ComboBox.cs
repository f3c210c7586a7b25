/*
 * Builds a combo box from a borderless text box and a drop button docked inside a panel, with a
 * details-view ListView hosted in a ToolStripDropDown as the pop-up list. Row and column data pass
 * through a ListViewDataSourceBase, which is given raw SAFEARRAY pointers and item calls and
 * reports column counts back through ListBox_ColumnChanging. Behaviour is reported outward through
 * a WDropControlEvent object. The constructor only builds the controls; OnLoadedResource must run
 * afterwards to hook up the event plumbing and every input handler. Typing and list picks
 * coordinate through shared state: m_Text, m_BeforeIndex, m_bChange and m_DownKeyCode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TalretecVBA;

namespace FensaFen
{
    public partial class ComboBox : UserControl, IListViewDataSource, IControl
    {
        /// <summary>
        /// Keeps the dispatch's class pointer and builds the events object, the child controls and
        /// the data source, in that order.
        /// </summary>
        public unsafe ComboBox(ITalretecVBADispatch* pDispatch, WControl* pControl)
        {
            IClass* ptr = pDispatch->pIClass;
            this.m_pClass = ptr;
            // Must be set before InitializeComponent, which copies m_DefaultColumnWidth into
            // m_OneColumnWidth, the width used for columns with no configured width or a width of
            // -1.
            this.m_DefaultColumnWidth = 96;
            // Stays false if any step below throws. The finally block then disposes the base
            // control. Because base.Dispose is called directly, DisposeResources does not run for
            // a half-built instance.
            bool flag = false;
            try
            {
                // Created first because later members, such as the Style setter and the scaling
                // check in textBox_Change, read m_pEvents.
                this.m_pEvents = new WDropControlEvent(pDispatch, pControl);
                this.InitializeComponent();
                // Has to follow InitializeComponent, since ListBox returns comboListView, which
                // only exists once InitializeComponent has run.
                this.m_pListViewDataSource = new ListViewDataSource(this.ListBox);
                // Hooks the data source's column-count notification to ListBox_ColumnChanging,
                // which trims or adds ListView columns and sets their widths.
                this.m_pListViewDataSource.ColumnChanging = (ColumnChangingEventHandler)Delegate.Combine(this.m_pListViewDataSource.ColumnChanging, new ColumnChangingEventHandler(this.ListBox_ColumnChanging));
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Passes the raw SAFEARRAY pointer to and from the data source; this class holds no field
        /// of its own for it. ColumnData and ListData below work the same way.
        /// </summary>
        public virtual unsafe tagSAFEARRAY* DataSource
        {
            get
            {
                return this.m_pListViewDataSource.DataSource;
            }
            set
            {
                this.m_pListViewDataSource.DataSource = value;
            }
        }

        public virtual unsafe tagSAFEARRAY* ColumnData
        {
            get
            {
                return this.m_pListViewDataSource.ColumnData;
            }
            set
            {
                this.m_pListViewDataSource.ColumnData = value;
            }
        }

        public virtual unsafe tagSAFEARRAY* ListData
        {
            get
            {
                return this.m_pListViewDataSource.ListData;
            }
            set
            {
                this.m_pListViewDataSource.ListData = value;
            }
        }

        /// <summary>
        /// Returns 0 while the data source does not exist yet, for example if it is read before the
        /// constructor reaches its creation.
        /// </summary>
        public virtual int DataSourceColumns
        {
            get
            {
                ListViewDataSourceBase pListViewDataSource = this.m_pListViewDataSource;
                int result;
                if (pListViewDataSource == null)
                {
                    result = 0;
                }
                else
                {
                    result = pListViewDataSource.DataSourceColumns;
                }
                return result;
            }
        }

        public unsafe IClass* talretecVBAClass
        {
            get
            {
                return this.m_pClass;
            }
        }

        public bool AutoTab
        {
            // U1 marshals the bool as a single byte for native callers; the same attribute pair
            // recurs on the other bool properties.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_AutoTab;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_AutoTab = value;
            }
        }

        public bool AutoWordSelect
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_AutoWordSelect;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_AutoWordSelect = value;
            }
        }

        /// <summary>
        /// Style 0 makes the background transparent and remembers the previous colour; any other
        /// value restores it. Example: BackColor White, BackStyle = 0 stores White and shows
        /// Transparent; BackStyle = 1 then restores White.
        /// </summary>
        public int BackStyle
        {
            get
            {
                return this.m_BackStyle;
            }
            set
            {
                this.m_BackStyle = value;
                if (value == 0)
                {
                    Color backColor = this.BackColor;
                    // A second BackStyle = 0 finds Transparent already set and skips the save, so
                    // the remembered colour is not overwritten with Transparent.
                    if (backColor != Color.Transparent)
                        this.m_BackColor = backColor;
                    this.BackColor = Color.Transparent;
                    return;
                }
                // m_BackColor starts as Color.Empty, so a non-zero style set before any zero style
                // leaves BackColor untouched.
                if (this.m_BackColor.IsEmpty)
                {
                    return;
                }
                this.BackColor = this.m_BackColor;
            }
        }

        public Color BorderColor
        {
            get
            {
                return this.m_BorderClr;
            }
            set
            {
                this.m_BorderClr = value;
                // Invalidating lets ComboBox_Paint redraw the border with the new colour.
                base.Invalidate();
            }
        }

        /// <summary>
        /// BorderType and SpecialEffect exclude each other: a non-zero value here resets
        /// m_SpecialEffect to 0. The repaint is only requested once the window exists.
        /// </summary>
        public int BorderType
        {
            get
            {
                return this.m_BorderStyle;
            }
            set
            {
                this.m_BorderStyle = value;
                if (value != 0)
                {
                    this.m_SpecialEffect = 0;
                }
                if (base.Created)
                {
                    base.Invalidate();
                }
            }
        }

        public int BoundColumn
        {
            get
            {
                return this.m_BoundColumn;
            }
            set
            {
                this.m_BoundColumn = value;
            }
        }

        /// <summary>
        /// Value 0 hides the header and drops all ListView columns. Values -1 and above 0 make the
        /// data source reload its column data. Any other negative value is stored only.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return this.m_ColumnCount;
            }
            set
            {
                this.m_ColumnCount = value;
                if (value == 0)
                {
                    this.ListBox.HeaderStyle = ColumnHeaderStyle.None;
                    this.ListBox.Columns.Clear();
                    return;
                }
                if (value == -1 || value > 0)
                {
                    this.m_pListViewDataSource.ReloadColumnData();
                }
            }
        }

        /// <summary>
        /// The header becomes non-clickable only when ColumnHeads is true and ColumnCount is not 0;
        /// otherwise it is hidden.
        /// </summary>
        public bool ColumnHeads
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_ColumnHeads;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                bool flag = true;
                this.m_ColumnHeads = value;
                ColumnHeaderStyle headerStyle;
                if ((value == flag) && (this.m_ColumnCount != 0))
                {
                    headerStyle = ColumnHeaderStyle.Nonclickable;
                }
                else 
                {
                    headerStyle = ColumnHeaderStyle.None;
                }
                // Only an actual change of header style does further work. Re-assigning
                // ColumnCount reruns its setter so the columns are rebuilt, and the control is
                // made visible.
                if (this.ListBox.HeaderStyle != headerStyle)
                {
                    this.ListBox.HeaderStyle = headerStyle;
                    this.ColumnCount = this.m_ColumnCount;
                    base.Visible = true;
                }
            }
        }

        /// <summary>
        /// The list is kept as given. Entries are unscaled per-column widths, and -1 means the
        /// default width. Setting it reruns the ColumnCount setter so the widths are applied.
        /// </summary>
        public List<float> ColumnsWidth
        {
            get
            {
                return this.m_ColumnWidth;
            }
            set
            {
                this.m_ColumnWidth = value;
                this.ColumnCount = this.m_ColumnCount;
            }
        }

        public bool DragBehavior
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_DragBehavior;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_DragBehavior = value;
            }
        }

        /// <summary>
        /// Invalidating the button makes Button_Paint redraw the glyph. Style 0 draws nothing, 1 a
        /// triangle, 2 three dots and 3 a bar.
        /// </summary>
        public int DropButtonStyle
        {
            get
            {
                return this.m_DropButtonStyle;
            }
            set
            {
                this.m_DropButtonStyle = value;
                this.button.Invalidate();
            }
        }

        public int EnterFieldBehavior
        {
            get
            {
                return this.m_EnterFieldBehavior;
            }
            set
            {
                this.m_EnterFieldBehavior = value;
            }
        }

        public int ListRows
        {
            get
            {
                return this.m_ListRows;
            }
            set
            {
                this.m_ListRows = value;
            }
        }

        public int ListStyle
        {
            get
            {
                return this.m_ListStyle;
            }
            set
            {
                this.m_ListStyle = value;
            }
        }

        /// <summary>
        /// The ListView width is set to the truncated value right away. A value of 0 makes
        /// ListSizeChange use the panel width, with a minimum of 98.
        /// </summary>
        public double ListWidth
        {
            get
            {
                return this.m_ListWidth;
            }
            set
            {
                this.m_ListWidth = value;
                this.ListBox.Width = (int)value;
            }
        }

        public bool Locked
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_Locked;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_Locked = value;
            }
        }

        public int MatchEntry
        {
            get
            {
                return this.m_MatchEntry;
            }
            set
            {
                this.m_MatchEntry = value;
            }
        }

        public bool MatchRequired
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_MatchRequired;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_MatchRequired = value;
            }
        }

        /// <summary>
        /// The stream is only turned into cursors when MousePointer is 99; see CustomMouseIcon.
        /// </summary>
        public Stream MouseIcon
        {
            get
            {
                return this.m_pMouseIcon;
            }
            set
            {
                this.m_pMouseIcon = value;
                this.CustomMouseIcon();
            }
        }

        /// <summary>
        /// The pointer is applied to all four visible parts before it is stored. CustomMouseIcon
        /// then overrides them with the custom icon when the value is 99.
        /// </summary>
        public int MousePointer
        {
            get
            {
                return this.m_MousePointer;
            }
            set
            {
                WindowsApi.SetMousePointer(this.textBox, value);
                WindowsApi.SetMousePointer(this.button, value);
                WindowsApi.SetMousePointer(this.UpPanel, value);
                WindowsApi.SetMousePointer(this.comboListView, value);
                this.m_MousePointer = value;
                this.CustomMouseIcon();
            }
        }

        public bool SelectionMargin
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_SelectionMargin;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_SelectionMargin = value;
                // The text box is updated along with the stored flag.
                this.textBox.setSelectionMargin(value);
            }
        }

        /// <summary>
        /// Values 0 and 1 hide the button now and 2 shows it; other values are only stored. Later,
        /// under value 1 the Enter and Leave handlers show and hide the button, and under value 0
        /// they do so only when Style is 7.
        /// </summary>
        public int ShowDropButtonWhen
        {
            get
            {
                return this.m_ShowDropButtonWhen;
            }
            set
            {
                this.m_ShowDropButtonWhen = value;
                if (value != 0)
                {
                    if (value != 1)
                    {
                        if (value == 2)
                        {
                            this.button.Visible = true;
                        }
                    }
                    else
                    {
                        this.button.Visible = false;
                    }
                }
                else
                {
                    this.button.Visible = false;
                }
            }
        }

        /// <summary>
        /// Mirror of BorderType: a non-zero effect resets m_BorderStyle to 0, and the repaint is
        /// requested only once the window exists.
        /// </summary>
        public int SpecialEffect
        {
            get
            {
                return this.m_SpecialEffect;
            }
            set
            {
                this.m_SpecialEffect = value;
                if (value != 0)
                {
                    this.m_BorderStyle = 0;
                }
                if (base.Created)
                {
                    base.Invalidate();
                }
            }
        }

        /// <summary>
        /// The value is always stored, but it only takes effect once TransparentEvent exists.
        /// OnLoadedResource therefore re-assigns Style after setting up the events.
        /// </summary>
        public int Style
        {
            get
            {
                return this.m_Style;
            }
            set
            {
                this.m_Style = value;
                if (this.m_pEvents.TransparentEvent != null)
                {
                    // Up/down support is always removed first, so switching away from style 3 does
                    // not leave it attached.
                    this.m_pEvents.TransparentEvent.RemoveEvent(this.textBox, TransparentEventType.SupportUpDown);
                    // Style 3 makes the text editable and restores up/down support, and style 7
                    // makes it read-only. Other styles leave ReadOnly as it was.
                    if (this.m_Style != 3)
                    {
                        if (this.m_Style == 7)
                        {
                            this.TextBox.ReadOnly = true;
                        }
                    }
                    else
                    {
                        this.TextBox.ReadOnly = false;
                        this.m_pEvents.TransparentEvent.AddEvent(this.textBox, TransparentEventType.SupportUpDown);
                    }
                }
            }
        }

        /// <summary>
        /// Selects what a picked row puts into the text. 0 uses the row index, values above 1 use
        /// sub-item TextColumn-1, and 1 or the default -1 use the item text. Example: TextColumn 3
        /// takes SubItems[2].
        /// </summary>
        public int TextColumn
        {
            get
            {
                return this.m_TextColumn;
            }
            set
            {
                this.m_TextColumn = value;
            }
        }

        /// <summary>
        /// m_Text keeps the raw value, while a single-line box shows each CRLF as a pilcrow.
        /// Example: "a\r\nb" is displayed as "a¶b".
        /// </summary>
        public string TextValue
        {
            get
            {
                return this.m_Text;
            }
            set
            {
                // m_Text is updated before TextBox.Text. When textBox_Change runs from the text
                // change, it then finds the two equal (unless CRLF was replaced) and skips the
                // autocomplete search.
                this.m_Text = value;
                bool multiline = this.TextBox.Multiline;
                if (multiline.Equals(false) && value.Contains("\r\n"))
                {
                    value = value.Replace("\r\n", "¶");
                }
                this.TextBox.Text = value;
            }
        }

        /// <summary>
        /// Returns -1 for an empty list. Otherwise it returns the index of the visible top item,
        /// falling back to the last requested m_TopIndex when TopItem is null.
        /// </summary>
        public int TopIndex
        {
            get
            {
                int num = -1;
                if (this.ListBox.Items.Count > 0)
                {
                    num = (this.ListBox.TopItem != null) ? this.ListBox.TopItem.Index : this.m_TopIndex;
                }
                return num;
            }
            set
            {
                // The request is always stored, but it only scrolls the list when it names an
                // existing row; out-of-range values are kept, not applied.
                this.m_TopIndex = value;
                if (value >= 0 && value < this.ListBox.Items.Count)
                    this.ListBox.TopItem = this.ListBox.Items[value];
            }
        }

        public RichTextBox TextBox
        {
            get
            {
                return this.textBox;
            }
        }

        public Button Button
        {
            get
            {
                return this.button;
            }
        }

        public ListView ListBox
        {
            get
            {
                return this.comboListView;
            }
        }

        public bool UseRowSource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_bUseRowSource;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_bUseRowSource = value;
            }
        }

        public float DefaultColumnWidth
        {
            get
            {
                return this.m_DefaultColumnWidth;
            }
        }

        /// <summary>
        /// False until the events object exists, and then whatever that object reports.
        /// </summary>
        public unsafe virtual bool IsLoadedResource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result;
                WDropControlEvent pEvents = this.m_pEvents;
                if (pEvents != null)
                {
                    result = pEvents.LoadedResource;
                }
                else
                {
                    result = false;
                }
                return result;
            }
        }

        /// <summary>
        /// The requested size is also recorded as OrgSize on the events object before the control
        /// is resized.
        /// </summary>
        public unsafe virtual Size ControlSize
        {
            set
            {
                WDropControlEvent pEvents = this.m_pEvents;
                if (pEvents != null)
                {
                    pEvents.OrgSize = value;
                }
                base.Size = value;
            }
        }

        /// <summary>
        /// Records the font as OrgFont on the events object before applying it, just as ControlSize
        /// does for size.
        /// </summary>
        public unsafe virtual Font ControlFont
        {
            set
            {
                WDropControlEvent pEvents = this.m_pEvents;
                if (pEvents != null)
                {
                    pEvents.OrgFont = value;
                }
                this.Font = value;
            }
        }

        /// <summary>
        /// Second stage of setup, after the constructor. It initialises the events object and
        /// registers the panel, text box, button and list with the transparent-event helper. Then
        /// it removes the click handling those parts should not forward and re-applies Style. None
        /// of the handlers attached here fire before this method runs.
        /// </summary>
        public unsafe virtual void OnLoadedResource()
        {
            this.m_pEvents.ControlUpdate = false;
            this.m_pEvents.initializeEvents(this);
            this.m_pEvents.AddPassCtrl(this.UpPanel);
            ((ITransparentEventsBaseCore)this.m_pEvents.TransparentEvent).AddControls(new Control[] {
                this.textBox,
                this.button
            });
            ((ITransparentMouseEvents)this.m_pEvents.TransparentEvent).AddControlToMouseEvent(this.comboListView);
            // The list forwards mouse events but not clicks; the text box and button forward
            // neither clicks nor up/down. Style 3 adds up/down back on the next line.
            this.m_pEvents.TransparentEvent.RemoveEvent(this.comboListView, TransparentEventType.SupportClick);
            this.m_pEvents.TransparentEvent.RemoveEvent(this.textBox, TransparentEventType.SupportClick | TransparentEventType.SupportUpDown);
            this.m_pEvents.TransparentEvent.RemoveEvent(this.button, TransparentEventType.SupportClick | TransparentEventType.SupportUpDown);
            // Reassigning the stored Style now succeeds because TransparentEvent exists, so
            // read-only and up/down support match the style.
            this.Style = this.m_Style;
            this.m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);
            base.Enter += new EventHandler(this.UserComboBox_Enter);
            base.Paint += new PaintEventHandler(this.ComboBox_Paint);
            base.EnabledChanged += new EventHandler(this.OnEnabledChanged);
            this.button.MouseDown += new MouseEventHandler(this.Button_MouseDown);
            this.button.VisibleChanged += new EventHandler(this.Button_VisibleChanged);
            this.button.Paint += new PaintEventHandler(this.Button_Paint);
            this.textBox.Click += new EventHandler(this.textBox_Click);
            this.textBox.TextChanged += new EventHandler(this.textBox_Change);
            this.textBox.KeyDown += new KeyEventHandler(this.textBox_KeyDown);
            this.ListBox.MouseUp += new MouseEventHandler(this.comboListView_MouseUp);
            // With no owning form there is no Enter/Leave from a form's focus handling, so
            // text-box focus changes stand in for them.
            if (base.FindForm() == null)
            {
                this.textBox.GotFocus += new EventHandler(this.UserComboBox_Enter);
                this.textBox.LostFocus += new EventHandler(this.UserComboBox_Leave);
            }
            // Clicks inside this control must not close the pop-up; see listView_OnClosing.
            this.popUpList.Closing += new ToolStripDropDownClosingEventHandler(this.listView_OnClosing);
        }

        public virtual void OnClick()
        {
            this.m_pEvents.OnEvent_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Item editing calls go straight to the data source with the native index, row, column and
        /// ushort* text pointer; the methods down to GetRowsItems work the same way.
        /// </summary>
        public virtual unsafe void AddItem(uint index, ushort* text)
        {
            this.m_pListViewDataSource.AddItem(index, text);
        }

        public virtual unsafe void PutItem(uint row, uint col, ushort* text)
        {
            this.m_pListViewDataSource.PutItem(row, col, text);
        }

        public virtual void RemoveItem(uint index)
        {
            this.m_pListViewDataSource.RemoveItem(index);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool SetValue(int column, ushort* text)
        {
            return this.m_pListViewDataSource.SetValue(column, text);
        }

        public virtual unsafe int GetColumnItems(int col, int row, tagTVariant* pResult)
        {
            return this.m_pListViewDataSource.GetColumnItems(col, row, pResult);
        }

        public virtual unsafe int GetRowsItems(int col, int row, tagTVariant* pResult)
        {
            return this.m_pListViewDataSource.GetRowsItems(col, row, pResult);
        }

        /// <summary>
        /// Works out how many columns to show: the reported count when ColumnCount is -1, else the
        /// smaller of ColumnCount and the report. A report of 0 or less keeps ColumnCount.
        /// Examples: ColumnCount 3 with a report of 5 gives 3; with a report of 2, 2; ColumnCount
        /// -1 with a report of 4, 4.
        /// </summary>
        public void ListBox_ColumnChanging(int ColumeCount)
        {
            int num4 = this.m_ColumnCount;
            int num = num4;
            if (ColumeCount > 0)
            {
                if (num4 == -1)
                {
                    num = ColumeCount;
                }
                else if (num4 <= ColumeCount)
                {
                    num = num4;
                }
                else
                {
                    int num5 = ColumeCount;
                    num = num5;
                }
            }
            // Nothing changes when ColumnCount is -1 and the data source reports 0 columns.
            if (num4 != -1 || ColumeCount != 0)
            {
                // Removes Count - num columns from the end; when the list already has num or
                // fewer, the loop does not run.
                for (int j = this.ListBox.Columns.Count - num; 0 < j; j--)
                {
                    this.ListBox.Columns.RemoveAt(this.ListBox.Columns.Count - 1);
                }
                SizeF scaleFactor = this.m_pEvents.ScaleFactor;
                // Width per column comes from ColumnsWidth, or m_OneColumnWidth when the list is
                // shorter or the entry is -1, times the horizontal scale. Example: widths [50,
                // -1], default 96, scale 1.5, 3 columns gives 75, 144, 144.
                for (int i = 0; i < num; i++)
                {
                    float temp;
                    if (this.m_ColumnWidth.Count > i)
                    {
                        temp = this.m_ColumnWidth[i];
                    }
                    else
                    {
                        temp = this.m_OneColumnWidth;
                    }
                    int tempWidth = (int)temp;
                    if (tempWidth == -1)
                    {
                        tempWidth = (int)this.m_OneColumnWidth;
                    }
                    tempWidth = (int)(scaleFactor.Width * tempWidth);
                    // Missing columns are added with an empty header before their width is set.
                    if (this.ListBox.Columns.Count <= i)
                    {
                        this.ListBox.Columns.Add("");
                    }
                    this.ListBox.Columns[i].Width = tempWidth;
                }
            }
        }

        /// <summary>
        /// Fits the columns to the list's client width after sizing. num2 sums the widths of kept
        /// columns before the current one, and the last column takes up or gives back the remaining
        /// space. Example: client width 300, widths [100, -1], no DataSource: the second column
        /// becomes 300 - 100 = 200.
        /// </summary>
        public unsafe void ListBox_ColumnChanged()
        {
            Size clientSize = this.ListBox.ClientSize;
            int width = clientSize.Width;
            // flag is true when a DataSource array is set. It decides whether zero-width columns
            // are kept (with data) or removed (without).
            bool flag = (IntPtr)this.m_pListViewDataSource.DataSource != (IntPtr)0;
            SizeF scaleFactor = this.m_pEvents.ScaleFactor;
            int num = (int)((double)scaleFactor.Width * this.m_OneColumnWidth);
            int num2 = 0;
            int num3 = this.ListBox.Columns.Count - 1;
            bool flag2 = false;
            int removed = 0;
            for (int i = 0; i <= num3; i++)
            {
                int width2 = this.ListBox.Columns[i].Width;
                float temp;
                // Indexing with i + removed keeps each column aligned with its configured width
                // after earlier columns have been removed from the ListView.
                if (this.m_ColumnWidth.Count > i + removed)
                {
                    temp = this.m_ColumnWidth[i + removed];
                }
                else
                {
                    temp = -1f;
                }
                int num4 = (int)temp;
                // flag2 records whether any configured width seen so far is -1, but only when a
                // DataSource is set.
                if (!flag2 && flag)
                {
                    flag2 = (num4 == -1);
                }
                if (i == num3)
                {
                    // For a last column of width -1, the scaled default width is used when it
                    // exceeds the client width; otherwise the column fills the rest. Example:
                    // default 96, client width 80 gives 96.
                    if (num4 == -1)
                    {
                        if (num > width)
                        {
                            this.ListBox.Columns[i].Width = num;
                        }
                        else
                        {
                            this.ListBox.Columns[i].Width = width - num2;
                        }
                    }
                    else if (num4 != 0)
                    {
                        // For a last column with an explicit width, it fills the rest when space
                        // remains. When the earlier columns already fill the width, the default is
                        // used only past the second column and when a -1 width was seen.
                        if (width > num2)
                        {
                            this.ListBox.Columns[i].Width = width - num2;
                        }
                        else if (i > 1 && flag2)
                        {
                            this.ListBox.Columns[i].Width = num;
                        }
                    }
                    else
                    {
                        // For a last column of width 0 with space left, the previous column
                        // absorbs the rest when a DataSource is set; otherwise this column takes
                        // it. A zero-width single column instead hides the header and clears all
                        // items.
                        if (i >= 1)
                        {
                            if (width > num2)
                            {
                                if (flag)
                                {
                                    this.ListBox.Columns[i - 1].Width += width - num2;
                                }
                                else
                                {
                                    this.ListBox.Columns[i].Width = width - num2;
                                }
                            }
                        }
                        else
                        {
                            this.ListBox.HeaderStyle = ColumnHeaderStyle.None;
                            this.ListBox.Items.Clear();
                        }
                    }
                }
                // Column widths are read before this pass changed them. A zero-width column
                // without a DataSource is removed, and i, num3 and removed are adjusted so the
                // loop continues with the next column.
                if (flag || num4 != 0)
                {
                    num2 += width2;
                }
                else
                {
                    this.ListBox.Columns.RemoveAt(i);
                    num3--;
                    removed++;
                    i--;
                }
            }
        }

        /// <summary>
        /// Releases the designer container, the events object and the data source, each only when
        /// present, and then the pop-up.
        /// </summary>
        private void DisposeResources()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
            if (this.m_pEvents != null)
            {
                this.m_pEvents.Dispose();
            }
            if (this.m_pListViewDataSource != null)
            {
                this.m_pListViewDataSource.Dispose();
            }
            this.popUpList.Dispose(); // a window of its own, not among the controls
        }

        /// <summary>
        /// Removes the list from this control's own children before loading, leaving the pop-up
        /// host as the place it is shown.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.Controls.Remove(this.ListBox);
            base.OnLoad(e);
        }

        /// <summary>
        /// Applies the same button-hiding rules as a list pick, then closes the pop-up. With
        /// MatchRequired set, the text must equal some item's first-column Text exactly (ordinal,
        /// case-sensitive). Example: items "A", "B" and text "a" fails.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            int showDropButtonWhen = this.m_ShowDropButtonWhen;
            if (showDropButtonWhen != 0)
            {
                if (showDropButtonWhen == 1)
                {
                    this.button.Visible = false;
                }
            }
            else if (this.m_Style == 7)
            {
                this.button.Visible = false;
            }
            this.popUpList.Close();
            if (this.MatchRequired)
            {
                bool matched = false;
                int i = 0;
                while (i < this.ListBox.Items.Count)
                {
                    if (this.ListBox.Items[i].Text.Equals(this.TextBox.Text))
                    {
                        matched = true;
                        break;
                    }
                    i++;
                }
                if (!matched)
                {
                    // On a mismatch, focus is pulled back and a message box appears only when a
                    // form hosts the control. In every mismatch case the method returns before
                    // base.OnLeave, so no Leave event is raised.
                    if (base.FindForm() != null)
                    {
                        base.Focus();
                        MessageBox.Show("잘못된 속성 값입니다.", "Office Forms", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return;
                }
            }
            base.OnLeave(e);
        }

        /// <summary>
        /// The base handler runs first. Message 791 passes the border rectangle from ComboBox_Paint
        /// to the text box as its inner margin and sends message 15 to the text box with this
        /// message's WParam.
        /// </summary>
        protected unsafe override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == 791)
            {
                this.textBox.InnerMargin = this.m_BorderRect;
                WindowsApi.SendMessageW((HWND__*)this.textBox.Handle.ToPointer(), 15U, 0U, m.WParam.ToPointer());
            }
            else if (m.Msg == WEvent.WM_WINDOWPOSCHANGED && m.LParam != IntPtr.Zero)
            {
                IntPtr lParam = m.LParam;
                tagWINDOWPOS* ptr = (tagWINDOWPOS*)lParam.ToPointer();
                SizeF factor = new SizeF((float)ptr->cx, (float)ptr->cy);
                WDropControlEvent temp = this.m_pEvents;
                if (base.FindForm() == null && temp != null)
                {
                    temp.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Size, factor));
                }
            }
            // The remaining forwarding only happens for a control with no owning form that is
            // still alive and has a window.
            if (base.FindForm() != null)
            {
                return;
            }
            if (base.IsDisposed)
            {
                return;
            }
            if (!base.Created)
            {
                return;
            }
            this.m_pEvents.ActiveXControlSendMessage(ref m);
            // For message 7 focus moves to the text box: style 3 puts the caret at the end and
            // style 7 selects the whole text.
            if (m.Msg == 7)
            {
                this.textBox.Focus();
                int style = this.Style;
                if (style != 3)
                {
                    if (style == 7)
                    {
                        this.textBox.SelectionStart = 0;
                        this.textBox.SelectionLength = this.textBox.Text.Length;
                    }
                }
                else
                {
                    this.textBox.SelectionStart = this.textBox.Text.Length;
                }
            }
        }

        /// <summary>
        /// The base class scales first; the events object is then told the factor as a Factor zoom,
        /// unlike the Size zoom sent from WndProc.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            this.m_pEvents.OnEvent_Zoom(this, new WControlEvent.ZoomEventArgs(WControlEvent.ZoomEventArgs.ZoomType.Factor, factor));
        }

        /// <summary>
        /// The base result is returned unchanged. A Tab pressed while this control or a child has
        /// focus additionally raises KeyDown with Tab through the events object.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool result = base.ProcessCmdKey(ref msg, keyData);
            if (keyData == Keys.Tab)
            {
                if (this.Focused || this.ContainsFocus)
                {
                    this.m_pEvents.OnEvent_KeyDown(this, new KeyEventArgs(Keys.Tab));
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the panel with the text box docked left and an 18-pixel drop button docked right,
        /// plus a details-view ListView with full-row, single selection inside a shadowless
        /// drop-down. It also sets the starting property values, for example ListRows 8,
        /// SpecialEffect 2, DropButtonStyle 1, ColumnCount 1, TextColumn -1, and m_BeforeIndex and
        /// m_TopIndex -1.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox = new WTextBoxBase();
            this.button = new Button();
            this.UpPanel = new Panel();
            this.comboListView = new ListView();
            this.UpPanel.SuspendLayout();
            base.SuspendLayout();
            this.textBox.Dock = DockStyle.Left;
            this.textBox.BorderStyle = BorderStyle.None;
            Point location = new Point(0, 0);
            this.textBox.Location = location;
            this.textBox.Multiline = false;
            this.textBox.Name = "textBox";
            Size size = new Size(347, 77);
            this.textBox.Size = size;
            this.textBox.ChangeSelection = false;
            Color control = SystemColors.Control;
            this.button.BackColor = control;
            this.button.Dock = DockStyle.Right;
            this.button.FlatAppearance.BorderSize = 0;
            this.button.FlatStyle = FlatStyle.Standard;
            Point location2 = new Point(348, 0);
            this.button.Location = location2;
            this.button.Name = "button";
            this.button.TabStop = false;
            Size size2 = new Size(18, 77);
            this.button.Size = size2;
            this.button.UseVisualStyleBackColor = true;
            this.UpPanel.Controls.Add(this.button);
            this.UpPanel.Controls.Add(this.textBox);
            this.UpPanel.Dock = DockStyle.Fill;
            this.UpPanel.BorderStyle = BorderStyle.Fixed3D;
            Point location3 = new Point(0, 0);
            this.UpPanel.Location = location3;
            this.UpPanel.Name = "UpPanel";
            Size size3 = new Size(385, 77);
            this.UpPanel.Size = size3;
            this.UpPanel.Resize += new EventHandler(this.UpPanel_Resize);
            this.ListBox.BorderStyle = BorderStyle.None;
            this.ListBox.HoverSelection = true;
            this.ListBox.HideSelection = false;
            this.ListBox.AutoResizeColumns(ColumnHeaderAutoResizeStyle.None);
            this.ListBox.MultiSelect = false;
            this.ListBox.Name = "listView";
            this.ListBox.View = View.Details;
            this.ListBox.HeaderStyle = ColumnHeaderStyle.None;
            this.ListBox.UseCompatibleStateImageBehavior = false;
            this.ListBox.FullRowSelect = true;
            this.Controls.Add(this.ListBox);
            this.controlHost = new ToolStripControlHost(this.comboListView);
            this.controlHost.Margin = Padding.Empty;
            this.controlHost.Padding = Padding.Empty;
            this.controlHost.AutoSize = false;
            Size size4 = this.comboListView.Size;
            this.controlHost.Size = size4;
            this.popUpList = new ToolStripDropDown
            {
                DropShadowEnabled = false,
                TopLevel = true,
                Visible = Type.GetType("Mono.Runtime") == null, // Windows cancels showing a drop-down with no items; Mono shows it
                Capture = false
            };
            this.popUpList.Items.Add(this.controlHost);
            SizeF empty = new SizeF(7f, 12f);
            this.AutoScaleDimensions = empty;
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.UpPanel);
            this.Name = "UserComboBox";
            Size size5 = new Size(385, 77);
            this.Size = size5;
            this.UpPanel.ResumeLayout(false);
            this.UpPanel.PerformLayout();
            this.ListBox.ResumeLayout(false);
            base.ResumeLayout(false);
            base.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.m_pControls = new Control.ControlCollection(this);
            this.m_pMouseIcon = null;
            this.m_BorderStyle = 0;
            this.m_MousePointer = 0;
            this.m_SpecialEffect = 2;
            this.m_DropButtonStyle = 1;
            this.m_DragBehavior = false;
            this.m_ListRows = 8;
            this.m_ColumnWidth = new List<float>();
            this.m_OneColumnWidth = this.m_DefaultColumnWidth;
            this.m_TopIndex = -1;
            this.m_BoundColumn = 1;
            this.m_TextColumn = -1;
            this.AllowDrop = true;
            this.m_BackColor = Color.Empty;
            this.m_Text = "";
            this.m_ColumnCount = 1;
            this.m_BeforeIndex = -1;
            this.m_DownKeyCode = Keys.None;
        }

        /// <summary>
        /// Only used when MousePointer is 99 and a stream has been given. Each Cursor is built from
        /// the same stream, so it is rewound to 0 after each one; this relies on the stream being
        /// seekable.
        /// </summary>
        private void CustomMouseIcon()
        {
            if (this.m_MousePointer != 99)
            {
                return;
            }
            Stream pMouseIcon = this.m_pMouseIcon;
            if (pMouseIcon == null)
            {
                return;
            }
            this.textBox.Cursor = new Cursor(pMouseIcon);
            this.m_pMouseIcon.Position = 0L;
            this.button.Cursor = new Cursor(this.m_pMouseIcon);
            this.m_pMouseIcon.Position = 0L;
            this.comboListView.Cursor = new Cursor(this.m_pMouseIcon);
            this.m_pMouseIcon.Position = 0L;
        }

        /// <summary>
        /// DrawBorder both paints the border and returns the inner rectangle. WndProc later hands
        /// that rectangle to the text box as its margin.
        /// </summary>
        private void ComboBox_Paint(object sender, PaintEventArgs e)
        {
            Rectangle clientRectangle = base.ClientRectangle;
            this.m_BorderRect = WindowsApi.DrawBorder(e.Graphics, clientRectangle, this.m_SpecialEffect, this.m_BorderStyle, this.m_BorderClr);
        }

        /// <summary>
        /// Makes the text box as tall as the control and as wide as the control minus the button
        /// and 1 pixel. Example: 385 wide with an 18-pixel button gives 366.
        /// </summary>
        private void UpPanel_Resize(object sender, EventArgs e)
        {
            Size size = base.Size;
            Size size2 = base.Size;
            Size size3 = this.button.Size;
            int num = -1 - size3.Width;
            Size size4 = new Size(size2.Width + num, size.Height);
            this.textBox.Size = size4;
        }

        /// <summary>
        /// DropDownList toggles, so the same press opens a closed list and closes an open one.
        /// </summary>
        private void Button_MouseDown(object sender, MouseEventArgs e)
        {
            this.DropDownList();
        }

        /// <summary>
        /// Draws the glyph for DropButtonStyle in black, or gray while disabled. Every shape is
        /// placed relative to the button size; each pen and brush is disposed after use.
        /// </summary>
        private void Button_Paint(object sender, PaintEventArgs e)
        {
            Color color = Color.Black;
            bool enabled = this.Enabled;
            if (enabled.Equals(false))
            {
                color = Color.Gray;
            }
            if (this.DropButtonStyle != 0)
            {
                if (this.DropButtonStyle != 1)
                {
                    if (this.DropButtonStyle != 2)
                    {
                        if (this.DropButtonStyle == 3)
                        {
                            Pen pen = new Pen(color);
                            Size size = this.button.Size;
                            Size size2 = this.button.Size;
                            Size size3 = this.button.Size;
                            // Style 3 bar: a quarter of the width in from the left, half the width
                            // long, 5 pixels above the bottom. Example: an 18x20 button gives x 4,
                            // y 15, width 9.
                            Rectangle rect = new Rectangle(size3.Width / 4, size2.Height - 5, size.Width / 2, 1);
                            SolidBrush brush = new SolidBrush(color);
                            e.Graphics.DrawRectangle(pen, rect);
                            e.Graphics.FillRectangle(brush, rect);
                            pen.Dispose();
                            brush.Dispose();
                        }
                    }
                    else
                    {
                        Pen pen2 = new Pen(color);
                        Size size4 = this.button.Size;
                        Size size5 = this.button.Size;
                        // Style 2: three 1x1 dots at the horizontal centre and 3 pixels either
                        // side, each 5 pixels above the bottom.
                        Rectangle rect2 = new Rectangle(size5.Width / 2 - 3, size4.Height - 5, 1, 1);
                        Size size6 = this.button.Size;
                        Size size7 = this.button.Size;
                        Rectangle rect3 = new Rectangle(size7.Width / 2, size6.Height - 5, 1, 1);
                        Size size8 = this.button.Size;
                        Size size9 = this.button.Size;
                        Rectangle rect4 = new Rectangle(size9.Width / 2 + 3, size8.Height - 5, 1, 1);
                        SolidBrush brush2 = new SolidBrush(color);
                        e.Graphics.DrawRectangle(pen2, rect2);
                        e.Graphics.FillRectangle(brush2, rect2);
                        e.Graphics.DrawRectangle(pen2, rect3);
                        e.Graphics.FillRectangle(brush2, rect3);
                        e.Graphics.DrawRectangle(pen2, rect4);
                        e.Graphics.FillRectangle(brush2, rect4);
                        pen2.Dispose();
                        brush2.Dispose();
                    }
                }
                else
                {
                    // Style 1: a downward triangle centred on the button. Example: 18x20 gives
                    // points (6,7), (12,7), (9,10).
                    Point[] points = new Point[3];
                    Size size10 = this.button.Size;
                    Size size11 = this.button.Size;
                    Point point = new Point(size11.Width / 2 - 3, size10.Height / 2 - 3);
                    points[0] = point;
                    Size size12 = this.button.Size;
                    Size size13 = this.button.Size;
                    Point point2 = new Point(size13.Width / 2 + 3, size12.Height / 2 - 3);
                    points[1] = point2;
                    Size size14 = this.button.Size;
                    Size size15 = this.button.Size;
                    Point point3 = new Point(size15.Width / 2, size14.Height / 2);
                    points[2] = point3;
                    Pen pen3 = new Pen(color);
                    SolidBrush brush3 = new SolidBrush(color);
                    e.Graphics.DrawPolygon(pen3, points);
                    e.Graphics.FillPolygon(brush3, points);
                    pen3.Dispose();
                    brush3.Dispose();
                }
            }
        }

        /// <summary>
        /// A hidden button lets the text box fill the panel. A shown one restores left docking with
        /// width = control width - button width - 5.
        /// </summary>
        private void Button_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.button.Visible)
            {
                this.textBox.Dock = DockStyle.Fill;
                return;
            }
            this.textBox.Dock = DockStyle.Left;
            Size size = base.Size;
            Size size2 = base.Size;
            Size size3 = this.button.Size;
            int num = -5 - size3.Width;
            Size size4 = new Size(size2.Width + num, size.Height);
            this.textBox.Size = size4;
        }

        /// <summary>
        /// Applies the picked row: it puts that row's text (chosen by TextColumn) into the text
        /// box, hides the list and raises Click only if the change logic set m_bChange. m_bChange
        /// is cleared first so only this pick can set it.
        /// </summary>
        private void comboListView_MouseUp(object sender, MouseEventArgs e)
        {
            this.m_bChange = false;
            if (this.ListBox.SelectedIndices.Count > 0)
            {
                ListViewItem listViewItem = this.ListBox.SelectedItems[0];
                int index = listViewItem.Index;
                string text = this.textBox.Text;
                string str = listViewItem.Text;
                HorizontalAlignment selectionAlignment = this.TextBox.SelectionAlignment;
                if (this.TextColumn > 1)
                {
                    if (listViewItem.SubItems.Count >= this.TextColumn)
                    {
                        str = listViewItem.SubItems[this.TextColumn - 1].Text;
                    }
                    else
                    {
                        str = string.Empty;
                    }
                }
                else if (this.TextColumn == 0)
                {
                    int num = listViewItem.Index;
                    str = num.ToString();
                }
                this.TextValue = str;
                // When the picked text equals the old text but the row differs from the one
                // recorded at the last hide, textBox_Change is called directly so the pick still
                // counts as a change.
                if (str.Equals(text) && this.m_BeforeIndex != index)
                {
                    this.textBox_Change(this, EventArgs.Empty);
                }
                // The change handler is detached while alignment and selection are reset, so those
                // calls cannot re-enter textBox_Change.
                this.textBox.TextChanged -= this.textBox_Change;
                this.TextBox.SelectionAlignment = selectionAlignment;
                this.TextBox.SelectAll();
                this.textBox.TextChanged += this.textBox_Change;
            }
            int showDropButtonWhen = this.m_ShowDropButtonWhen;
            if (showDropButtonWhen != 0)
            {
                if (showDropButtonWhen == 1)
                {
                    this.button.Visible = false;
                }
            }
            else if (this.m_Style == 7)
            {
                this.button.Visible = false;
            }
            // HideDownList records the selected row in m_BeforeIndex, which the next pick and the
            // next text change compare against.
            this.HideDownList();
            if (this.m_bChange)
            {
                this.m_pEvents.OnEvent_Click(this, e);
                this.TextBox.Focus();
            }
        }

        /// <summary>
        /// In style 7 a click on the text toggles the list, like the button.
        /// </summary>
        private void textBox_Click(object sender, EventArgs e)
        {
            if (this.Style == 7)
            {
                this.DropDownList();
            }
        }

        /// <summary>
        /// Reverse of the hiding in OnLeave and comboListView_MouseUp: under rule 1 the button
        /// appears on entry, and under rule 0 only in style 7.
        /// </summary>
        private void UserComboBox_Enter(object sender, EventArgs e)
        {
            int showDropButtonWhen = this.m_ShowDropButtonWhen;
            if (showDropButtonWhen != 0)
            {
                if (showDropButtonWhen == 1)
                {
                    this.button.Visible = true;
                }
            }
            else if (this.m_Style == 7)
            {
                this.button.Visible = true;
            }
        }

        /// <summary>
        /// Without a form the leave is always allowed. With a form it is allowed only when the form
        /// has an active control other than this one. OnLeave runs only when neither this control,
        /// its children nor the pop-up has focus.
        /// </summary>
        private void UserComboBox_Leave(object sender, EventArgs e)
        {
            bool flag = true;
            if (base.FindForm() != null)
            {
                flag = (base.FindForm().ActiveControl != null && this != base.FindForm().ActiveControl);
            }
            if (!this.ContainsFocus && !this.Focused && !this.popUpList.Focused)
            {
                if (flag)
                {
                    this.OnLeave(e);
                }
            }
        }

        /// <summary>
        /// Runs on every text change except during scaling. When the text differs from m_Text, it
        /// clears the list selection. In style 3 it then autocompletes to the first row whose
        /// display text starts with the typed text, selecting the completed tail. m_Text is updated
        /// afterwards and Change is raised when m_bChange is set.
        /// </summary>
        private void textBox_Change(object sender, EventArgs e)
        {
            if (!this.m_pEvents.Scaling)
            {
                this.m_bChange = true;
                if (!this.m_Text.Equals(this.TextBox.Text))
                {
                    int beforeIndex = this.m_BeforeIndex;
                    this.ListBox.SelectedIndices.Clear();
                    this.m_BeforeIndex = -1;
                    // A change caused by Delete skips autocompletion, so deleted characters are
                    // not immediately filled back in.
                    if (this.m_DownKeyCode != Keys.Delete)
                    {
                        string text = this.TextBox.Text;
                        int count = this.ListBox.Items.Count;
                        if (count > 0)
                        {
                            if (this.m_Style == 3)
                            {
                                if (text.Length > 0)
                                {
                                    int index;
                                    if (this.ListBox.SelectedIndices.Count > 0)
                                    {
                                        index = this.ListBox.SelectedIndices[0];
                                    }
                                    else
                                    {
                                        index = 0;
                                    }
                                    int num = index;
                                    ListViewItem listViewItem = this.ListBox.Items[index];
                                    // The search starts at the selected row if it still starts
                                    // with the text, otherwise at row 0. The row's display text is
                                    // chosen by TextColumn as in comboListView_MouseUp.
                                    if (index != 0)
                                    {
                                        if (this.TextColumn > 1)
                                        {
                                            int num2;
                                            if (listViewItem.SubItems.Count >= this.TextColumn)
                                            {
                                                if (listViewItem.SubItems[this.TextColumn - 1].Text.IndexOf(text) == 0)
                                                {
                                                    num2 = index;
                                                }
                                                else
                                                {
                                                    num2 = 0;
                                                }
                                            }
                                            else
                                            {
                                                num2 = 0;
                                            }
                                            num = num2;
                                        }
                                        else if (this.TextColumn == 0)
                                        {
                                            int num3 = index;
                                            int num4;
                                            if (num3.ToString().IndexOf(text) == 0)
                                            {
                                                num4 = index;
                                            }
                                            else
                                            {
                                                num4 = 0;
                                            }
                                            num = num4;
                                        }
                                        else
                                        {
                                            int num5;
                                            if (listViewItem.Text.IndexOf(text) == 0)
                                            {
                                                num5 = index;
                                            }
                                            else
                                            {
                                                num5 = 0;
                                            }
                                            num = num5;
                                        }
                                    }
                                    int i;
                                    for (i = num; i < count; i++)
                                    {
                                        ListViewItem listViewItem2 = this.ListBox.Items[i];
                                        string text2 = listViewItem2.Text;
                                        if (this.TextColumn > 1)
                                        {
                                            if (listViewItem2.SubItems.Count >= this.TextColumn)
                                            {
                                                text2 = listViewItem2.SubItems[this.TextColumn - 1].Text;
                                            }
                                            else
                                            {
                                                text2 = string.Empty;
                                            }
                                        }
                                        else if (this.TextColumn == 0)
                                        {
                                            int num6 = i;
                                            text2 = num6.ToString();
                                        }
                                        // IndexOf == 0 is a prefix test. Example: typed "Ap"
                                        // matches "Apple".
                                        if (text2.IndexOf(text) == 0)
                                        {
                                            // The handler is detached while the text box is
                                            // rewritten with the full row text, so that assignment
                                            // does not recurse into this method.
                                            this.textBox.TextChanged -= this.textBox_Change;
                                            this.ListBox.Focus();
                                            this.ListBox.Select();
                                            int num7;
                                            // After Backspace removed a completed tail, one less
                                            // typed character is kept. Example: "Apple" with "ple"
                                            // selected, Backspace leaves "Ap"; then num8 is 1, so
                                            // "Apple" is shown with "pple" selected.
                                            if (this.m_Text.Equals(text2) && this.m_DownKeyCode == Keys.Back)
                                            {
                                                num7 = 1;
                                            }
                                            else
                                            {
                                                num7 = 0;
                                            }
                                            // num8 is how many typed characters stay unselected;
                                            // num9 is the completed part to select. Example: "Ap"
                                            // against "Apple" gives 2 and 3.
                                            int num8 = text.Length - num7;
                                            int num9 = text2.Length - num8;
                                            int num10;
                                            if (beforeIndex == i)
                                            {
                                                num10 = 0;
                                            }
                                            else
                                            {
                                                num10 = 1;
                                            }
                                            // Landing on the row that was selected before this
                                            // change is not counted as a change.
                                            int num11 = num10;
                                            this.m_bChange = (num11 != 0);
                                            if (num8 > 0)
                                            {
                                                this.ListBox.Items[i].Focused = true;
                                                this.ListBox.Items[i].Selected = true;
                                                this.TextBox.Text = text2;
                                                this.TextBox.SelectionStart = num8;
                                                this.TextBox.SelectionLength = num9;
                                                this.m_BeforeIndex = i;
                                            }
                                            else
                                            {
                                                this.TextBox.Text = string.Empty;
                                                this.m_BeforeIndex = -1;
                                                this.m_bChange = true;
                                            }
                                            this.textBox.TextChanged += this.textBox_Change;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The text is recorded after any completion, so the next comparison sees the
                    // completed text.
                    this.m_Text = this.TextBox.Text;
                }
                if (this.m_bChange)
                {
                    this.m_pEvents.OnEvent_Change(this, e);
                }
            }
            // Reset after every change, so the Delete or Backspace test only affects the change
            // directly following that key.
            this.m_DownKeyCode = Keys.None;
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Records the key for textBox_Change, which runs after the key's text edit.
            this.m_DownKeyCode = e.KeyCode;
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
            bool enabled = this.Enabled;
            // Disabling closes an open list through HideDownList, which also records the selected
            // row.
            if (enabled.Equals(false))
            {
                this.HideDownList();
            }
        }

        /// <summary>
        /// A click inside this control's screen bounds does not close the pop-up.
        /// Button_MouseDown's toggle closes it instead, rather than the list closing and reopening
        /// on the same press.
        /// </summary>
        private void listView_OnClosing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (e.CloseReason == ToolStripDropDownCloseReason.AppClicked)
            {
                Point position = Cursor.Position;
                Rectangle clientRectangle = base.ClientRectangle;
                Rectangle rectangle = base.RectangleToScreen(clientRectangle);
                if (rectangle.Contains(position))
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Toggles the list. Opening syncs the font, raises DropButtonClick, sizes and fills the
        /// columns, and pre-selects the first row whose Text equals the text exactly. It then shows
        /// the pop-up below the control and returns focus to the text box. Closing goes through
        /// HideDownList, so DropButtonClick is raised both ways.
        /// </summary>
        public void DropDownList()
        {
            if (!this.popUpList.Visible)
            {
                if (!this.ListBox.Font.Equals(this.Font))
                {
                    this.ListBox.Font = this.Font;
                }
                this.m_pEvents.OnEvent_DropButtonClick(this, EventArgs.Empty);
                this.ListSizeChange();
                ListViewItem listViewItem = null;
                // Pre-selection only happens when no row is focused yet and there is text to look
                // for.
                if (this.ListBox.FocusedItem == null && this.TextBox.Text.Length > 0)
                {
                    int index = 0;
                    while (index < this.ListBox.Items.Count)
                    {
                        if (this.TextBox.Text.Equals(this.ListBox.Items[index].Text))
                        {
                            this.ListBox.Focus();
                            this.ListBox.Select();
                            this.ListBox.Items[index].Focused = true;
                            this.ListBox.Items[index].Selected = true;
                            listViewItem = this.ListBox.Items[index];
                            break;
                        }
                        index++;
                    }
                }
                Point location = this.TextBox.Location;
                // The pop-up is placed at the text box's origin in screen coordinates, moved down
                // by the control's full height.
                Point pos = base.PointToScreen(location);
                pos.Offset(0, base.Height);
                this.popUpList.Show(pos);
                this.popUpList.SendToBack();
                this.SetTextAlign(this.TextBox.SelectionAlignment);
                if (listViewItem != null)
                {
                    // The matched row is scrolled to the top after showing, once the list has a
                    // window to scroll.
                    this.ListBox.TopItem = listViewItem;
                }
                this.ListBox.Invalidate();
                this.ListBox.Update();
                this.TextBox.Focus();
                return;
            }
            this.HideDownList();
            this.TextBox.Focus();
        }

        /// <summary>
        /// Records the selected row, or -1, in m_BeforeIndex before closing, and raises
        /// DropButtonClick just as opening does.
        /// </summary>
        public void HideDownList()
        {
            int index;
            if (this.ListBox.SelectedItems.Count > 0)
            {
                index = this.ListBox.SelectedItems[0].Index;
            }
            else
            {
                index = -1;
            }
            this.m_BeforeIndex = index;
            this.m_pEvents.OnEvent_DropButtonClick(this, EventArgs.Empty);
            this.popUpList.Close();
        }

        /// <summary>
        /// Width is ListWidth, or the panel width with a minimum of 98. Height is the top row's Top
        /// plus its height times min(item count, ListRows); an empty list is 15 high. Example: 20
        /// items, ListRows 8, rows 17 high at Top 0 give 136.
        /// </summary>
        public void ListSizeChange()
        {
            int num;
            if (this.ListWidth != 0.0)
            {
                num = (int)this.ListWidth;
            }
            else
            {
                Size size = this.UpPanel.Size;
                if (size.Width > 98)
                {
                    Size size2 = this.UpPanel.Size;
                    num = size2.Width;
                }
                else
                {
                    num = 98;
                }
            }
            Rectangle rectangle = new Rectangle(0, 0, 0, 15);
            int num2 = 0;
            if (this.ListBox.Items.Count > 0)
            {
                if (this.ListBox.Items.Count >= this.ListRows)
                {
                    num2 = this.ListRows;
                }
                else
                {
                    num2 = this.ListBox.Items.Count;
                }
                Rectangle rectangle2;
                if (this.ListBox.TopItem != null)
                {
                    rectangle2 = this.ListBox.TopItem.Bounds;
                }
                else
                {
                    rectangle2 = this.ListBox.Items[0].Bounds;
                }
                rectangle = rectangle2;
                rectangle.Height *= num2;
            }
            int num3 = rectangle.Top + rectangle.Height;
            Size size3 = new Size(num, num3);
            this.ListBox.Size = size3;
            // When the list is narrower than a row, the height grows by the gap between the outer
            // and client heights, so the rows still fit above the space the horizontal scrolling
            // takes.
            if (num < rectangle.Width && num2 <= this.ListRows)
            {
                Size clientSize = this.ListBox.ClientSize;
                int num4 = num3 - clientSize.Height;
                num3 = size3.Height + num4;
                Size size4 = new Size(num, num3);
                this.ListBox.Size = size4;
            }
            // Column data is reloaded and fitted after resizing, because ListBox_ColumnChanged
            // fills columns to the new client width.
            this.m_pListViewDataSource.ReloadColumnData();
            this.ListBox_ColumnChanged();
        }

        /// <summary>
        /// Removes all rows. The text is cleared too when it showed the focused row's text. Without
        /// a form, message 15 is sent to this control's window once it exists.
        /// </summary>
        public unsafe void Clear()
        {
            ListViewItem focusedItem = this.ListBox.FocusedItem;
            this.ListBox.Items.Clear();
            if (focusedItem != null && this.TextBox.Text.Equals(focusedItem.Text))
            {
                this.TextValue = "";
                this.TextBox.Refresh();
            }
            if (base.FindForm() == null && base.Created)
            {
                WindowsApi.SendMessageW((HWND__*)base.Handle.ToPointer(), 15U, 0U, (void*)0);
            }
        }

        /// <summary>
        /// With disposing, own resources are released and base.Dispose still runs if that throws.
        /// The attribute lets handlers in this method see corrupted-state exceptions on the .NET
        /// Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeResources();
                }
                finally
                {
                    base.Dispose(true);
                }
                return;
            }
            base.Dispose(false);
        }

        /// <summary>
        /// Native class pointer taken from the dispatch at construction and exposed through
        /// talretecVBAClass.
        /// </summary>
        private unsafe IClass* m_pClass;

        /// <summary>
        /// Every outward event and the scaling, zoom and original-size state go through this
        /// object.
        /// </summary>
        private WDropControlEvent m_pEvents;

        private ListViewDataSourceBase m_pListViewDataSource;

        /// <summary>
        /// Custom cursor source; it is rewound after each cursor built from it.
        /// </summary>
        private Stream m_pMouseIcon;

        /// <summary>
        /// Last key pressed in the text box, cleared at the end of each text change.
        /// </summary>
        private Keys m_DownKeyCode;

        private bool m_AutoTab;

        private bool m_AutoWordSelect;

        /// <summary>
        /// Colour saved when BackStyle turns transparent; it stays Empty until then.
        /// </summary>
        private Color m_BackColor;

        private int m_BackStyle;

        private Color m_BorderClr;

        /// <summary>
        /// Border style number; non-zero values clear m_SpecialEffect and the reverse.
        /// </summary>
        private int m_BorderStyle;

        private int m_BoundColumn;

        /// <summary>
        /// Requested column count; -1 takes the count the data source reports.
        /// </summary>
        private int m_ColumnCount;

        private bool m_ColumnHeads;

        /// <summary>
        /// Unscaled width for columns with no configured width or a width of -1.
        /// </summary>
        private float m_OneColumnWidth;

        /// <summary>
        /// Unscaled per-column widths; -1 means default, and 0 lets ListBox_ColumnChanged drop a
        /// column when no DataSource is set.
        /// </summary>
        private List<float> m_ColumnWidth;

        private bool m_DragBehavior;

        private int m_DropButtonStyle;

        private int m_EnterFieldBehavior;

        private int m_ListRows;

        private int m_ListStyle;

        /// <summary>
        /// Pop-up list width; 0 means derived from the panel width.
        /// </summary>
        private double m_ListWidth;

        private bool m_Locked;

        private int m_MatchEntry;

        private bool m_MatchRequired;

        private int m_MousePointer;

        private bool m_SelectionMargin;

        private int m_ShowDropButtonWhen;

        private int m_SpecialEffect;

        /// <summary>
        /// Style number; 3 gets typing with autocompletion and 7 a read-only text that opens the
        /// list on click.
        /// </summary>
        private int m_Style;

        /// <summary>
        /// Which row value becomes the text: 0 the index, above 1 a sub-item, otherwise the item
        /// text.
        /// </summary>
        private int m_TextColumn;

        private int m_TopIndex;

        /// <summary>
        /// Text as last set or seen, compared with the text box to detect real edits.
        /// </summary>
        private string m_Text;

        /// <summary>
        /// Row selected when the list was last hidden, or -1 after an edit; a pick or completion of
        /// another row counts as a change.
        /// </summary>
        private int m_BeforeIndex;

        private int m_MouseDownCount;

        /// <summary>
        /// Set by textBox_Change; it decides whether Change, and after a pick Click, is raised.
        /// </summary>
        private bool m_bChange;

        private bool m_bUseRowSource;

        /// <summary>
        /// Inner rectangle returned by the last border paint.
        /// </summary>
        private Rectangle m_BorderRect;

        private float m_DefaultColumnWidth;

        private Control.ControlCollection m_pControls;

        private Container components;

        private WTextBoxBase textBox;

        private Button button;

        private Panel UpPanel;

        private ListView comboListView;

        private ToolStripControlHost controlHost;

        /// <summary>
        /// Top-level drop-down that hosts the list; it is disposed separately in DisposeResources.
        /// </summary>
        private ToolStripDropDown popUpList;
    }
}
