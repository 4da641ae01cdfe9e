/*
 * Renders one Context's records as an editable grid. TableView supplies the field list,
 * BuildColumns turns those fields into ColumnCell or MergedColumnCell columns, and UpdateRow fills
 * each TreeRecordRow's FieldCells from its record. ApplySettings rebuilds row heights, columns and
 * row count. RefreshView re-targets related contexts and recomputes highlights, then
 * OnContextRefreshed runs ApplySettings again. Cell edits pass through CommitCellEdit and
 * ApplyCellValue into the record and the undo service, while sorting and filtering change the
 * context's bindings and conditions and then regenerate its data. Extended contexts get one column
 * group per axis record, and their Gantt bars are painted and hit-tested through OverlayHandler.
 */
using TalroRix.Contexer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    /// <summary>
    /// Grid view for a single Context. As a record-affect listener it follows selection and refresh
    /// changes raised elsewhere, and as an IUiInvoker it runs actions on the main form's thread.
    /// </summary>
    internal class TableChartView : GridBase, IRecordAffectListener, IAffectTarget, IUiInvoker
    {
        /// <summary>
        /// Clipboard and drag format named after the full name of the ContextData type. StartDrag
        /// packs a record under this name, and OnDragDrop, OnDragEnter and UpdateDragEffect read it
        /// back by the same name, so all four must use this one instance.
        /// </summary>
        internal static readonly DataFormats.Format RecordDataFormat = DataFormats.GetFormat(
           typeof(ContextData).FullName);
        /// <summary>
        /// Header colours that BuildColumns gives to timeline axis columns. Holiday columns get
        /// this back colour with red text.
        /// </summary>
        private static readonly Color HolidayBackColor = Color.Bisque;
        /// <summary>
        /// Back colour for the period-marked timeline column, paired with dark green text in
        /// BuildColumns.
        /// </summary>
        private static readonly Color PeriodBackColor = Color.Honeydew;

        #region 予約変数

        /// <summary>
        /// Expansion state given to tree nodes that UpdateRow sees for the first time. The
        /// toggle-all item flips it, and the top menu reads it to choose between expand and
        /// collapse wording.
        /// </summary>
        private bool treeExpanded = true;
        /// <summary>
        /// Pool of ColumnCell objects, one for each entry of tableView.FieldList at the same index.
        /// BuildColumns grows or trims the pool to the field count and reuses existing cells, so
        /// their editor controls carry over between rebuilds.
        /// </summary>
        private readonly List<ColumnCell> columnCells = new List<ColumnCell>();
        /// <summary>
        /// Maps a record's view index to the properties whose highlighting conditions match that
        /// record. BuildHighlights rebuilds it on each UpdateTargets, and UpdateCell reads it to
        /// set IsHighlighted.
        /// </summary>
        private readonly Dictionary<int, HighlightInfo> highlights = new Dictionary<int, HighlightInfo>();
        /// <summary>
        /// One ComboItemList per property, created on first request and then reused. GetComboItems
        /// refreshes its Items from the enumeration on every call.
        /// </summary>
        private readonly Dictionary<Context.Property, ComboItemList> comboItems = new Dictionary<Context.Property, ComboItemList>();
        /// <summary>
        /// 折りたたみ状態キャッシュ用ハッシュ
        /// </summary>
        private Dictionary<object, TreeNodeState> treeStates;

        /// <summary>
        /// Field under the column cursor, or null when no column is selected. It is kept in step
        /// with the base grid's column selection through CurrentFieldData and SelectedColumnIndex.
        /// </summary>
        private FieldData currentField;
        private readonly MainForm mainForm;
        private readonly MainFormService mainFormService;
        private AddinView addinView;
        private Context context;
        /// <summary>
        /// Extension info of the context, or null when the context is not extended.
        /// OnContextRefreshed reads it again on every refresh, so it follows changes to the
        /// context's extension state.
        /// </summary>
        private Context.ExtendClass extendInfo;
        /// <summary>
        /// Field layout derived from the context: field list, header line count, cell lines, row
        /// count and tree flags.
        /// </summary>
        private TableView tableView;
        private Project project;
        /// <summary>
        /// Dialog reused by AddFilterFromCell when no record is active and a filter value has to be
        /// typed in.
        /// </summary>
        private FilterValueDialog filterDialog;
        /// <summary>
        /// Context.ViewVersion as last seen by RebuildIfVersionChanged. Any other value there
        /// triggers a field rebuild.
        /// </summary>
        private uint viewVersion;

        #endregion

        #region コンポーネント

        private IContainer components;
        private ContextMenuStrip titleMenuStrip;
        private ContextMenuStrip topMenuStrip;
        private ContextMenuStrip rowMenuStrip;
        private ContextMenuStrip columnMenuStrip;
        private ContextMenuStrip cellMenuStrip;
        private ToolStripMenuItem rowInsertRecordMenuItem;
        private ToolStripMenuItem topInsertRecordMenuItem;
        private ToolStripMenuItem rowDuplicateRecordMenuItem;
        private ToolStripMenuItem rowDeleteRecordMenuItem;
        private ToolStripMenuItem colSortAscendingMenuItem;
        private ToolStripMenuItem colSortDescendingMenuItem;
        private ToolStripMenuItem cellFilterRecordMenuItem;
        private ToolStripMenuItem colFilterMenuItem;
        private ToolStripMenuItem colGroupRecordsMenuItem;
        private ToolStripMenuItem colCancelFilterMenuItem;
        private ToolStripMenuItem colHideColumnMenuItem;
        private ToolStripMenuItem colAddPropertyMenuItem;
        private ToolStripMenuItem colRemovePropertyMenuItem;
        private ToolStripMenuItem colPropertySettingsMenuItem;
        private ToolStripMenuItem cellSelectFileMenuItem;
        private ToolStripMenuItem cellSelectFolderMenuItem;
        private ToolStripMenuItem cellCopyMenuItem;
        private ToolStripMenuItem cellPasteMenuItem;
        private ToolStripMenuItem cellClearValueMenuItem;
        private ToolStripMenuItem colSetWidthMenuItem;
        private ToolStripMenuItem cellOpenMenuItem;
        private ToolStripMenuItem cellEditContentMenuItem;
        private ToolStripSeparator cellSplitter2MenuItem;
        private ToolStripSeparator cellSplitter3MenuItem;
        private ToolStripSeparator colSpliterMenuItem1;
        private ToolStripMenuItem titleAddPropertyMenuItem;
        private ToolStripMenuItem topPasteMenuItem;
        private ToolStripMenuItem rowPasteMenuItem;
        private ToolStripMenuItem topColumnAutoSizeMenuItem;
        private ToolStripMenuItem colSetAllWidthMenuItem;
        private ToolStripMenuItem colEditPropertyDisplayNameMenuItem;
        private ToolStripMenuItem cellSaveAsMenuItem;
        private ToolStripSeparator colSpliterMenuItem2;
        private ToolStripMenuItem rowCopyMenuItem;
        private ToolStripSeparator colSplitter2;
        private ToolStripMenuItem colShowGuidMenuItem;
        private ToolTip toolTip;
        private ToolStripMenuItem colEnumMenuItem;
        private ToolStripMenuItem rowSetHeightMenuItem;
        private ToolStripMenuItem cellShowDeclearMenuItem;
        private ToolStripMenuItem cellAddItemMenuItem;
        private ToolStripMenuItem cellRemoveItemMenuItem;
        private ToolStripMenuItem cellSelectAllMenuItem;
        private ToolStripSeparator cellSplitter1MenuItem;
        private ToolStripMenuItem cellUnSelectAllMenuItem;
        private ToolStripMenuItem topGoCurrentMenuItem;
        private ToolStripMenuItem rowTreeExpandMenuItem;
        private ToolStripMenuItem colJoinLeftMenuItem;
        private ToolStripMenuItem colDisjoinRightMenuItem;
        private ToolStripMenuItem cellTreeExpandMenuItem;
        private ToolStripMenuItem topToggleAllTreeMenuItem;
        private ToolStripSeparator colSpliterMenuItem3;
        private ToolStripMenuItem colMergeSpanMenuItem;
        private ToolStripMenuItem topSetHeightMenuItem;

        /// <summary>
        /// Creates the five context menus (top, row, column, cell and title) and the tooltip, loads
        /// texts and layout from the class resources, and wires each item's Click handler and each
        /// strip's Opening handler. Several items share a handler: the three paste items all use
        /// PasteMenuItem_Click, the insert items share one handler, and both width items use
        /// SetWidthMenuItem_Click, which tells them apart by the sender.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(TableChartView));
            topMenuStrip = new ContextMenuStrip(components);
            topToggleAllTreeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            topInsertRecordMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            topPasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            topGoCurrentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            topColumnAutoSizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            topSetHeightMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            rowMenuStrip = new ContextMenuStrip(components);
            rowTreeExpandMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            rowInsertRecordMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            rowDuplicateRecordMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            rowDeleteRecordMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            rowPasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            rowCopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            rowSetHeightMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            columnMenuStrip = new ContextMenuStrip(components);
            colSortAscendingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colSortDescendingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colGroupRecordsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colFilterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colCancelFilterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colSpliterMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            colSetWidthMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colSetAllWidthMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colEditPropertyDisplayNameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colEnumMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colSpliterMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            colAddPropertyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colPropertySettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colRemovePropertyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colHideColumnMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colSplitter2 = new System.Windows.Forms.ToolStripSeparator();
            colShowGuidMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colSpliterMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            colMergeSpanMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colJoinLeftMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            colDisjoinRightMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellMenuStrip = new ContextMenuStrip(components);
            cellSelectFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellSelectFolderMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellEditContentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellOpenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellSaveAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellSplitter1MenuItem = new System.Windows.Forms.ToolStripSeparator();
            cellAddItemMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellRemoveItemMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellSelectAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellUnSelectAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellSplitter2MenuItem = new System.Windows.Forms.ToolStripSeparator();
            cellTreeExpandMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellClearValueMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellCopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellPasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellSplitter3MenuItem = new System.Windows.Forms.ToolStripSeparator();
            cellFilterRecordMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cellShowDeclearMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            titleMenuStrip = new ContextMenuStrip(components);
            titleAddPropertyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolTip = new System.Windows.Forms.ToolTip(components);
            topMenuStrip.SuspendLayout();
            rowMenuStrip.SuspendLayout();
            columnMenuStrip.SuspendLayout();
            cellMenuStrip.SuspendLayout();
            titleMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            topMenuStrip.ImageScalingSize = new Size(24, 24);
            topMenuStrip.Items.AddRange(new ToolStripItem[] { topToggleAllTreeMenuItem, topInsertRecordMenuItem, topPasteMenuItem, topGoCurrentMenuItem, topColumnAutoSizeMenuItem, topSetHeightMenuItem });
            topMenuStrip.Name = "contextMenuStrip1";
            resources.ApplyResources(topMenuStrip, "TopMenuStrip");
            topMenuStrip.Opening += TopMenuStrip_Opening;
            // 
            // TopToggleAllTreeMenuItem
            // 
            topToggleAllTreeMenuItem.Name = "TopToggleAllTreeMenuItem";
            resources.ApplyResources(topToggleAllTreeMenuItem, "TopToggleAllTreeMenuItem");
            topToggleAllTreeMenuItem.Click += TopToggleAllTreeMenuItem_Click;
            // 
            // TopInsertRecordMenuItem
            // 
            topInsertRecordMenuItem.Image = Properties.Resources.NewConstant;
            topInsertRecordMenuItem.Name = "TopInsertRecordMenuItem";
            resources.ApplyResources(topInsertRecordMenuItem, "TopInsertRecordMenuItem");
            topInsertRecordMenuItem.Click += InsertRecordMenuItem_Click;
            // 
            // TopPasteMenuItem
            // 
            topPasteMenuItem.Image = Properties.Resources.Paste;
            topPasteMenuItem.Name = "TopPasteMenuItem";
            resources.ApplyResources(topPasteMenuItem, "TopPasteMenuItem");
            topPasteMenuItem.Click += PasteMenuItem_Click;
            // 
            // TopGoCurrentMenuItem
            // 
            topGoCurrentMenuItem.Name = "TopGoCurrentMenuItem";
            resources.ApplyResources(topGoCurrentMenuItem, "TopGoCurrentMenuItem");
            topGoCurrentMenuItem.Click += TopGoCurrentMenuItem_Click;
            // 
            // TopColumnAutoSizeMenuItem
            // 
            topColumnAutoSizeMenuItem.Name = "TopColumnAutoSizeMenuItem";
            resources.ApplyResources(topColumnAutoSizeMenuItem, "TopColumnAutoSizeMenuItem");
            topColumnAutoSizeMenuItem.Click += TopColumnAutoSizeMenuItem_Click;
            // 
            // TopSetHeightMenuItem
            // 
            topSetHeightMenuItem.Name = "TopSetHeightMenuItem";
            resources.ApplyResources(topSetHeightMenuItem, "TopSetHeightMenuItem");
            topSetHeightMenuItem.Click += SetHeightMenuItem_Click;
            // 
            // contextMenuStrip2
            // 
            rowMenuStrip.ImageScalingSize = new Size(24, 24);
            rowMenuStrip.Items.AddRange(new ToolStripItem[] { rowTreeExpandMenuItem, rowInsertRecordMenuItem, rowDuplicateRecordMenuItem, rowDeleteRecordMenuItem, rowPasteMenuItem, rowCopyMenuItem, rowSetHeightMenuItem });
            rowMenuStrip.Name = "contextMenuStrip2";
            resources.ApplyResources(rowMenuStrip, "RowMenuStrip");
            rowMenuStrip.Opening += RowMenuStrip_Opening;
            // 
            // RowTreeExpandMenuItem
            // 
            rowTreeExpandMenuItem.Name = "RowTreeExpandMenuItem";
            resources.ApplyResources(rowTreeExpandMenuItem, "RowTreeExpandMenuItem");
            rowTreeExpandMenuItem.Click += RowTreeExpandMenuItem_Click;
            // 
            // RowInsertRecordMenuItem
            // 
            rowInsertRecordMenuItem.Image = Properties.Resources.NewConstant;
            rowInsertRecordMenuItem.Name = "RowInsertRecordMenuItem";
            resources.ApplyResources(rowInsertRecordMenuItem, "RowInsertRecordMenuItem");
            rowInsertRecordMenuItem.Click += InsertRecordMenuItem_Click;
            // 
            // RowDuplicateRecordMenuItem
            // 
            rowDuplicateRecordMenuItem.Image = Properties.Resources.Copy;
            rowDuplicateRecordMenuItem.Name = "RowDuplicateRecordMenuItem";
            resources.ApplyResources(rowDuplicateRecordMenuItem, "RowDuplicateRecordMenuItem");
            rowDuplicateRecordMenuItem.Click += RowDuplicateRecordMenuItem_Click;
            // 
            // RowDeleteRecordMenuItem
            // 
            resources.ApplyResources(rowDeleteRecordMenuItem, "RowDeleteRecordMenuItem");
            rowDeleteRecordMenuItem.Name = "RowDeleteRecordMenuItem";
            rowDeleteRecordMenuItem.Click += RowDeleteRecordMenuItem_Click;
            // 
            // RowPasteMenuItem
            // 
            rowPasteMenuItem.Image = Properties.Resources.Paste;
            rowPasteMenuItem.Name = "RowPasteMenuItem";
            resources.ApplyResources(rowPasteMenuItem, "RowPasteMenuItem");
            rowPasteMenuItem.Click += PasteMenuItem_Click;
            // 
            // RowCopyMenuItem
            // 
            rowCopyMenuItem.Name = "RowCopyMenuItem";
            resources.ApplyResources(rowCopyMenuItem, "RowCopyMenuItem");
            rowCopyMenuItem.Click += RowCopyMenuItem_Click;
            // 
            // RowSetHeightMenuItem
            // 
            rowSetHeightMenuItem.Name = "RowSetHeightMenuItem";
            resources.ApplyResources(rowSetHeightMenuItem, "RowSetHeightMenuItem");
            rowSetHeightMenuItem.Click += SetHeightMenuItem_Click;
            // 
            // columnMenuStrip
            // 
            columnMenuStrip.ImageScalingSize = new Size(24, 24);
            columnMenuStrip.Items.AddRange(new ToolStripItem[] { colSortAscendingMenuItem, colSortDescendingMenuItem, colGroupRecordsMenuItem, colFilterMenuItem, colCancelFilterMenuItem, colSpliterMenuItem1, colSetWidthMenuItem, colSetAllWidthMenuItem, colEditPropertyDisplayNameMenuItem, colEnumMenuItem, colSpliterMenuItem2, colAddPropertyMenuItem, colPropertySettingsMenuItem, colRemovePropertyMenuItem, colHideColumnMenuItem, colSplitter2, colShowGuidMenuItem, colSpliterMenuItem3, colMergeSpanMenuItem, colJoinLeftMenuItem, colDisjoinRightMenuItem });
            columnMenuStrip.Name = "columnMenuStrip";
            resources.ApplyResources(columnMenuStrip, "ColumnMenuStrip");
            columnMenuStrip.Opening += ColumnMenuStrip_Opening;
            // 
            // ColSortAscendingMenuItem
            // 
            colSortAscendingMenuItem.Image = Properties.Resources.SortAscending;
            colSortAscendingMenuItem.Name = "ColSortAscendingMenuItem";
            resources.ApplyResources(colSortAscendingMenuItem, "ColSortAscendingMenuItem");
            colSortAscendingMenuItem.Click += ColSortAscendingMenuItem_Click;
            // 
            // ColSortDescendingMenuItem
            // 
            colSortDescendingMenuItem.Image = Properties.Resources.SortDescending;
            colSortDescendingMenuItem.Name = "ColSortDescendingMenuItem";
            resources.ApplyResources(colSortDescendingMenuItem, "ColSortDescendingMenuItem");
            colSortDescendingMenuItem.Click += ColSortDescendingMenuItem_Click;
            // 
            // ColGroupRecordsMenuItem
            // 
            colGroupRecordsMenuItem.Name = "ColGroupRecordsMenuItem";
            resources.ApplyResources(colGroupRecordsMenuItem, "ColGroupRecordsMenuItem");
            colGroupRecordsMenuItem.Click += ColGroupRecordsMenuItem_Click;
            // 
            // ColFilterMenuItem
            // 
            colFilterMenuItem.Image = Properties.Resources.FilteredObject_13400_16x;
            colFilterMenuItem.Name = "ColFilterMenuItem";
            resources.ApplyResources(colFilterMenuItem, "ColFilterMenuItem");
            colFilterMenuItem.Click += FilterMenuItem_Click;
            // 
            // ColCancelFilterMenuItem
            // 
            colCancelFilterMenuItem.Name = "ColCancelFilterMenuItem";
            resources.ApplyResources(colCancelFilterMenuItem, "ColCancelFilterMenuItem");
            colCancelFilterMenuItem.Click += ColCancelFilterMenuItem_Click;
            // 
            // ColSpliterMenuItem1
            // 
            colSpliterMenuItem1.Name = "ColSpliterMenuItem1";
            resources.ApplyResources(colSpliterMenuItem1, "ColSpliterMenuItem1");
            // 
            // ColSetWidthMenuItem
            // 
            colSetWidthMenuItem.Name = "ColSetWidthMenuItem";
            resources.ApplyResources(colSetWidthMenuItem, "ColSetWidthMenuItem");
            colSetWidthMenuItem.Click += SetWidthMenuItem_Click;
            // 
            // ColSetAllWidthMenuItem
            // 
            colSetAllWidthMenuItem.Name = "ColSetAllWidthMenuItem";
            resources.ApplyResources(colSetAllWidthMenuItem, "ColSetAllWidthMenuItem");
            colSetAllWidthMenuItem.Click += SetWidthMenuItem_Click;
            // 
            // ColEditPropertyDisplayNameMenuItem
            // 
            colEditPropertyDisplayNameMenuItem.Image = Properties.Resources.Rename;
            colEditPropertyDisplayNameMenuItem.Name = "ColEditPropertyDisplayNameMenuItem";
            resources.ApplyResources(colEditPropertyDisplayNameMenuItem, "ColEditPropertyDisplayNameMenuItem");
            colEditPropertyDisplayNameMenuItem.Click += ColEditPropertyDisplayNameMenuItem_Click;
            // 
            // ColEnumMenuItem
            // 
            colEnumMenuItem.Name = "ColEnumMenuItem";
            resources.ApplyResources(colEnumMenuItem, "ColEnumMenuItem");
            colEnumMenuItem.Click += ColEnumMenuItem_Click;
            // 
            // ColSpliterMenuItem2
            // 
            colSpliterMenuItem2.Name = "ColSpliterMenuItem2";
            resources.ApplyResources(colSpliterMenuItem2, "ColSpliterMenuItem2");
            // 
            // ColAddPropertyMenuItem
            // 
            colAddPropertyMenuItem.Image = Properties.Resources.AddExistingItem;
            colAddPropertyMenuItem.Name = "ColAddPropertyMenuItem";
            resources.ApplyResources(colAddPropertyMenuItem, "ColAddPropertyMenuItem");
            colAddPropertyMenuItem.Click += AddPropertyMenuItem_Click;
            // 
            // ColPropertySettingsMenuItem
            // 
            colPropertySettingsMenuItem.Image = Properties.Resources.gear_16xLG;
            colPropertySettingsMenuItem.Name = "ColPropertySettingsMenuItem";
            resources.ApplyResources(colPropertySettingsMenuItem, "ColPropertySettingsMenuItem");
            colPropertySettingsMenuItem.Click += ColPropertySettingsMenuItem_Click;
            // 
            // ColRemovePropertyMenuItem
            // 
            colRemovePropertyMenuItem.Name = "ColRemovePropertyMenuItem";
            resources.ApplyResources(colRemovePropertyMenuItem, "ColRemovePropertyMenuItem");
            colRemovePropertyMenuItem.Click += ColRemovePropertyMenuItem_Click;
            // 
            // ColHideColumnMenuItem
            // 
            colHideColumnMenuItem.Name = "ColHideColumnMenuItem";
            resources.ApplyResources(colHideColumnMenuItem, "ColHideColumnMenuItem");
            colHideColumnMenuItem.Click += ColHideColumnMenuItem_Click;
            // 
            // ColSplitter2
            // 
            colSplitter2.Name = "ColSplitter2";
            resources.ApplyResources(colSplitter2, "ColSplitter2");
            // 
            // ColShowGuidMenuItem
            // 
            colShowGuidMenuItem.Name = "ColShowGuidMenuItem";
            resources.ApplyResources(colShowGuidMenuItem, "ColShowGuidMenuItem");
            colShowGuidMenuItem.Click += ColShowGuidMenuItem_Click;
            // 
            // ColSpliterMenuItem3
            // 
            colSpliterMenuItem3.Name = "ColSpliterMenuItem3";
            resources.ApplyResources(colSpliterMenuItem3, "ColSpliterMenuItem3");
            // 
            // ColMergeSpanMenuItem
            // 
            colMergeSpanMenuItem.Name = "ColMergeSpanMenuItem";
            resources.ApplyResources(colMergeSpanMenuItem, "ColMergeSpanMenuItem");
            colMergeSpanMenuItem.Click += ColMergeSpanMenuItem_Click;
            // 
            // ColJoinLeftMenuItem
            // 
            colJoinLeftMenuItem.Name = "ColJoinLeftMenuItem";
            resources.ApplyResources(colJoinLeftMenuItem, "ColJoinLeftMenuItem");
            colJoinLeftMenuItem.Click += ColJoinLeftMenuItem_Click;
            // 
            // ColDisjoinRightMenuItem
            // 
            colDisjoinRightMenuItem.Name = "ColDisjoinRightMenuItem";
            resources.ApplyResources(colDisjoinRightMenuItem, "ColDisjoinRightMenuItem");
            colDisjoinRightMenuItem.Click += ColDisjoinRightMenuItem_Click;
            // 
            // cellMenuStrip
            // 
            cellMenuStrip.ImageScalingSize = new Size(24, 24);
            cellMenuStrip.Items.AddRange(new ToolStripItem[] { cellSelectFileMenuItem, cellSelectFolderMenuItem, cellEditContentMenuItem, cellOpenMenuItem, cellSaveAsMenuItem, cellSplitter1MenuItem, cellAddItemMenuItem, cellRemoveItemMenuItem, cellSelectAllMenuItem, cellUnSelectAllMenuItem, cellSplitter2MenuItem, cellTreeExpandMenuItem, cellClearValueMenuItem, cellCopyMenuItem, cellPasteMenuItem, cellSplitter3MenuItem, cellFilterRecordMenuItem, cellShowDeclearMenuItem });
            cellMenuStrip.Name = "cellMenuStrip";
            resources.ApplyResources(cellMenuStrip, "CellMenuStrip");
            cellMenuStrip.Opening += CellMenuStrip_Opening;
            // 
            // CellSelectFileMenuItem
            // 
            cellSelectFileMenuItem.Name = "CellSelectFileMenuItem";
            resources.ApplyResources(cellSelectFileMenuItem, "CellSelectFileMenuItem");
            cellSelectFileMenuItem.Click += CellSelectFileMenuItem_Click;
            // 
            // CellSelectFolderMenuItem
            // 
            cellSelectFolderMenuItem.Image = Properties.Resources.Folder_6221;
            cellSelectFolderMenuItem.Name = "CellSelectFolderMenuItem";
            resources.ApplyResources(cellSelectFolderMenuItem, "CellSelectFolderMenuItem");
            cellSelectFolderMenuItem.Click += CellSelectFolderMenuItem_Click;
            // 
            // CellEditContentMenuItem
            // 
            cellEditContentMenuItem.Name = "CellEditContentMenuItem";
            resources.ApplyResources(cellEditContentMenuItem, "CellEditContentMenuItem");
            cellEditContentMenuItem.Click += CellEditContentMenuItem_Click;
            // 
            // CellOpenMenuItem
            // 
            cellOpenMenuItem.Image = Properties.Resources.ApplicationPage_AddItem;
            cellOpenMenuItem.Name = "CellOpenMenuItem";
            resources.ApplyResources(cellOpenMenuItem, "CellOpenMenuItem");
            cellOpenMenuItem.Click += CellOpenMenuItem_Click;
            // 
            // CellSaveAsMenuItem
            // 
            cellSaveAsMenuItem.Image = Properties.Resources.Save;
            cellSaveAsMenuItem.Name = "CellSaveAsMenuItem";
            resources.ApplyResources(cellSaveAsMenuItem, "CellSaveAsMenuItem");
            cellSaveAsMenuItem.Click += CellSaveAsMenuItem_Click;
            // 
            // CellSplitter1MenuItem
            // 
            cellSplitter1MenuItem.Name = "CellSplitter1MenuItem";
            resources.ApplyResources(cellSplitter1MenuItem, "CellSplitter1MenuItem");
            // 
            // CellAddItemMenuItem
            // 
            cellAddItemMenuItem.Name = "CellAddItemMenuItem";
            resources.ApplyResources(cellAddItemMenuItem, "CellAddItemMenuItem");
            cellAddItemMenuItem.Click += CellAddItemMenuItem_Click;
            // 
            // CellRemoveItemMenuItem
            // 
            cellRemoveItemMenuItem.Name = "CellRemoveItemMenuItem";
            resources.ApplyResources(cellRemoveItemMenuItem, "CellRemoveItemMenuItem");
            cellRemoveItemMenuItem.Click += CellRemoveItemMenuItem_Click;
            // 
            // CellSelectAllMenuItem
            // 
            cellSelectAllMenuItem.Name = "CellSelectAllMenuItem";
            resources.ApplyResources(cellSelectAllMenuItem, "CellSelectAllMenuItem");
            cellSelectAllMenuItem.Click += CellSelectAllMenuItem_Click;
            // 
            // CellUnSelectAllMenuItem
            // 
            cellUnSelectAllMenuItem.Name = "CellUnSelectAllMenuItem";
            resources.ApplyResources(cellUnSelectAllMenuItem, "CellUnSelectAllMenuItem");
            cellUnSelectAllMenuItem.Click += CellUnSelectAllMenuItem_Click;
            // 
            // CellSplitter2MenuItem
            // 
            cellSplitter2MenuItem.Name = "CellSplitter2MenuItem";
            resources.ApplyResources(cellSplitter2MenuItem, "CellSplitter2MenuItem");
            // 
            // CellTreeExpandMenuItem
            // 
            cellTreeExpandMenuItem.Name = "CellTreeExpandMenuItem";
            resources.ApplyResources(cellTreeExpandMenuItem, "CellTreeExpandMenuItem");
            cellTreeExpandMenuItem.Click += CellTreeExpandMenuItem_Click;
            // 
            // CellClearValueMenuItem
            // 
            cellClearValueMenuItem.Name = "CellClearValueMenuItem";
            resources.ApplyResources(cellClearValueMenuItem, "CellClearValueMenuItem");
            cellClearValueMenuItem.Click += CellClearValueMenuItem_Click;
            // 
            // CellCopyMenuItem
            // 
            cellCopyMenuItem.Image = Properties.Resources.Copy;
            cellCopyMenuItem.Name = "CellCopyMenuItem";
            resources.ApplyResources(cellCopyMenuItem, "CellCopyMenuItem");
            cellCopyMenuItem.Click += CellCopyMenuItem_Click;
            // 
            // CellPasteMenuItem
            // 
            cellPasteMenuItem.Image = Properties.Resources.Paste;
            cellPasteMenuItem.Name = "CellPasteMenuItem";
            resources.ApplyResources(cellPasteMenuItem, "CellPasteMenuItem");
            cellPasteMenuItem.Click += PasteMenuItem_Click;
            // 
            // toolStripMenuItem1
            // 
            cellSplitter3MenuItem.Name = "toolStripMenuItem1";
            resources.ApplyResources(cellSplitter3MenuItem, "toolStripMenuItem1");
            // 
            // CellFilterRecordMenuItem
            // 
            cellFilterRecordMenuItem.Image = Properties.Resources.FilteredObject_13400_16x;
            cellFilterRecordMenuItem.Name = "CellFilterRecordMenuItem";
            resources.ApplyResources(cellFilterRecordMenuItem, "CellFilterRecordMenuItem");
            cellFilterRecordMenuItem.Click += FilterMenuItem_Click;
            // 
            // CellShowDeclearMenuItem
            // 
            cellShowDeclearMenuItem.Name = "CellShowDeclearMenuItem";
            resources.ApplyResources(cellShowDeclearMenuItem, "CellShowDeclearMenuItem");
            cellShowDeclearMenuItem.Click += CellShowDeclearMenuItem_Click;
            // 
            // TitleMenuStrip
            // 
            titleMenuStrip.ImageScalingSize = new Size(24, 24);
            titleMenuStrip.Items.AddRange(new ToolStripItem[] { titleAddPropertyMenuItem });
            titleMenuStrip.Name = "TitleMenuStrip";
            resources.ApplyResources(titleMenuStrip, "TitleMenuStrip");
            // 
            // TitleAddPropertyMenuItem
            // 
            titleAddPropertyMenuItem.Image = Properties.Resources.AddExistingItem;
            titleAddPropertyMenuItem.Name = "TitleAddPropertyMenuItem";
            resources.ApplyResources(titleAddPropertyMenuItem, "TitleAddPropertyMenuItem");
            titleAddPropertyMenuItem.Click += AddPropertyMenuItem_Click;
            // 
            // toolTip
            // 
            toolTip.ToolTipIcon = ToolTipIcon.Info;
            // 
            // TableChart
            // 
            resources.ApplyResources(this, "$this");
            Name = "TableChart";
            topMenuStrip.ResumeLayout(false);
            rowMenuStrip.ResumeLayout(false);
            columnMenuStrip.ResumeLayout(false);
            cellMenuStrip.ResumeLayout(false);
            titleMenuStrip.ResumeLayout(false);
            ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Connects the view to its main form, context and add-in view, then builds the layout.
        /// InitializeComponent must run before SetCellMenu and ApplySettings, because both use the
        /// menu strips it creates. The 24-pixel image scaling set in InitializeComponent is
        /// replaced here with 16 pixels. The add-in view may be null, and several handlers test it
        /// before use.
        /// </summary>
        internal TableChartView(MainForm mainForm, Context context, AddinView view)
        {
            this.mainForm = mainForm;
            addinView = view;
            this.context = context;
            // extendInfo is set only for extended contexts. Code that reads it after testing
            // context.IsExtended relies on this pairing.
            extendInfo = context.IsExtended ? context.ExtendInfo : null;
            tableView = new TableView(context);
            project = mainForm.Project;
            // The project font is applied before the components exist. ApplySettings applies it
            // again once they are built.
            ApplyFont(mainForm.ProjectFont);
            mainFormService = mainForm.GetService<MainFormService>();
            InitializeComponent();
            // Goes through the FontSizeLevel setter, so the font becomes 11 points.
            FontSizeLevel = ContextLayout.SizeLevel2.Normal;
            filterDialog = new FilterValueDialog();
            AllowDrop = true;
            // Rows cannot be dragged to reorder. Layout editing starts allowed, and ApplySettings
            // then replaces it with the main form's IsLayoutEditable.
            allowRowReorder = false;
            allowLayoutEdit = true;
            cellMenuStrip.ImageScalingSize = new Size(16, 16);
            titleMenuStrip.ImageScalingSize = new Size(16, 16);
            columnMenuStrip.ImageScalingSize = new Size(16, 16);
            topMenuStrip.ImageScalingSize = new Size(16, 16);
            rowMenuStrip.ImageScalingSize = new Size(16, 16);
            SetCellMenu(cellMenuStrip);
            ApplySettings();
        }

        public Context Context => context;

        /// <summary>
        /// Maps the current point size onto four bands: up to 8 is Small, up to 11 Normal, up to 16
        /// Large and anything larger ExtraLarge. The setter writes the top of each band (8, 11, 16)
        /// or 24 points, so setting a level and reading it back gives the same level. For example,
        /// a 12-point font reads as Large, and setting Large gives 16 points.
        /// </summary>
        internal ContextLayout.SizeLevel2 FontSizeLevel
        {
            get
            {
                float size = FontSizePoint;
                if (size <= 8f)
                {
                    return ContextLayout.SizeLevel2.Small;
                }
                if (size <= 11f)
                {
                    return ContextLayout.SizeLevel2.Normal;
                }
                if (size <= 16f)
                {
                    return ContextLayout.SizeLevel2.Large;
                }
                return ContextLayout.SizeLevel2.ExtraLarge;
            }
            set
            {
                // Any value outside the three named levels, including an out-of-range cast,
                // becomes 24 points.
                switch (value)
                {
                    case ContextLayout.SizeLevel2.Small:
                        FontSizePoint = 8f;
                        return;
                    case ContextLayout.SizeLevel2.Normal:
                        FontSizePoint = 11f;
                        return;
                    case ContextLayout.SizeLevel2.Large:
                        FontSizePoint = 16f;
                        return;
                    default:
                        FontSizePoint = 24f;
                        return;
                }
            }
        }

        /// <summary>
        /// Reads and writes the context's selected record. The setter assigns it only when it
        /// differs and clears the grid selection for null. Otherwise it moves the selected row to
        /// the record's view index when either the row index or CurrentRecord disagrees with the
        /// value.
        /// </summary>
        internal ContextData ActiveRecord
        {
            get => context.SelectedRecord;
            set
            {
                if (context.SelectedRecord != value)
                {
                    context.SelectedRecord = value;
                }
                if (value == null)
                {
                    ClearSelection();
                    return;
                }
                // CurrentRecord may come from the add-in view instead of the context, so both are
                // compared before the row is moved.
                if (SelectedRowIndex != value.ViewIndex || CurrentRecord != value)
                {
                    // This re-enters the SelectedRowIndex setter. The context already holds value,
                    // so when GetViewRecord returns the same record, that setter sees no change
                    // and does not assign ActiveRecord again.
                    SelectedRowIndex = value.ViewIndex;
                }
            }
        }

        internal bool HasCurrentField => currentField != null;

        /// <summary>
        /// Setting a different field also moves the base grid's column selection to the field's
        /// ColumnIndex, or to -1 for null. It writes base.SelectedColumnIndex directly, which
        /// bypasses this class's override, so the field is not looked up a second time.
        /// </summary>
        internal FieldData CurrentFieldData
        {
            get => currentField;
            set
            {
                if (currentField == value)
                {
                    return;
                }
                currentField = value;
                base.SelectedColumnIndex = value == null ? -1 : value.ColumnIndex;
            }
        }

        /// <summary>
        /// The getter reports the current field's column rather than the base grid's stored index.
        /// The setter stores the index in the base grid, resolves the field at that column and the
        /// current sub-row through TableView.FindRowField, and updates currentField when the result
        /// differs.
        /// </summary>
        internal override int SelectedColumnIndex
        {
            get => currentField != null ? currentField.ColumnIndex : -1;
            set
            {
                base.SelectedColumnIndex = value;
                FieldData field = tableView.FindRowField(value, CurrentSubRow);
                if (CurrentFieldData != field)
                {
                    CurrentFieldData = field;
                }
            }
        }

        /// <summary>
        /// The getter derives the row from the view index of the context's selected record, or -1
        /// when there is none. The setter ignores -1 for parameter contexts, so their selection is
        /// never cleared this way. Otherwise it moves the base grid's selection. Only when the
        /// record at that row differs from ActiveRecord does it update ActiveRecord, and after a
        /// deselection it asks the context to publish a refresh.
        /// </summary>
        internal override int SelectedRowIndex
        {
            get
            {
                ContextData record = context.SelectedRecord;
                return record != null ? record.ViewIndex : -1;
            }
            set
            {
                if (value == -1 && context.IsParameterContext)
                {
                    return;
                }
                ContextData record = context.GetViewRecord(value);
                bool changed = ActiveRecord != record;
                base.SelectedRowIndex = value;
                if (changed)
                {
                    ActiveRecord = record;
                    if (value == -1)
                    {
                        context.PublishRefresh();
                    }
                }
            }
        }

        public override bool IsTreeMode => tableView.IsTreeView;

        /// <summary>
        /// After the base grid moves its row, the record at that row becomes the current record,
        /// either in the add-in view or in the context.
        /// </summary>
        protected override void OnRowIndexChanged(int index)
        {
            base.OnRowIndexChanged(index);
            SetCurrentRecord(context.GetViewRecord(index));
        }

        /// <summary>
        /// With an add-in view attached, the record goes to the add-in view. The context's
        /// SelectedRecord is written here only when there is no add-in view.
        /// </summary>
        private void SetCurrentRecord(ContextData record)
        {
            if (addinView != null)
            {
                addinView.CurrentRecord = record;
                return;
            }
            context.SelectedRecord = record;
        }

        /// <summary>
        /// Mirrors SetCurrentRecord: it reads from the add-in view when one exists, otherwise from
        /// the context. ActiveRecord always reads the context, so the two can differ while an
        /// add-in view holds its own current record.
        /// </summary>
        public ContextData CurrentRecord => addinView == null ? context.SelectedRecord : addinView.CurrentRecord;

        internal bool IsReadOnlyView => readOnly;

        /// <summary>
        /// Moves the current field sideways by offset columns within the table layout, not just the
        /// cursor. It targets the last sub-column when moving right and the first when moving left,
        /// takes that cell's FieldPosition, and asks TableView.MoveField to shift the field by the
        /// difference from its RowIndex. Header and extended fields are never moved, and a target
        /// outside the column range is ignored. For example, a field at RowIndex 5 moved right into
        /// a column whose last sub-cell is at position 8 gets distance 3.
        /// </summary>
        protected override void OnMoveSelection(int offset)
        {
            if (!(currentField is ExtendField) && !(currentField is HeaderField) && currentField != null)
            {
                int target = currentField.ColumnIndex + offset;
                if (target < 0 || Columns.Count <= target)
                {
                    return;
                }
                GridColumnBase column = Columns[target];
                int subIndex = offset > 0 ? column.SubColumnCount - 1 : 0;
                int position = (column.GetSubColumn(subIndex) as ColumnCell).FieldPosition;
                // A column cell without a field reports -1, and in that case the last column index
                // is used as the position.
                if (position < 0)
                {
                    position = Columns.Count - 1;
                }
                int distance = position - currentField.RowIndex;
                if (tableView.MoveField(currentField, distance))
                {
                    // A layout change marks the project dirty only in designable mode. The view is
                    // refreshed either way.
                    if (mainForm.Designable)
                    {
                        project.MarkDirty();
                    }
                    RefreshView();
                }
            }
        }

        /// <summary>
        /// Matches the guard in OnMoveSelection: extended and header fields cannot be moved. A null
        /// field passes this check, but OnMoveSelection then does nothing.
        /// </summary>
        protected override bool CanMoveSelection()
        {
            if (currentField is ExtendField || currentField is HeaderField)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Routes the area the base grid hit to its menu. The corner and the background both show
        /// the top menu, but only the corner offers column auto-size.
        /// </summary>
        protected override void OnContextMenuRequested(GridSelection selection, Point location)
        {
            switch (selection)
            {
                case GridSelection.Column:
                    ShowColumnMenu(location);
                    return;
                case GridSelection.Row:
                    ShowRowMenu(location);
                    return;
                case GridSelection.Corner:
                    ShowTopMenu(location, true);
                    return;
                case GridSelection.Background:
                    ShowTopMenu(location, false);
                    return;
                case GridSelection.Cell:
                    ShowCellMenu(location);
                    return;
                case GridSelection.Title:
                    ShowTitleMenu(location);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// The add-property item is visible only in designable mode. The strip opens in either
        /// case.
        /// </summary>
        private void ShowTitleMenu(Point location)
        {
            bool designable = mainFormService.IsDesignable;
            titleAddPropertyMenuItem.Visible = designable;
            titleMenuStrip.Show(this, location);
        }

        /// <summary>
        /// The visibility of the cell items is decided in CellMenuStrip_Opening, which runs as the
        /// strip opens.
        /// </summary>
        private void ShowCellMenu(Point location)
        {
            cellMenuStrip.Show(this, location);
        }

        /// <summary>
        /// Recomputes the visibility of every cell item from the current property, its editor kind
        /// and whether editing is allowed. Without a property the kind falls back to TextBox and
        /// editable is false, so mainly the tree and command items can appear. Media cells get open
        /// and save-as. Media and folder cells get their pickers only when editable. Editable list
        /// cells get add and remove, plus select-all and unselect-all when there is an enumeration.
        /// </summary>
        private void CellMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            Context.Property property = GetCurrentProperty();
            bool hasProperty = property != null;
            bool isButton = currentField != null && currentField.FieldType == FieldData.FieldTypes.Button;
            bool hasEnumeration = hasProperty && property.Enumeration != null;
            ContextLayout.ControlKind kind = hasProperty ? property.CellEditor : ContextLayout.ControlKind.TextBox;
            bool editable = hasProperty && AllowEditing && property.AllowEdit;
            bool isMedia = ContextLayout.IsMediaKind(kind);
            bool isFolder = kind == ContextLayout.ControlKind.Folder;
            bool isDocument = kind == ContextLayout.ControlKind.Document;
            bool isList = kind == ContextLayout.ControlKind.ListBox;
            bool isMultiLine = kind == ContextLayout.ControlKind.MultiLineText;
            cellCopyMenuItem.Visible = hasProperty;
            cellSplitter3MenuItem.Visible = hasProperty;
            cellOpenMenuItem.Visible = isMedia | isDocument;
            cellSaveAsMenuItem.Visible = isMedia;
            cellSelectFileMenuItem.Visible = isMedia & editable;
            cellSelectFolderMenuItem.Visible = isFolder & editable;
            cellEditContentMenuItem.Visible = editable && (isMultiLine | isDocument);
            cellSplitter1MenuItem.Visible = isMedia | isDocument | isMultiLine;
            cellClearValueMenuItem.Visible = editable;
            cellPasteMenuItem.Visible = editable;
            // Showing the command definition needs both designable mode and a button field under
            // the cursor.
            cellShowDeclearMenuItem.Visible = mainFormService.IsDesignable & isButton;
            bool listEditable = editable & isList;
            cellSplitter2MenuItem.Visible = listEditable;
            cellAddItemMenuItem.Visible = listEditable;
            cellRemoveItemMenuItem.Visible = listEditable;
            cellSelectAllMenuItem.Visible = listEditable & hasEnumeration;
            cellUnSelectAllMenuItem.Visible = listEditable & hasEnumeration;
            cellFilterRecordMenuItem.Visible = hasProperty;
            if (hasProperty)
            {
                // With a record active the filter uses that record's value. Without one,
                // AddFilterFromCell asks for a value, so the label switches between the
                // value-filter wording and the plain wording.
                cellFilterRecordMenuItem.Text = ActiveRecord != null ? "この値でフィルタ(&F)" : "フィルタ(&F)";
            }
            if (tableView.IsTreeView)
            {
                // In tree view the expand item follows the selected row. It is hidden for rows
                // without children and otherwise labelled collapse or expand from the row's
                // current state. When no row is found, the item keeps its previous visibility and
                // text.
                GridRowBase row = GetRow(SelectedRowIndex);
                if (row != null)
                {
                    if (row.TreeState.Children == null || row.TreeState.Children.Count == 0)
                    {
                        cellTreeExpandMenuItem.Visible = false;
                        // The early return skips nothing, because the tree item is the last one
                        // set.
                        return;
                    }
                    cellTreeExpandMenuItem.Visible = true;
                    cellTreeExpandMenuItem.Text = row.TreeState.IsExpanded ? "ツリー折りたたみ(&E)" : "ツリー展開(&E)";
                }
            }
            else
            {
                cellTreeExpandMenuItem.Visible = false;
            }
        }

        /// <summary>
        /// Shares ToggleTreeNode with the row menu's tree item.
        /// </summary>
        private void CellTreeExpandMenuItem_Click(object sender, EventArgs e)
        {
            ToggleTreeNode();
        }

        /// <summary>
        /// Insert and paste need a context that allows updates and editing turned on. Insert is
        /// also disabled, not hidden, when the add-in view reports that it cannot insert. The
        /// go-to-current item appears only for extended contexts whose axis has a timeline, the
        /// same test OnGoToCurrentField applies.
        /// </summary>
        private void ShowTopMenu(Point location, bool showAutoSize)
        {
            bool canUpdate = context != null && context.AllowUpdate && AllowEditing;
            topInsertRecordMenuItem.Visible = canUpdate;
            topInsertRecordMenuItem.Enabled = canUpdate && addinView.CanInsert;
            topGoCurrentMenuItem.Visible = context != null && context.IsExtended && extendInfo.AxisHasTimeline;
            topPasteMenuItem.Visible = canUpdate;
            topColumnAutoSizeMenuItem.Visible = showAutoSize;
            topMenuStrip.Show(this, location);
        }

        /// <summary>
        /// Insert, duplicate and paste depend on AllowUpdate, and delete depends on AllowDelete,
        /// each combined with AllowEditing. Copy and set-height are not touched here, so they stay
        /// visible.
        /// </summary>
        private void ShowRowMenu(Point location)
        {
            bool allowEditing = AllowEditing;
            bool canUpdate = (context != null && context.AllowUpdate) & allowEditing;
            rowInsertRecordMenuItem.Visible = canUpdate;
            rowInsertRecordMenuItem.Enabled = canUpdate && addinView.CanInsert;
            rowDuplicateRecordMenuItem.Visible = canUpdate;
            rowPasteMenuItem.Visible = canUpdate;
            bool canDelete = (context != null && context.AllowDelete) & allowEditing;
            rowDeleteRecordMenuItem.Visible = canDelete;
            rowMenuStrip.Show(this, location);
        }

        /// <summary>
        /// Opens nothing when no field is under the cursor. Header fields hide sorting, grouping
        /// and filter-cancel, and the width item is relabelled for row height. Design items need
        /// designable mode, and settings, remove and hide also need a selected column. Because
        /// ColumnMenuStrip_Opening runs when the strip shows, it overwrites several of these flags.
        /// </summary>
        private void ShowColumnMenu(Point location)
        {
            if (!HasCurrentField)
            {
                return;
            }
            bool designable = mainFormService.IsDesignable;
            bool isHeader = currentField.FieldType == FieldData.FieldTypes.Header;
            bool hasColumn = SelectedColumnIndex != -1;
            colSortAscendingMenuItem.Visible = !isHeader;
            colSortDescendingMenuItem.Visible = !isHeader;
            colGroupRecordsMenuItem.Visible = !isHeader;
            colCancelFilterMenuItem.Visible = !isHeader;
            colSpliterMenuItem1.Visible = !isHeader;
            colSetWidthMenuItem.Text = isHeader ? "行高さの変更(&S)" : "列幅の変更(&S)";
            colSpliterMenuItem2.Visible = designable;
            colEditPropertyDisplayNameMenuItem.Visible = designable;
            colAddPropertyMenuItem.Visible = designable;
            colPropertySettingsMenuItem.Visible = designable & hasColumn;
            colRemovePropertyMenuItem.Visible = designable & hasColumn;
            colHideColumnMenuItem.Visible = designable & hasColumn;
            columnMenuStrip.Show(this, location);
        }

        /// <summary>
        /// Called by the base grid when it wants a new record. It returns false without side
        /// effects when there is no add-in view, inserts are not allowed, editing is off, or the
        /// stored layout hides the footer. Otherwise it inserts through the add-in view, moves the
        /// cell cursor to the first cell and reports success.
        /// </summary>
        protected override bool CanAddRecord()
        {
            if (addinView == null)
            {
                return false;
            }
            if (!context.AllowInsert)
            {
                return false;
            }
            if (!AllowEditing)
            {
                return false;
            }
            // A context without a stored layout counts as showing the footer.
            if (context.StoreState != null && !context.StoreState.ShowFooter)
            {
                return false;
            }
            addinView.InsertRecord();
            CurrentCellIndex = 0;
            return true;
        }

        /// <summary>
        /// Keeps the context's selected-record set in step with the grid's row selection. Rows with
        /// no backing view record are skipped.
        /// </summary>
        protected override void OnRecordSelectionChanged(GridRowBase row, bool selected)
        {
            base.OnRecordSelectionChanged(row, selected);
            if (row == null)
            {
                return;
            }
            ContextData record = context.GetViewRecord(row.Index);
            if (record == null)
            {
                return;
            }
            if (selected)
            {
                context.SelectRecord(record, false);
                return;
            }
            context.DeselectRecord(record);
        }

        /// <summary>
        /// Scrolls to the first extended column marked as the current period, selects it and makes
        /// it the current field. Contexts without a timeline axis, or with no marked column, are
        /// left unchanged. The column calls receive the field's RowIndex, the same index that
        /// ColumnCell.FieldPosition reports.
        /// </summary>
        protected override void OnGoToCurrentField()
        {
            if (!context.IsExtended || !extendInfo.AxisHasTimeline)
            {
                return;
            }
            foreach (FieldData field in tableView.FieldList)
            {
                ExtendField extendField = field as ExtendField;
                if (extendField != null && extendField.IsPeriodMarked)
                {
                    EnsureColumnVisible(extendField.RowIndex);
                    SelectColumn(extendField.RowIndex);
                    CurrentFieldData = extendField;
                    ApplySelection();
                    RefreshView();
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid layout in a fixed order. Row heights and line count come first, then
        /// the Connect-type row colours, the font and the layout permission. Next come the columns,
        /// which rebuild the fields, then the row count, and last a further field rebuild if the
        /// context's view version moved. SyncRowCount reads TableView.RowCount only after
        /// BuildColumns has rebuilt the fields. This runs from the constructor and on every
        /// OnContextRefreshed.
        /// </summary>
        private void ApplySettings()
        {
            InitializeRowHeights();
            if (context.ContextType == Context.UseType.Connect)
            {
                // All 17 entries of the row colour array are set to azure, so every row colour
                // slot is the same for Connect contexts.
                Color[] colors = new Color[17];
                for (int index = 0; index < 17; index++)
                {
                    colors[index] = Color.Azure;
                }
                RowColors = colors;
            }
            ApplyFont(mainForm.ProjectFont);
            allowLayoutEdit = mainForm.IsLayoutEditable;
            BuildColumns();
            SyncRowCount();
            RebuildIfVersionChanged();
        }

        /// <summary>
        /// Sizes RowHeights to the number of lines per record. An extended context gets at least
        /// one line per extension property, each taking its height from that property's Sequence,
        /// and any extra lines use the default height. For example, three cell lines and two
        /// properties give {Sequence0, Sequence1, default}, while one cell line and two properties
        /// give two lines.
        /// </summary>
        private void InitializeRowHeights()
        {
            int lines = tableView.CellLines;
            if (context.IsExtended)
            {
                Context.Property[] properties = extendInfo.GetPropertyArray(true);
                if (lines < properties.Length)
                {
                    lines = properties.Length;
                }
                RowHeights = new int[lines];
                for (int index = 0; index < RowHeights.Length; index++)
                {
                    if (index < properties.Length)
                    {
                        RowHeights[index] = properties[index].Sequence;
                    }
                    else
                    {
                        RowHeights[index] = DefaultRowHeight;
                    }
                }
            }
            else
            {
                RowHeights = new int[lines];
                for (int index = 0; index < RowHeights.Length; index++)
                {
                    RowHeights[index] = DefaultRowHeight;
                }
            }
            LineCount = lines;
        }

        /// <summary>
        /// Saves the first displayed column as the stored position in the axis context's layout,
        /// the value RestoreAxisPosition later reads.
        /// </summary>
        internal void SyncAxisRecords()
        {
            if (context.IsExtended && extendInfo.AxisContext.StoreState != null)
            {
                extendInfo.AxisContext.StoreState.Position = FirstDisplayedColumn;
            }
        }

        /// <summary>
        /// Scrolls to the extended column whose source axis record index equals the stored
        /// position, using only the first match. A missing layout or a negative position leaves the
        /// scroll unchanged.
        /// </summary>
        private void RestoreAxisPosition()
        {
            if (!context.IsExtended)
            {
                return;
            }
            ContextLayout layout = extendInfo.AxisContext.StoreState;
            if (layout == null || layout.Position < 0)
            {
                return;
            }
            foreach (FieldData field in tableView.FieldList)
            {
                if (field.FieldType == FieldData.FieldTypes.Extend && ((ExtendField)field).SourceRowIndex == layout.Position)
                {
                    ScrollToColumn(field.ColumnIndex);
                    return;
                }
            }
        }

        /// <summary>
        /// For extended contexts, tells the extension to select the records linked to the edit. It
        /// passes the axis record behind the current extended field (null for other fields)
        /// together with the context's selected record.
        /// </summary>
        protected override void OnCellValueChanged(int row, int column, int line)
        {
            base.OnCellValueChanged(row, column, line);
            if (extendInfo != null)
            {
                ContextData selected = context.SelectedRecord;
                ContextData source = null;
                if (currentField != null && currentField.FieldType == FieldData.FieldTypes.Extend)
                {
                    source = ((ExtendField)currentField).SourceRecord;
                }
                extendInfo.SelectLinkedRecords(source, selected);
            }
        }

        /// <summary>
        /// The usual refresh path. It re-targets related contexts and rebuilds highlights, hides
        /// any open tooltip, then runs OnContextRefreshed, which rebuilds the layout. It returns
        /// early once the control is disposed.
        /// </summary>
        internal void RefreshView()
        {
            if (IsDisposed)
            {
                return;
            }
            UpdateTargets();
            toolTip.Hide(this);
            OnContextRefreshed();
        }

        /// <summary>
        /// Refreshes target record sets from the outside in: first the owner context's axis and the
        /// owner itself, then this context, then its own axis and content contexts. It then
        /// rebuilds fields for extended contexts and recomputes highlights last, so highlights see
        /// the new targets.
        /// </summary>
        internal override void UpdateTargets()
        {
            if (context.OwnerContext != null)
            {
                Context.ExtendClass ownerExtend = context.OwnerContext.ExtendInfo;
                if (ownerExtend.AxisContext != null)
                {
                    ownerExtend.AxisContext.SetTargetRecords();
                }
                context.OwnerContext.SetTargetRecords();
            }
            context.SetTargetRecords();
            if (extendInfo != null)
            {
                if (extendInfo.AxisContext != null)
                {
                    extendInfo.AxisContext.SetTargetRecords();
                }
                if (extendInfo.ContentContext != null)
                {
                    extendInfo.ContentContext.SetTargetRecords();
                }
                tableView.BuildFields();
            }
            BuildHighlights();
        }

        /// <summary>
        /// Clears the map, then stops unless at least one condition has highlighting on. Otherwise
        /// it evaluates every highlighting condition against every record in DataList and, for each
        /// match, adds the condition's target property under the record's view index. For example,
        /// two highlighting conditions on A and B that both match the record at view index 4 give
        /// highlights[4] = {A, B}. Two matching conditions on the same property add it twice.
        /// </summary>
        private void BuildHighlights()
        {
            highlights.Clear();
            bool hasHighlight = false;
            foreach (FilterCondition condition in context.ConditionList)
            {
                if (condition.Highlighting)
                {
                    hasHighlight = true;
                    break;
                }
            }
            if (!hasHighlight)
            {
                return;
            }
            List<ContextData> records = context.DataList;
            for (int index = 0; index < records.Count; index++)
            {
                ContextData record = records[index];
                ExpressionEvaluator evaluator = ExpressionEvaluator.Create(context, record, null);
                foreach (FilterCondition condition in context.ConditionList)
                {
                    if (condition.Highlighting && condition.Matches(evaluator))
                    {
                        if (!highlights.TryGetValue(record.ViewIndex, out HighlightInfo info))
                        {
                            info = new HighlightInfo();
                            highlights.Add(record.ViewIndex, info);
                        }
                        info.AddProperty(condition.TargetProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the column headers. A plain column draws once. A merged column is split into one
        /// band per header line, or uses the full height when it has a single item. A cell that
        /// repeats the one drawn on the same line for the previous column is drawn as one wider
        /// rectangle. Zero-width layouts are skipped and do not count toward the selected index.
        /// </summary>
        protected override void PaintHeaders(Graphics graphics)
        {
            GridColumnBase[] lastCells = new GridColumnBase[HeaderSlotCount];
            Rectangle[] lastBounds = new Rectangle[HeaderSlotCount];
            int layoutIndex = 0;
            int selectedIndex = EnsureColumnVisible(SelectedColumnIndex);
            int headerLines = tableView.HeaderLines;
            foreach (ColumnLayout layout in ColumnLayouts)
            {
                if (layout.Bounds.Width == 0)
                {
                    continue;
                }
                bool selected = selectedIndex == layoutIndex++;
                Rectangle bounds = layout.Bounds;
                GridColumnBase column = layout.Column;
                if (column is MergedColumnCell merged)
                {
                    int count = merged.Items.Count;
                    if (count > 0)
                    {
                        int height = bounds.Height / (count > 1 ? headerLines : 1);
                        for (int line = 0; line < merged.Items.Count; line++)
                        {
                            ColumnCell cell = merged.Items[line];
                            // Lines beyond HeaderSlotCount are not drawn.
                            if (lastCells.Length > line)
                            {
                                Rectangle cellBounds;
                                // When a line holds the same cell as in the previous column, the
                                // remembered rectangle is widened by this column's width, so a
                                // spanning header is drawn across both columns.
                                if (lastCells[line] == cell)
                                {
                                    cellBounds = lastBounds[line];
                                    cellBounds.Width += bounds.Width;
                                }
                                else
                                {
                                    cellBounds = new Rectangle(bounds.X, bounds.Y + height * line, bounds.Width, height);
                                    lastCells[line] = cell;
                                }
                                lastBounds[line] = cellBounds;
                                // For extended fields, only the last header line of the selected
                                // column is highlighted. Otherwise a cell is highlighted when it
                                // belongs to the current field.
                                if (currentField is ExtendField)
                                {
                                    selected = line == headerLines - 1 && selectedIndex == layoutIndex - 1;
                                }
                                else
                                {
                                    selected = cell.Field == currentField;
                                }
                                DrawColumnHeader(graphics, cellBounds, cell, selected);
                            }
                        }
                    }
                    else
                    {
                        // A merged column with no items is drawn as one header.
                        DrawColumnHeader(graphics, bounds, column, selected);
                    }
                }
                else
                {
                    DrawColumnHeader(graphics, bounds, column, selected);
                }
            }
        }

        /// <summary>
        /// Overlay painter for the Gantt bars stored on a tree row. Only bars that belong to this
        /// row and whose cell is on the line being painted are drawn. A bar runs from its start
        /// column's left edge to its end column's right edge. It returns true whenever the row has
        /// bars, even when none matched the line.
        /// </summary>
        protected bool PaintGanttBars(Graphics graphics, RowPaintArgs rowArgs, CellContext cellArgs, int line)
        {
            TreeRecordRow row = rowArgs.Row as TreeRecordRow;
            if (!context.IsExtended)
            {
                return false;
            }
            if (row == null)
            {
                return false;
            }
            if (row.GanttBars == null)
            {
                return false;
            }
            Pen pen = new Pen(Color.Black);
            foreach (KeyValuePair<object, GanttBarInfo> pair in row.GanttBars)
            {
                GanttBarInfo bar = pair.Value;
                if (bar.Row == row && bar.Cell.RowIndex == line)
                {
                    ColumnLayout startLayout = FindColumnLayout(bar.StartColumn);
                    ColumnLayout endLayout = FindColumnLayout(bar.EndColumn);
                    int left;
                    if (startLayout != null)
                    {
                        left = startLayout.Bounds.X;
                    }
                    else
                    {
                        // When the start column is scrolled out of view, the bar starts at the
                        // first scrollable column.
                        left = ColumnLayoutAt(FirstScrollColumn).Bounds.X;
                    }
                    // When the end column is not laid out, the last visible column is used, but
                    // only if the start is visible. Otherwise right stays 0 and the width comes
                    // out as no more than zero.
                    int right = 0;
                    if (endLayout != null)
                    {
                        right = endLayout.Bounds.Right;
                    }
                    else if (startLayout != null)
                    {
                        endLayout = ColumnLayoutAt(VisibleColumnCount - 1);
                        if (endLayout != null)
                        {
                            right = endLayout.Bounds.Right;
                        }
                    }
                    int labelHeight = 0;
                    if (!string.IsNullOrEmpty(bar.Label))
                    {
                        // A label reserves a fixed 30-pixel band above the bar and shortens the
                        // drawn rectangle by the same amount.
                        labelHeight = 30;
                    }
                    int width = right - left;
                    Color barColor;
                    // Colour precedence is the bar's own colour, then the palette entry for the
                    // cell's text colour number, then aqua.
                    int colorNumber = bar.Cell.TextColorNumber;
                    if (!bar.BarColor.IsEmpty)
                    {
                        barColor = bar.BarColor;
                    }
                    else if (colorNumber >= 0 && ColorPalette.Length > colorNumber)
                    {
                        barColor = ColorPalette[colorNumber];
                    }
                    else
                    {
                        barColor = Color.Aqua;
                    }
                    // The outline keeps the fill's alpha and scales each RGB channel to 20%. For
                    // example, a fill of (200, 100, 50) gives an outline of (40, 20, 10).
                    pen.Color = Color.FromArgb(barColor.A, (int)(barColor.R * 0.2), (int)(barColor.G * 0.2), (int)(barColor.B * 0.2));
                    pen.Width = 1f;
                    int top = cellArgs.Y + labelHeight;
                    // Geometry: 6 pixels are taken off the cell height, and the bar starts 4
                    // pixels plus 10% of the rest below the top and is 80% tall. For example, a
                    // 36-pixel cell gives height 30, a top offset of 4 + 3 = 7 and a bar height of
                    // 24 when there is no label.
                    float height = cellArgs.Bounds.Height - 6;
                    graphics.DrawRectangle(pen, left, top + 4 + (int)(height * 0.1), width, (int)(height * 0.8) - labelHeight);
                    FillBrush.Color = barColor;
                    graphics.FillRectangle(FillBrush, left, top + 4 + (int)(height * 0.1), width, (int)(height * 0.8) - labelHeight);
                    Color backColor;
                    if (colorNumber >= 0 && ColorPalette.Length > colorNumber)
                    {
                        backColor = ColorPalette[colorNumber];
                    }
                    else
                    {
                        backColor = DefaultTextColor;
                    }
                    // ContrastColor picks the text colour from the bar colour, white and the
                    // palette or default text colour.
                    Color textColor = ContrastColor(barColor, Color.White, backColor);
                    TextFormatFlags flags = TextFormatFlags.NoClipping | TextFormatFlags.VerticalCenter;
                    if (!string.IsNullOrEmpty(bar.Label) && width > 0)
                    {
                        Rectangle labelBounds = new Rectangle(left, top + 4, width, labelHeight);
                        TextRenderer.DrawText(graphics, bar.Label, CellFont, labelBounds, textColor, flags);
                    }
                    if (!string.IsNullOrEmpty(bar.Content))
                    {
                        Rectangle contentBounds = new Rectangle(left, top + 4 + (int)(height * 0.1), width, (int)(height * 0.8));
                        TextRenderer.DrawText(graphics, bar.Content, CellFont, contentBounds, textColor, flags);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the same bar filter and span rules as PaintGanttBars. It insets the left edge by
        /// a scaled 6-pixel margin when the start column is visible and the right edge by the same
        /// margin when the end column is visible. The label band is ignored. It returns the first
        /// bar whose rectangle contains the point, or null.
        /// </summary>
        protected GanttBarInfo HitTestGanttBar(RowPaintArgs rowArgs, CellContext cellArgs, int line, Point point)
        {
            TreeRecordRow row = rowArgs.Row as TreeRecordRow;
            if (!context.IsExtended)
            {
                return null;
            }
            if (row == null)
            {
                return null;
            }
            if (row.GanttBars == null)
            {
                return null;
            }
            // The margin goes through project.Scale, so it follows the project's scaling.
            int margin = project.Scale(6);
            foreach (KeyValuePair<object, GanttBarInfo> pair in row.GanttBars)
            {
                GanttBarInfo bar = pair.Value;
                if (bar.Row == row && bar.Cell.RowIndex == line)
                {
                    ColumnLayout startLayout = FindColumnLayout(bar.StartColumn);
                    ColumnLayout endLayout = FindColumnLayout(bar.EndColumn);
                    int left;
                    if (startLayout != null)
                    {
                        left = startLayout.Bounds.X + margin;
                    }
                    else
                    {
                        left = ColumnLayoutAt(FirstScrollColumn).Bounds.X;
                    }
                    int right = 0;
                    int rightMargin = 0;
                    if (endLayout != null)
                    {
                        right = endLayout.Bounds.Right;
                        rightMargin = margin;
                    }
                    else if (startLayout != null)
                    {
                        endLayout = ColumnLayoutAt(VisibleColumnCount - 1);
                        if (endLayout != null)
                        {
                            right = endLayout.Bounds.Right;
                        }
                    }
                    int width = right - left - rightMargin;
                    float height = cellArgs.Bounds.Height - 6;
                    Rectangle barBounds = new Rectangle(left, cellArgs.Y + 4 + (int)(height * 0.1), width, (int)(height * 0.8));
                    if (barBounds.Contains(point))
                    {
                        return bar;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the extension state again and reapplies the whole layout through ApplySettings. It
        /// then reselects the row of the context's selected record when that grid row is not
        /// already selected, and lets the base grid finish the refresh. A transparent panel colour
        /// leaves the current panel colour unchanged.
        /// </summary>
        internal override void OnContextRefreshed()
        {
            if (IsDisposed)
            {
                return;
            }
            if (context.PanelColor != Color.Transparent)
            {
                SetPanelColor(context.PanelColor);
            }
            extendInfo = context.IsExtended ? context.ExtendInfo : null;
            ApplySettings();
            ContextData record = context.SelectedRecord;
            if (record != null)
            {
                GridRowBase row = GetRow(record.ViewIndex);
                if (row != null && !row.IsSelected)
                {
                    SelectedRowIndex = row.Index;
                }
            }
            base.OnContextRefreshed();
        }

        /// <summary>
        /// A lighter rebuild than OnContextRefreshed: columns, plus fields when the view version
        /// moved, without row heights, row count or font.
        /// </summary>
        internal void RefreshAfterChange()
        {
            BuildColumns();
            RebuildIfVersionChanged();
        }

        /// <summary>
        /// Rebuilds fields only when the context's ViewVersion differs from the one last seen. The
        /// first rebuild of a tree view creates the tree-state map. The map is never reset here, so
        /// node expansion carries over between rebuilds.
        /// </summary>
        private void RebuildIfVersionChanged()
        {
            if (viewVersion == context.ViewVersion)
            {
                return;
            }
            tableView.BuildFields();
            if (tableView.IsTreeView && treeStates == null)
            {
                treeStates = new Dictionary<object, TreeNodeState>();
            }
            viewVersion = context.ViewVersion;
        }

        /// <summary>
        /// The axis scroll position is restored before the base grid's initial layout runs.
        /// </summary>
        internal override void PerformInitialLayout()
        {
            RestoreAxisPosition();
            base.PerformInitialLayout();
        }

        /// <summary>
        /// Closes any in-place edit, then refreshes.
        /// </summary>
        internal void RefreshAll()
        {
            EndEdit();
            RefreshView();
        }

        /// <summary>
        /// Fills the row for the view record at index and ignores out-of-range indexes. An
        /// exception from UpdateRow is shown as a warning telling the user to reopen the sheet
        /// because the context's data area changed, instead of escaping from painting.
        /// </summary>
        protected override void PaintRecord(int index)
        {
            List<ContextData> records = context.ViewRecordList;
            if (records.Count == 0 || records.Count <= index || index < 0)
            {
                return;
            }
            ContextData record = records[index];
            try
            {
                UpdateRow(record);
            }
            catch (Exception ex)
            {
                Startup.ShowWarning((LocalizedMessage)("「" + context.Id + "」のデータ領域が変更されているためシートを再表示してください。" + ex.Message), "表形式の描画");
            }
        }

        /// <summary>
        /// Measures the column's content width and stores it on the field at that index, which is
        /// how TopColumnAutoSizeMenuItem_Click sizes columns. Negative indexes and columns without
        /// a field are ignored, although the measurement runs before the index check.
        /// </summary>
        protected override void OnColumnResized(int index)
        {
            int width = MeasureColumnWidth(index);
            if (index < 0)
            {
                return;
            }
            FieldData field = tableView.FindRowField(index);
            if (field == null)
            {
                return;
            }
            field.ColumnWidth = width;
        }

        /// <summary>
        /// Steps the column cursor one column back or forward. It does nothing when no field is
        /// current.
        /// </summary>
        internal void MoveFocus(bool backward)
        {
            if (HasCurrentField)
            {
                if (backward)
                {
                    MoveCurrentColumn(-1);
                    return;
                }
                MoveCurrentColumn(1);
            }
        }

        /// <summary>
        /// Grows or shrinks the base grid's row list to TableView.RowCount. Growth appends null
        /// entries, and shrinking removes from the end. For example, 5 rows and 8 records append 3
        /// nulls, while 8 rows and 5 records remove indexes 7, 6 and 5.
        /// </summary>
        private void SyncRowCount()
        {
            int rowCount = tableView.RowCount;
            int current = Rows.Count;
            if (rowCount == current)
            {
                return;
            }
            if (rowCount > current)
            {
                int added = rowCount - current;
                Rows.Capacity = rowCount;
                for (int index = 0; index < added; index++)
                {
                    Rows.Add(null);
                }
                return;
            }
            while (rowCount < current)
            {
                current--;
                Rows.RemoveAt(current);
            }
        }

        /// <summary>
        /// Rebuilds the grid columns from the field list in two passes. The first pass sizes the
        /// ColumnCell pool and configures each cell from its field: width, edit permission, sort
        /// indicator, timeline colours and a list-box editor. The second pass groups consecutive
        /// fields with the same ColumnIndex into one grid column. With several header lines that
        /// column is a MergedColumnCell holding one cell per line; with one line the cell itself is
        /// the column. Finally surplus columns are removed and the frozen columns are set.
        /// </summary>
        private void BuildColumns()
        {
            tableView.BuildFields();
            List<FieldData> fields = tableView.FieldList;
            int fieldCount = fields.Count;
            if (fieldCount > columnCells.Count)
            {
                int added = fieldCount - columnCells.Count;
                columnCells.Capacity = fieldCount;
                for (int index = 0; index < added; index++)
                {
                    columnCells.Add(NewColumn() as ColumnCell);
                }
            }
            else if (fieldCount < columnCells.Count)
            {
                while (fieldCount < columnCells.Count)
                {
                    columnCells.RemoveAt(columnCells.Count - 1);
                }
            }
            int headerLines = tableView.HeaderLines;
            HeaderLineCount = headerLines;
            for (int index = 0; index < fields.Count; index++)
            {
                FieldData field = fields[index];
                ColumnCell cell = columnCells[index];
                cell.Field = field;
                // Button fields are excluded here even when they are also property fields.
                if (!(field is ButtonField) && field is PropertyField propertyField)
                {
                    Context.Property property = propertyField.ColumnProperty;
                    // A width of -1 means not yet measured. The header text width, never below the
                    // minimum column width, is then stored back into the property.
                    if (property.Width == -1)
                    {
                        int width = MeasureTextWidth(field.Text);
                        property.Width = width;
                    }
                    cell.IsUserEditable = context.IsPropertyUserEditable(property);
                    ContextLayout.SortOrder order = context.GetPropertyCommandMode(property);
                    switch (order)
                    {
                        case ContextLayout.SortOrder.Ascending:
                            cell.SortIndicator = SortMark.Ascending;
                            break;
                        case ContextLayout.SortOrder.Descending:
                            cell.SortIndicator = SortMark.Descending;
                            break;
                        default:
                            cell.SortIndicator = SortMark.None;
                            break;
                    }
                    Color foreColor = Color.Empty;
                    Color backColor = Color.Empty;
                    // Timeline axis columns are coloured by their period and holiday flags. Cells
                    // flagged as merged with the previous one keep empty colours.
                    if (field.FieldType == FieldData.FieldTypes.Extend && extendInfo.AxisHasTimeline)
                    {
                        ExtendField extendField = field as ExtendField;
                        if (!cell.IsMergedWithPrevious)
                        {
                            if (extendField.IsPeriodMarked)
                            {
                                foreColor = Color.DarkGreen;
                                backColor = PeriodBackColor;
                            }
                            else if (extendField.IsHoliday)
                            {
                                foreColor = Color.Red;
                                backColor = HolidayBackColor;
                            }
                        }
                    }
                    else if (!property.ShowColumn)
                    {
                        foreColor = Color.DarkGray;
                    }
                    cell.ForeColor = foreColor;
                    cell.BackColor = backColor;
                    // ListBox editors: an enumerated property needs a CheckedListBox that checks
                    // on a single click, and any other property reuses the existing ListBox or
                    // gets a new one. Every other editor kind drops its attached control.
                    if (property.CellEditor == ContextLayout.ControlKind.ListBox)
                    {
                        ListBox listBox = cell.EditorControl as ListBox;
                        if (property.Enumeration != null)
                        {
                            if (!(listBox is CheckedListBox))
                            {
                                listBox = new CheckedListBox { CheckOnClick = true };
                            }
                        }
                        else if (listBox == null)
                        {
                            listBox = new ListBox();
                        }
                        listBox.BorderStyle = BorderStyle.FixedSingle;
                        listBox.IntegralHeight = false;
                        listBox.ContextMenuStrip = cellMenuStrip;
                        AttachEditorControl(cell, listBox);
                    }
                    else
                    {
                        cell.EditorControl = null;
                    }
                }
            }
            // previousCells[line] holds the last distinct cell placed on each header line, and
            // spans[line] the remaining span taken from a property's Order. Both persist across
            // grid columns, so one cell can occupy the same line in several adjacent columns.
            ColumnCell[] previousCells = new ColumnCell[headerLines];
            int[] spans = new int[headerLines];
            int frozenCount = 0;
            int lastColumnIndex = -1;
            int line = 0;
            int columnPosition = -1;
            for (int index = 0; index < fields.Count; index++)
            {
                FieldData field = fields[index];
                if (lastColumnIndex == -1 || lastColumnIndex != field.ColumnIndex)
                {
                    columnPosition++;
                    line = 0;
                }
                else
                {
                    line++;
                }
                // Fields beyond the header line count for their column are not placed.
                if (line >= headerLines)
                {
                    continue;
                }
                ColumnCell cell = columnCells[index];
                GridColumnBase column;
                // Columns are created on first use and converted in place when the header line
                // count has changed since the last build. A single cell is wrapped into a
                // MergedColumnCell, or a merged column collapses to its first item.
                if (Columns.Count == columnPosition)
                {
                    if (headerLines > 1)
                    {
                        column = new MergedColumnCell();
                        column.Index = columnPosition;
                    }
                    else
                    {
                        column = cell;
                    }
                    Columns.Add(column);
                }
                else
                {
                    column = Columns[columnPosition];
                    if (column is ColumnCell)
                    {
                        if (headerLines > 1)
                        {
                            MergedColumnCell merged = new MergedColumnCell();
                            merged.Index = columnPosition;
                            merged.SetAt(0, column as ColumnCell);
                            column = merged;
                        }
                        else
                        {
                            column = cell;
                        }
                        Columns[columnPosition] = column;
                    }
                    else if (headerLines == 1 && column is MergedColumnCell)
                    {
                        column = (column as MergedColumnCell).GetOrCreate(0);
                        Columns[columnPosition] = column;
                    }
                }
                if (column is MergedColumnCell mergedColumn)
                {
                    Context.Property property = field is PropertyField ? (field as PropertyField).ColumnProperty : null;
                    // While a span from an earlier column is still running on this line, the
                    // spanning cell is placed again here and the current field moves down one
                    // line.
                    if (property != null && spans[line] > 1)
                    {
                        spans[line]--;
                        mergedColumn.SetAt(line, previousCells[line]);
                        line++;
                    }
                    else if (lastColumnIndex != field.ColumnIndex)
                    {
                        mergedColumn.Items.Clear();
                    }
                    if (cell == null)
                    {
                        mergedColumn.GetOrCreate(line);
                    }
                    else
                    {
                        mergedColumn.SetAt(line, cell);
                    }
                    // A property's Order sets how many columns its cell spans on this line. A new
                    // span starts only when no span of 2 or more is still running.
                    if (property != null && line < spans.Length && spans[line] < 2)
                    {
                        spans[line] = property.Order;
                    }
                    if (line < spans.Length)
                    {
                        ColumnCell previous = previousCells[line];
                        if (previous != null)
                        {
                            // Adjacent cells on one line with equal non-null text are merged,
                            // except label cells and cells on the last header line. The earlier
                            // cell is reused in this column and flagged IsMergedWithPrevious.
                            if (previous.CellKind != ContextLayout.ControlKind.Label && cell.Text != null && previous.Text == cell.Text && line < previousCells.Length - 1)
                            {
                                previous.IsMergedWithPrevious = true;
                                mergedColumn.SetAt(line, previous);
                            }
                            else
                            {
                                previous.IsMergedWithPrevious = false;
                                previousCells[line] = cell;
                            }
                        }
                        else
                        {
                            previousCells[line] = cell;
                        }
                    }
                    // Timeline axis columns turn off merging for the whole merged column.
                    if (field is ExtendField && extendInfo.AxisHasTimeline)
                    {
                        mergedColumn.AllowMerge = false;
                    }
                }
                lastColumnIndex = field.ColumnIndex;
                // frozenCount ends one past the last grid column that contains a non-extended
                // header field, so every column up to it is frozen.
                if (!(field is ExtendField) && field is HeaderField)
                {
                    frozenCount = columnPosition + 1;
                }
            }
            // columnPosition becomes the number of grid columns used, and any columns beyond it
            // are removed.
            columnPosition++;
            while (columnPosition < Columns.Count)
            {
                Columns.RemoveAt(Columns.Count - 1);
            }
            if (frozenCount > 0)
            {
                SetFrozenColumns(frozenCount);
            }
            else if (frozenCount == fieldCount)
            {
                SetFrozenColumns(0);
            }
            // Extended contexts keep the line count set by InitializeRowHeights.
            if (!context.IsExtended)
            {
                LineCount = tableView.CellLines;
            }
        }

        /// <summary>
        /// Fills one tree row from its record. It returns early when the row's version already
        /// matches the newer of the context's and the content context's view versions. Otherwise it
        /// sets the status colour and message, links the row into the tree-state map, and writes
        /// every grid column's cells. Header columns show extension property names, normal and
        /// button columns fill one cell or one per merged item, and extended columns fill one cell
        /// per extension field from the axis record and collect Gantt bars.
        /// </summary>
        private void UpdateRow(ContextData record)
        {
            if (record == null)
            {
                return;
            }
            TreeRecordRow row = GetRow(record.ViewIndex) as TreeRecordRow;
            if (row == null)
            {
                return;
            }
            uint version = context.ViewVersion;
            if (context.IsExtended)
            {
                Context content = context.ExtendInfo.ContentContext;
                if (version < content.ViewVersion)
                {
                    version = content.ViewVersion;
                }
            }
            if (row.Version == version)
            {
                return;
            }
            row.Version = context.ViewVersion;
            // Gantt bars are computed only outside trial licences, matching the check in
            // OverlayHandler.
            bool ganttEnabled = !Startup.LicenseService.isTrial;
            row.StatusMessage = null;
            bool isConnect = context.ContextType == Context.UseType.Connect;
            Color statusColor;
            // Status colour precedence: for Connect contexts, inserted and then updated records
            // come first. For any context, an element with errors turns the row indian red and its
            // error detail becomes the row's status message.
            if (isConnect && record.IsInserted)
            {
                statusColor = Color.ForestGreen;
            }
            else if (isConnect && record.IsUpdated)
            {
                statusColor = Color.LightGreen;
            }
            else if (record.Element.HasErrors)
            {
                statusColor = Color.IndianRed;
                row.StatusMessage = record.Element.GetErrorDetail();
            }
            else
            {
                statusColor = Color.Transparent;
            }
            row.StatusColor = statusColor;
            // A row still flagged selected after the selection was cleared is unflagged.
            if (row.IsSelected && SelectedRowIndex == -1)
            {
                row.IsSelected = false;
            }
            row.DataItem = record;
            record.ApplyEmphasisConditions();
            ExpressionEvaluator evaluator = ExpressionEvaluator.Create(context, record, null);
            // Tree linking: a record seen for the first time gets a new node with the current
            // default expansion. The node is attached to the node found under the value of the
            // tree parent property. It is detached when that value is null or names a key not yet
            // in the map.
            if (treeStates != null)
            {
                object key = record.GetKeyValue();
                if (!treeStates.TryGetValue(key, out TreeNodeState state))
                {
                    state = new TreeNodeState();
                    treeStates[key] = state;
                    state.IsExpanded = treeExpanded;
                }
                row.TreeState = state;
                object parentKey = record[tableView.TreeParentProperty];
                if (!Model.IsNull(parentKey) && treeStates.TryGetValue(parentKey, out TreeNodeState parentState))
                {
                    if (state.Parent != parentState)
                    {
                        parentState.AddChild(state);
                    }
                }
                else if (state.Parent != null)
                {
                    state.SetParent(null);
                }
            }
            List<FieldData> extendFields = extendInfo != null ? extendInfo.GetFieldList() : null;
            // Counts the header, normal, button and extended columns processed. In SkipColumns
            // mode it is also the packed grid position used for extended cells.
            int columnPosition = 0;
            foreach (GridColumnBase column in Columns)
            {
                // Columns without a cell reference for this row are skipped.
                CellReference reference = GetCellReference(record.ViewIndex, column.FieldPosition);
                if (reference == null)
                {
                    continue;
                }
                ColumnCell cell;
                if (column is MergedColumnCell)
                {
                    cell = (column as MergedColumnCell).LastItem;
                }
                else if (column is ColumnCell)
                {
                    cell = column as ColumnCell;
                }
                else
                {
                    continue;
                }
                FieldData field = cell.Field;
                if (field == null)
                {
                    continue;
                }
                switch (field.FieldType)
                {
                    case FieldData.FieldTypes.Header:
                        {
                            reference.IsSingleCell = false;
                            if (extendInfo != null)
                            {
                                // Each sub-cell shows an extension property's display name as a
                                // read-only label, with its Data pointing at that field.
                                int cellIndex = 0;
                                foreach (FieldData extendField in extendFields)
                                {
                                    if (reference.CellCount <= cellIndex)
                                    {
                                        break;
                                    }
                                    Context.Property property = extendField is PropertyField ? (extendField as PropertyField).ColumnProperty : null;
                                    FieldCell fieldCell = reference.GetCell(cellIndex++) as FieldCell;
                                    fieldCell.CellKind = ContextLayout.ControlKind.Label;
                                    if (property != null)
                                    {
                                        fieldCell.Value = property.DisplayName;
                                    }
                                    fieldCell.Data = extendField;
                                    fieldCell.IsEditable = false;
                                }
                            }
                            columnPosition++;
                            break;
                        }
                    case FieldData.FieldTypes.Normal:
                    case FieldData.FieldTypes.Button:
                        {
                            int cellCount = reference.CellCount;
                            // A merged column with more than one item spreads its fields over the
                            // sub-cells, and sub-cells beyond the item count are cleared.
                            bool isMerged = reference.Column is MergedColumnCell && (reference.Column as MergedColumnCell).Items.Count > 1;
                            if (isMerged)
                            {
                                reference.IsSingleCell = false;
                                int cellIndex = 0;
                                foreach (ColumnCell subCell in (reference.Column as MergedColumnCell).Items)
                                {
                                    if (cellCount <= cellIndex)
                                    {
                                        break;
                                    }
                                    FieldData subField = subCell.Field;
                                    FieldCell fieldCell = reference.GetCell(cellIndex++) as FieldCell;
                                    UpdateCell(fieldCell, evaluator, subField);
                                }
                                while (cellIndex < cellCount)
                                {
                                    (reference.GetCell(cellIndex) as FieldCell).ClearCell();
                                    cellIndex++;
                                }
                            }
                            else
                            {
                                reference.IsSingleCell = true;
                                UpdateCell(reference.MainCell as FieldCell, evaluator, cell.Field);
                            }
                            columnPosition++;
                            break;
                        }
                    case FieldData.FieldTypes.Extend:
                        {
                            // With SkipColumns, an axis record whose values for this row are all
                            // empty gets no grid column. Otherwise its cells go into the next
                            // packed position, so populated axis records sit side by side.
                            if (extendInfo.SkipColumns)
                            {
                                object[] values = extendInfo.ReadRowValues(field as ExtendField, record);
                                bool allEmpty = true;
                                for (int valueIndex = 0; valueIndex < values.Length; valueIndex++)
                                {
                                    if (!Model.IsNullOrEmpty(values[valueIndex]))
                                    {
                                        allEmpty = false;
                                        break;
                                    }
                                }
                                if (allEmpty)
                                {
                                    break;
                                }
                                reference = GetCellReference(record.ViewIndex, columnPosition);
                            }
                            columnPosition++;
                            reference.IsSingleCell = false;
                            if (extendInfo != null)
                            {
                                // Extended cells read their values through an evaluator bound to
                                // this record and the field's axis record index.
                                RecordIndexEvaluator indexEvaluator = new RecordIndexEvaluator(context, record, (field as ExtendField).SourceRowIndex, null);
                                int cellIndex = 0;
                                foreach (FieldData extendField in extendFields)
                                {
                                    if (reference.CellCount <= cellIndex)
                                    {
                                        break;
                                    }
                                    FieldCell fieldCell = reference.GetCell(cellIndex++) as FieldCell;
                                    UpdateCell(fieldCell, indexEvaluator, extendField);
                                    if (ganttEnabled && extendField.CellType == ContextLayout.ControlKind.Gantt)
                                    {
                                        Context.Property property = extendField is PropertyField ? (extendField as PropertyField).ColumnProperty : null;
                                        if (property != null)
                                        {
                                            UpdateGanttBar(fieldCell, indexEvaluator, property, row);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            // In SkipColumns mode the columns left after the packed ones are blanked, so values
            // from an earlier layout do not stay visible.
            if (extendInfo != null && extendInfo.SkipColumns)
            {
                for (int fieldTotal = tableView.FieldList.Count; columnPosition < fieldTotal; columnPosition++)
                {
                    CellReference reference = GetCellReference(record.ViewIndex, columnPosition);
                    int cellIndex = 0;
                    foreach (FieldData extendField in extendFields)
                    {
                        if (reference.CellCount <= cellIndex)
                        {
                            break;
                        }
                        (reference.GetCell(cellIndex++) as FieldCell).Value = null;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the cell that represents a grid column: the last item of a merged column, the
        /// column itself for a plain cell, and null otherwise.
        /// </summary>
        private ColumnCell GetColumnCell(GridColumnBase column, TreeRecordRow row)
        {
            ColumnCell cell;
            if (column is MergedColumnCell)
            {
                cell = (column as MergedColumnCell).LastItem;
            }
            else if (column is ColumnCell)
            {
                cell = column as ColumnCell;
            }
            else
            {
                cell = null;
            }
            return cell;
        }

        /// <summary>
        /// Keeps one GanttBarInfo per axis record key in the row's bar map, creating the map and
        /// the row's OverlayHandler on first use. An empty property value removes the bar. A
        /// TimeSpan value gives a bar that starts at the axis period of the record index and lasts
        /// that duration. Any other value is looked up in the extension's Gantt context, whose
        /// record supplies duration, content, label and colour. Records with an empty key are
        /// skipped.
        /// </summary>
        private void UpdateGanttBar(FieldCell cell, RecordIndexEvaluator evaluator, Context.Property property, TreeRecordRow row)
        {
            object key = evaluator.GetKeyValue();
            if (Model.IsNullOrEmpty(key))
            {
                return;
            }
            object value = evaluator.GetPropertyValue(property);
            Dictionary<object, GanttBarInfo> bars = row.GanttBars;
            if (bars == null)
            {
                bars = new Dictionary<object, GanttBarInfo>();
                row.GanttBars = bars;
                row.Overlay = new OverlayHandler(this);
            }
            if (!Model.IsNullOrEmpty(value))
            {
                if (!bars.TryGetValue(key, out GanttBarInfo bar))
                {
                    bar = new GanttBarInfo();
                    bar.Row = row;
                    bar.Record = evaluator.CurrentRecord;
                    bars[key] = bar;
                }
                bar.Cell = cell;
                TimeSpan duration;
                if (property.DataType == Model.DataTypes.TimeSpan && Model.TryCastTimeSpan(value, out duration))
                {
                    int startIndex = evaluator.recordIndex;
                    Context.PeriodClass period = extendInfo.AxisContext.PeriodInfo;
                    // EndColumn is the last period index that starts before the end time. For
                    // example, with daily periods, start index 10 and a 3-day duration, periods
                    // 10, 11 and 12 start before the end, span reaches 2 and EndColumn is 12. A
                    // zero duration gives EndColumn = StartColumn - 1.
                    DateTime start = period.AddPeriods(startIndex);
                    bar.StartTime = start;
                    bar.StartColumn = startIndex;
                    DateTime end = start.Add(duration);
                    bar.EndTime = end;
                    int index = startIndex;
                    int span = -1;
                    while (period.AddPeriods(index++) < end)
                    {
                        span++;
                    }
                    bar.EndColumn = startIndex + span;
                    return;
                }
                if (extendInfo != null && extendInfo.GanttContext != null)
                {
                    // The Gantt context is indexed by the property value. Without a match the bar
                    // keeps its earlier timing, or its default values when it was just created.
                    ContextData ganttRecord = extendInfo.GanttContext[value];
                    if (ganttRecord != null)
                    {
                        // The Gantt record's columns are read by fixed names for duration,
                        // content, label and colour.
                        Model.TryCastTimeSpan(ganttRecord["期間"], out duration);
                        string content = Model.CastString(ganttRecord["内容"]);
                        string label = Model.CastString(ganttRecord["ラベル"]);
                        string colorText = Model.CastString(ganttRecord["色"]);
                        bar.Content = content;
                        bar.Label = label;
                        int startIndex = evaluator.recordIndex;
                        Context.PeriodClass period = extendInfo.AxisContext.PeriodInfo;
                        DateTime start = period.AddPeriods(startIndex);
                        bar.StartTime = start;
                        bar.StartColumn = startIndex;
                        DateTime end = start.Add(duration);
                        bar.EndTime = end;
                        int index = startIndex;
                        int span = -1;
                        while (period.AddPeriods(index++) < end)
                        {
                            span++;
                        }
                        bar.EndColumn = startIndex + span;
                        try
                        {
                            // Colour text that cannot be parsed becomes Transparent. That is not
                            // Color.Empty, so PaintGanttBars uses it in place of the palette
                            // colour.
                            bar.BarColor = ColorTranslator.FromHtml(colorText);
                        }
                        catch (Exception)
                        {
                            bar.BarColor = Color.Transparent;
                        }
                    }
                }
            }
            else
            {
                bars.Remove(key);
            }
        }

        /// <summary>
        /// Writes one field's value and styling into a cell. Button fields show their command's
        /// button text, and other non-property fields leave the cell unchanged. For properties it
        /// sets the combo source, editor kind, colours and highlight, then converts the value for
        /// display according to the editor kind.
        /// </summary>
        private void UpdateCell(FieldCell cell, ExpressionEvaluator evaluator, FieldData field)
        {
            Context.Property property;
            if (field is PropertyField)
            {
                property = (field as PropertyField).ColumnProperty;
            }
            else
            {
                if (field is ButtonField)
                {
                    cell.Data = field;
                    cell.Value = (field as ButtonField).Command.ButtonText;
                    cell.CellKind = field.CellType;
                }
                return;
            }
            if (property == null)
            {
                return;
            }
            cell.Data = field;
            cell.ComboSource = GetComboItems(property);
            cell.CellKind = property.CellEditor;
            cell.IsEditable = true;
            bool isConnect = context.ContextType == Context.UseType.Connect;
            bool isBold = false;
            int textColorNumber = -1;
            // Back colour rules, in order: Connect contexts mark changed values with palette
            // colour 0, and key cells of records with errors also get colour 0. Otherwise the
            // property's emphasis condition supplies back colour, text colour and bold. Without
            // one the back colour is -1, meaning no palette colour.
            if (isConnect)
            {
                cell.BackColorNumber = evaluator.CurrentRecord.HasChangedValue(property) ? 0 : -1;
            }
            else if (property.IsKey && evaluator.CurrentRecord.Element.HasErrors)
            {
                cell.BackColorNumber = 0;
            }
            else
            {
                EmphasizePropertyCondition condition = context.FindEmphasizeCondition(property, evaluator);
                if (condition != null)
                {
                    cell.BackColorNumber = condition.BackColorNumber;
                    textColorNumber = condition.TextColorNumber;
                    isBold = condition.IsBold;
                }
                else
                {
                    cell.BackColorNumber = -1;
                }
            }
            cell.TextColorNumber = textColorNumber;
            cell.IsBold = isBold;
            if (highlights.TryGetValue(evaluator.CurrentRecord.ViewIndex, out HighlightInfo info))
            {
                cell.IsHighlighted = info.Properties.Contains(property);
            }
            else
            {
                cell.IsHighlighted = false;
            }
            object value = evaluator.GetPropertyValue(property);
            // Reference cells show the value resolved by the add-in view instead of the raw stored
            // value.
            if (property.CellEditor == ContextLayout.ControlKind.Reference)
            {
                value = addinView.ResolveReferenceValue(property, value);
            }
            else if (ContextLayout.IsMediaKind(property.CellEditor))
            {
                // Media cells show a file reference's name, an HTTP URL unchanged, or only the
                // file name of a local path, and an empty string becomes null. For example, a
                // stored dir\a.png displays as a.png.
                if (value is CloudDbConnector.FileReference fileReference)
                {
                    value = fileReference.Name2;
                }
                else
                {
                    string text = Model.CastString(value);
                    if (FileUtils.IsHttpUrl(text))
                    {
                        value = text;
                    }
                    else if (!string.IsNullOrEmpty(text))
                    {
                        value = Path.GetFileName(text);
                    }
                    else
                    {
                        value = null;
                    }
                }
            }
            else if (property.CellEditor == ContextLayout.ControlKind.Percent && string.IsNullOrEmpty(property.Format))
            {
                // A percent cell without a format gets 0% written into the property itself, so the
                // format stays in place after this cell.
                property.Format = "0%";
            }
            cell.Value = value;
        }

        /// <summary>
        /// Returns null for non-combo properties. The cached list's Items is rebuilt from the
        /// enumeration on every call, or set to null when the property has no enumeration.
        /// </summary>
        private ComboItemList GetComboItems(Context.Property property)
        {
            if (property == null || !property.IsComboBox)
            {
                return null;
            }
            if (!comboItems.TryGetValue(property, out ComboItemList items))
            {
                items = new ComboItemList();
                comboItems[property] = items;
            }
            if (property.Enumeration != null)
            {
                items.Items = property.Enumeration.CreateComboBoxItems();
            }
            else
            {
                items.Items = null;
            }
            return items;
        }

        /// <summary>
        /// Factory overrides through which the base grid creates this view's column, row and cell
        /// types.
        /// </summary>
        protected override GridColumnBase CreateColumnCell() => new ColumnCell();

        protected override GridRowBase CreateRow() => new TreeRecordRow(this);

        protected override GridCellBase CreateFieldCell(int index) => new FieldCell(index);

        /// <summary>
        /// Clears the grid rows, then the record and field selection. Setting the record to null
        /// also clears the grid's row selection.
        /// </summary>
        internal void ResetSelection()
        {
            ClearRows();
            ActiveRecord = null;
            CurrentFieldData = null;
        }

        internal void RefreshHeaders()
        {
            RebuildHeaders();
            RefreshColumnHeaders();
        }

        /// <summary>
        /// After the base grid reloads its rows, the context resolves its selected record again.
        /// </summary>
        protected override void OnRowsReloaded()
        {
            context.ReloadSelectedRecord();
        }

        /// <summary>
        /// Base-grid navigation reads records directly from the view record list. GetRecordAt does
        /// no range check, while the next and previous lookups return null at the ends.
        /// </summary>
        protected override object GetRecordAt(int index) => context.ViewRecordList[index];

        protected override object GetNextRecord(int index)
        {
            List<ContextData> records = context.ViewRecordList;
            if (index + 1 < records.Count)
            {
                return records[index + 1];
            }
            return null;
        }

        protected override object GetPreviousRecord(int index)
        {
            List<ContextData> records = context.ViewRecordList;
            if (0 < index)
            {
                return records[index - 1];
            }
            return null;
        }

        /// <summary>
        /// A non-null item must be a ContextData, and its view index is checked through the
        /// index-based overload.
        /// </summary>
        protected override bool IsRecordSelected(object item)
        {
            if (item == null)
            {
                return false;
            }
            ContextData record = item as ContextData;
            return IsRecordSelected(record.ViewIndex);
        }

        /// <summary>
        /// Changes a row's selection only when its state differs, routing the change through
        /// OnRecordSelectionChanged so the context's selection set follows. It returns whether
        /// anything changed, and AffectUnselected uses that to decide whether to refresh.
        /// </summary>
        internal bool SetRecordSelected(ContextData record, bool selected)
        {
            if (record == null)
            {
                return false;
            }
            GridRowBase row = GetRow(record.ViewIndex);
            bool changed = row != null && row.IsSelected != selected;
            if (changed)
            {
                OnRecordSelectionChanged(row, selected);
            }
            return changed;
        }

        /// <summary>
        /// Pastes tab-separated clipboard text starting at the current record and column. Lines
        /// become records and tab-separated parts become fields in field-list order, each cast to
        /// the property's type. Old values are recorded for undo. When the text has more lines than
        /// rows remain below the start, or no record is current, rows are appended, after a
        /// question when a record is current. Overwriting several rows also asks first. All writes
        /// happen in one data batch and one undo group.
        /// </summary>
        private void PasteMenuItem_Click(object sender, EventArgs e)
        {
            // Text without CSV data, pasted while a cell editor is open, goes into the editor
            // instead of the table.
            if (!Clipboard.ContainsText(TextDataFormat.CommaSeparatedValue) && IsEditing)
            {
                PasteToEditor();
                return;
            }
            int startColumn = SelectedColumnIndex;
            // With no column selected, the paste starts at the first field.
            if (startColumn < 0)
            {
                startColumn = 0;
            }
            IDataObject data = Clipboard.GetDataObject();
            if (data == null)
            {
                return;
            }
            if (!CanStartPaste())
            {
                return;
            }
            EndEdit();
            mainFormService.SetWaiting(true);
            string text = (string)data.GetData(DataFormats.Text);
            if (text == null)
            {
                mainFormService.SetWaiting(false);
                return;
            }
            ContextData current = CurrentRecord;
            int startRow = current != null ? current.ViewIndex : -1;
            // Line endings are normalised and one trailing newline is dropped, so a final newline
            // does not add an empty line.
            text = text.Replace("\r\n", "\n");
            if (text.EndsWith("\n"))
            {
                text = text.Substring(0, text.Length - 1);
            }
            string[] lines = text.Split('\n');
            mainForm.DataManager.BeginBatch();
            int recordCount = context.ViewRecordList.Count;
            bool appendRows = false;
            // For example, 10 records, start row 8 and 4 lines need rows 8 to 11. Since 10 < 12,
            // the user is asked whether to add rows. Declining leaves appendRows false, and the
            // loop then stops after the last existing record.
            if (startRow == -1 || recordCount < startRow + lines.Length)
            {
                if (startRow == -1 || Startup.AskYesNo((LocalizedMessage)"貼り付ける内容に合わせて行を追加しますか?", context.DisplayName, "追加"))
                {
                    // With no current record, appending starts after the last record without a
                    // question.
                    if (startRow == -1)
                    {
                        startRow = recordCount;
                    }
                    appendRows = true;
                }
            }
            // A multi-line overwrite needs confirmation. Declining closes the batch and ends the
            // wait state before returning.
            if (!appendRows && lines.Length > 1 && !Startup.AskYesNo((LocalizedMessage)"選択行を起点に複数行が上書きされます。貼り付けますか?", context.DisplayName, "貼り付け"))
            {
                mainForm.DataManager.EndBatch();
                mainFormService.SetWaiting(false);
                return;
            }
            UndoService undo = mainForm.GetService<UndoService>();
            undo.BeginGroup();
            List<ContextData> records = context.ViewRecordList;
            for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                ContextData record;
                bool inserted;
                Dictionary<Context.Property, object> oldValues;
                // Past the end of the list a new record is added when appending is allowed;
                // otherwise the loop stops.
                if (startRow + lineIndex >= records.Count)
                {
                    if (!appendRows)
                    {
                        break;
                    }
                    record = context.AddRecord();
                    oldValues = null;
                    inserted = true;
                }
                else
                {
                    record = records[startRow + lineIndex];
                    oldValues = new Dictionary<Context.Property, object>();
                    inserted = false;
                }
                string[] cells = lines[lineIndex].Split('\t');
                List<FieldData> fields = tableView.FieldList;
                for (int cellIndex = 0; cellIndex < cells.Length; cellIndex++)
                {
                    // Parts beyond the last field are dropped.
                    if (startColumn + cellIndex >= fields.Count)
                    {
                        break;
                    }
                    FieldData field = fields[startColumn + cellIndex];
                    Context.Property property = field is PropertyField ? (field as PropertyField).ColumnProperty : null;
                    if (property != null)
                    {
                        Model.TryCastObject(property, cells[cellIndex], out object value);
                        // Old values are captured only for existing records, because inserted
                        // records are undone as a whole insert.
                        if (oldValues != null)
                        {
                            oldValues[property] = record[property];
                        }
                        record.SetPropertyValueSafe(property, value, true);
                        record.RefreshPropertyState(property);
                    }
                }
                if (inserted)
                {
                    undo.AddInsertAction(record);
                }
                else
                {
                    undo.RecordValues(record, oldValues);
                }
            }
            // The context is touched, then the undo group and the batch are closed before the view
            // and rows are refreshed.
            context.Touch();
            undo.EndGroup();
            mainForm.DataManager.EndBatch();
            EndEdit();
            RefreshView();
            RefreshRows();
            RestoreFocus();
            mainFormService.SetWaiting(false);
        }

        private void InsertRecordMenuItem_Click(object sender, EventArgs e)
        {
            if (addinView != null)
            {
                addinView.InsertRecord();
            }
        }

        /// <summary>
        /// Removes the property behind the current column after a chain of guards. Extended columns
        /// cannot be removed. A header column removes the extension property on the current
        /// sub-row, but refuses when it is the only one. Other properties are refused when they key
        /// the extension, belong to a template or are time-series properties. Each refusal shows a
        /// warning and changes nothing.
        /// </summary>
        private void ColRemovePropertyMenuItem_Click(object sender, EventArgs e)
        {
            if (currentField == null)
            {
                return;
            }
            if (currentField.FieldType == FieldData.FieldTypes.Extend)
            {
                Startup.ShowWarning((LocalizedMessage)"展開された項目は削除できません。", addinView);
                return;
            }
            if (currentField.FieldType == FieldData.FieldTypes.Header)
            {
                if (CurrentSubRow < 0)
                {
                    return;
                }
                Context.Property[] properties = extendInfo.GetPropertyArray(true);
                if (properties.Length == 1)
                {
                    Startup.ShowWarning((LocalizedMessage)"展開内容の項目は1つ以上定義する必要があります。", addinView);
                    return;
                }
                Context.Property headerProperty = properties[CurrentSubRow];
                addinView.RemoveProperty(headerProperty);
                return;
            }
            Context.Property property = currentField is PropertyField ? (currentField as PropertyField).ColumnProperty : null;
            if (property == null)
            {
                return;
            }
            if (context.IsKeyUsedByExtension(property))
            {
                Startup.ShowWarning((LocalizedMessage)"展開内容のキーとなっているため削除できません。", addinView);
                return;
            }
            if (property.IsTemplate)
            {
                Startup.ShowWarning((LocalizedMessage)"テンプレートの一部であるため削除できません。", addinView);
                return;
            }
            if (property.IsTimeProperty)
            {
                Startup.ShowWarning((LocalizedMessage)"時系列データの一部であるため削除できません。", addinView);
                return;
            }
            addinView.RemoveProperty(property);
        }

        /// <summary>
        /// Shared by the single-column and all-columns items, which it tells apart by the sender. A
        /// property of the extension's content context is treated as a row height stored in
        /// Sequence, and any other property as a column width stored in Width. The single item also
        /// updates the grid column and, for extended contexts, the minimum width in the axis or own
        /// layout. The all-columns item sets every field and grid column to the entered size.
        /// Non-numeric input changes nothing.
        /// </summary>
        private void SetWidthMenuItem_Click(object sender, EventArgs e)
        {
            Context.Property property = GetCurrentProperty();
            if (property == null)
            {
                return;
            }
            bool isHeight = context.IsExtended && context.ExtendInfo.ContentContext == property.Context;
            int currentValue;
            string caption;
            if (isHeight)
            {
                currentValue = property.Sequence;
                caption = "行の高さ";
            }
            else
            {
                currentValue = property.Width;
                caption = "列の幅";
            }
            InputDialog dialog = new InputDialog(caption + "(ピクセル単位)の入力");
            dialog.InputText = currentValue.ToString();
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            if (!int.TryParse(dialog.InputText, out int size))
            {
                return;
            }
            if (sender == colSetWidthMenuItem)
            {
                if (isHeight)
                {
                    property.Sequence = size;
                }
                else
                {
                    property.Width = size;
                    // Columns is indexed by the field's RowIndex, the same index FieldPosition
                    // reports.
                    Columns[currentField.RowIndex].Width = size;
                    if (context.IsExtended)
                    {
                        if (currentField.FieldType == FieldData.FieldTypes.Extend)
                        {
                            Context axis = extendInfo.AxisContext;
                            if (axis.StoreState != null)
                            {
                                axis.StoreState.MinimumWidth = size;
                            }
                        }
                        else if (context.StoreState != null)
                        {
                            context.StoreState.MinimumWidth = size;
                        }
                    }
                }
            }
            else
            {
                foreach (FieldData field in tableView.FieldList)
                {
                    field.ColumnWidth = size;
                    Columns[field.RowIndex].Width = size;
                }
            }
            project.MarkDirty();
            OnContextRefreshed();
        }

        /// <summary>
        /// Shared by the column and title menus. On a header column it adds a new extension
        /// property; otherwise the add-in view runs its general add-property action.
        /// </summary>
        private void AddPropertyMenuItem_Click(object sender, EventArgs e)
        {
            if (addinView == null)
            {
                return;
            }
            if (currentField != null && currentField.FieldType == FieldData.FieldTypes.Header)
            {
                addinView.AddExtendProperty();
                return;
            }
            addinView.ExecuteAction(ActionKind.AddProperty);
        }

        /// <summary>
        /// Auto-sizes every column through OnColumnResized, which measures and stores each field's
        /// width. It then ends editing and rebuilds the layout so the new widths show.
        /// </summary>
        private void TopColumnAutoSizeMenuItem_Click(object sender, EventArgs e)
        {
            foreach (GridColumnBase column in Columns)
            {
                OnColumnResized(column.Index);
            }
            EndEdit();
            OnContextRefreshed();
        }

        private void TopGoCurrentMenuItem_Click(object sender, EventArgs e)
        {
            OnGoToCurrentField();
        }

        /// <summary>
        /// The toggle-all item appears only in tree view, and its label names the action the next
        /// click performs.
        /// </summary>
        private void TopMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            bool isTree = tableView.IsTreeView;
            if (isTree)
            {
                topToggleAllTreeMenuItem.Text = treeExpanded ? "ツリー全折りたたみ(&T)" : "ツリー全展開(&T)";
            }
            topToggleAllTreeMenuItem.Visible = isTree;
        }

        /// <summary>
        /// Flips the default expansion and applies it recursively from every root node. Nodes
        /// created later start in the new state too, because UpdateRow reads treeExpanded.
        /// </summary>
        private void TopToggleAllTreeMenuItem_Click(object sender, EventArgs e)
        {
            treeExpanded = !treeExpanded;
            foreach (TreeNodeState state in treeStates.Values)
            {
                if (state.Parent == null)
                {
                    if (treeExpanded)
                    {
                        state.Expand(true);
                    }
                    else
                    {
                        state.Collapse(true);
                    }
                }
            }
            RefreshView();
        }

        /// <summary>
        /// Runs as the column strip opens, after ShowColumnMenu, and refines its choices. Holding
        /// Shift swaps the single-column width item for the all-columns one. The guide item needs a
        /// property description and the enumeration item needs an enumeration. Sorting, filtering
        /// and grouping are limited to normal fields, hide and remove to normal and header fields,
        /// and join, split and span to normal or button fields in an editable layout. Join-left is
        /// not offered on the first column, and split or span needs a merged column with several
        /// items.
        /// </summary>
        private void ColumnMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            bool shift = (ModifierKeys & Keys.Shift) == Keys.Shift;
            colSetWidthMenuItem.Visible = !shift;
            colSetAllWidthMenuItem.Visible = shift;
            bool hasDescription = false;
            bool hasEnumeration = false;
            if (currentField != null)
            {
                Context.Property property = currentField is PropertyField ? (currentField as PropertyField).ColumnProperty : null;
                if (property != null)
                {
                    hasDescription = !string.IsNullOrEmpty(property.Description);
                    hasEnumeration = property.Enumeration != null;
                }
            }
            colShowGuidMenuItem.Visible = hasDescription;
            colSplitter2.Visible = hasDescription;
            colEnumMenuItem.Visible = hasEnumeration;
            FieldData.FieldTypes fieldType = currentField.FieldType;
            bool isNormal = fieldType == FieldData.FieldTypes.Normal;
            bool isButton = fieldType == FieldData.FieldTypes.Button;
            bool isHeader = fieldType == FieldData.FieldTypes.Header;
            bool layoutEditable = mainForm.IsLayoutEditable;
            colHideColumnMenuItem.Visible = isNormal | isHeader;
            colRemovePropertyMenuItem.Visible = isNormal | isHeader;
            MergedColumnCell merged = CurrentColumn as MergedColumnCell;
            bool hasMerged = merged != null && merged.Items.Count > 1;
            bool isFirstColumn = currentField.ColumnIndex == 0;
            colSortAscendingMenuItem.Visible = isNormal;
            colSortDescendingMenuItem.Visible = isNormal;
            colFilterMenuItem.Visible = isNormal;
            colCancelFilterMenuItem.Visible = isNormal;
            colGroupRecordsMenuItem.Visible = isNormal;
            colSpliterMenuItem1.Visible = isNormal;
            bool isCellColumn = isNormal | isButton;
            colSpliterMenuItem3.Visible = layoutEditable & isCellColumn;
            colJoinLeftMenuItem.Visible = layoutEditable & isCellColumn && !isFirstColumn;
            colDisjoinRightMenuItem.Visible = layoutEditable & isCellColumn & hasMerged;
            colMergeSpanMenuItem.Visible = layoutEditable & isCellColumn & hasMerged;
        }

        /// <summary>
        /// Wraps ToggleSort in the wait state. The descending handler below does the same.
        /// </summary>
        private void ColSortAscendingMenuItem_Click(object sender, EventArgs e)
        {
            if (currentField == null)
            {
                return;
            }
            mainFormService.SetWaiting(true);
            ToggleSort(ContextLayout.SortOrder.Ascending);
            mainFormService.SetWaiting(false);
        }

        private void ColSortDescendingMenuItem_Click(object sender, EventArgs e)
        {
            if (currentField == null)
            {
                return;
            }
            mainFormService.SetWaiting(true);
            ToggleSort(ContextLayout.SortOrder.Descending);
            mainFormService.SetWaiting(false);
        }

        /// <summary>
        /// Choosing the order already set removes the property's sort key; otherwise the new order
        /// is set. The data is regenerated either way. For example, clicking ascending twice on one
        /// column returns it to unsorted.
        /// </summary>
        private void ToggleSort(ContextLayout.SortOrder order)
        {
            EndEdit();
            Context.Property property = currentField is PropertyField ? (currentField as PropertyField).ColumnProperty : null;
            if (property == null)
            {
                return;
            }
            if (context.GetPropertyCommandMode(property) == order)
            {
                context.RemoveSortKey(property, true);
            }
            else
            {
                context.SetPropertySortBinding(property, order);
            }
            RegenerateData();
        }

        /// <summary>
        /// Refreshes the titles only when the display-name editor reports a change.
        /// </summary>
        private void ColEditPropertyDisplayNameMenuItem_Click(object sender, EventArgs e)
        {
            Context.Property property = GetCurrentProperty();
            if (mainForm.EditDisplayName(property, true))
            {
                addinView.RefreshTitles();
            }
        }

        private void ColPropertySettingsMenuItem_Click(object sender, EventArgs e)
        {
            Context.Property property = GetCurrentProperty();
            if (property == null)
            {
                return;
            }
            mainForm.ShowPropertySettings(property);
        }

        /// <summary>
        /// Grouping installs a PropertyBinding for the property as the sort binding and regenerates
        /// the data, all within the wait state.
        /// </summary>
        private void ColGroupRecordsMenuItem_Click(object sender, EventArgs e)
        {
            Context.Property property = GetCurrentProperty();
            if (property == null)
            {
                return;
            }
            mainFormService.SetWaiting(true);
            EndEdit();
            PropertyBinding binding = new PropertyBinding(property);
            context.SetSortBinding(binding);
            RegenerateData();
            mainFormService.SetWaiting(false);
        }

        /// <summary>
        /// Clears the user filters, sort key and group key for the current property, regenerates
        /// the data, and refreshes the filter view and the grid. Header columns are left alone.
        /// </summary>
        private void ColCancelFilterMenuItem_Click(object sender, EventArgs e)
        {
            if (currentField.FieldType == FieldData.FieldTypes.Header)
            {
                return;
            }
            mainFormService.SetWaiting(true);
            Context.Property property = GetCurrentProperty();
            context.ReleaseUserFilters(property);
            context.RemoveSortKey(property, false);
            context.RemoveGroupKey(property, false);
            context.GenerateData();
            NotifyFilterChanged();
            RefreshAll();
            mainFormService.SetWaiting(false);
        }

        /// <summary>
        /// Hides the column by clearing ShowColumn and drops currentField directly rather than
        /// through CurrentFieldData, so the base grid's column index is not reset here.
        /// </summary>
        private void ColHideColumnMenuItem_Click(object sender, EventArgs e)
        {
            Context.Property property = GetCurrentProperty();
            if (property == null)
            {
                return;
            }
            property.ShowColumn = false;
            currentField = null;
            context.GenerateData();
            NotifyFilterChanged();
            RefreshAll();
        }

        /// <summary>
        /// Shared by the column and cell filter items.
        /// </summary>
        private void FilterMenuItem_Click(object sender, EventArgs e)
        {
            AddFilterFromCell();
        }

        /// <summary>
        /// Shows the property's description in the tooltip just below the current column header,
        /// titled with its display name. RefreshView and OnHideTooltips hide it again.
        /// </summary>
        private void ColShowGuidMenuItem_Click(object sender, EventArgs e)
        {
            Context.Property property = GetCurrentProperty();
            if (property == null)
            {
                return;
            }
            toolTip.ToolTipTitle = property.DisplayName;
            ColumnLayout layout = CurrentColumnLayout();
            Point location = new Point(layout.Bounds.Left, layout.Bounds.Bottom);
            toolTip.Show(property.Description, this, location);
        }

        /// <summary>
        /// An enumeration without its own context is stored in the enumeration dialog's static
        /// field and the property panel is opened. Otherwise the enumeration's context is shown.
        /// </summary>
        private void ColEnumMenuItem_Click(object sender, EventArgs e)
        {
            Context.Property property = GetCurrentProperty();
            if (property == null)
            {
                return;
            }
            Enumeration enumeration = property.Enumeration;
            if (enumeration.EnumContext == null)
            {
                EnumerationDialog.rememberedEnumeration = enumeration;
                mainForm.ShowPropertyPanel();
                return;
            }
            mainForm.ShowContext(enumeration.EnumContext);
        }

        /// <summary>
        /// Moves the current field into the previous grid column. It decrements ColumnIndex on that
        /// field and on every field after it in the list, so later columns shift left with it. For
        /// example, indexes 0, 1, 2, 3 with the current field at 2 become 0, 1, 1, 2. BuildColumns
        /// runs through RefreshView.
        /// </summary>
        private void ColJoinLeftMenuItem_Click(object sender, EventArgs e)
        {
            if (currentField.ColumnIndex == 0)
            {
                return;
            }
            int shift = 0;
            foreach (FieldData field in tableView.FieldList)
            {
                if (field == currentField)
                {
                    shift--;
                }
                if (shift < 0)
                {
                    field.ColumnIndex = field.ColumnIndex + shift;
                }
            }
            tableView.BuildFields();
            RefreshView();
        }

        /// <summary>
        /// Inverse of joining: it increments ColumnIndex on the current field and every later
        /// field, so the current field starts a new grid column. For example, 0, 1, 1, 2 with the
        /// current field at the second 1 become 0, 1, 2, 3. This needs a merged column with at
        /// least two items.
        /// </summary>
        private void ColDisjoinRightMenuItem_Click(object sender, EventArgs e)
        {
            MergedColumnCell merged = CurrentColumn as MergedColumnCell;
            if (merged == null)
            {
                return;
            }
            if (merged.Items.Count < 2)
            {
                return;
            }
            int shift = 0;
            foreach (FieldData field in tableView.FieldList)
            {
                if (field == currentField)
                {
                    shift++;
                }
                if (shift > 0)
                {
                    field.ColumnIndex = field.ColumnIndex + shift;
                }
            }
            tableView.BuildFields();
            BuildColumns();
            RefreshView();
        }

        /// <summary>
        /// Asks how many columns the current property's cell should span and stores the answer in
        /// the property's Order, the value BuildColumns copies into spans. Non-numeric input
        /// changes nothing, and values below 1 become 1.
        /// </summary>
        private void ColMergeSpanMenuItem_Click(object sender, EventArgs e)
        {
            MergedColumnCell merged = CurrentColumn as MergedColumnCell;
            if (merged == null)
            {
                return;
            }
            if (merged.Items.Count < 2)
            {
                return;
            }
            PropertyField propertyField = currentField as PropertyField;
            if (propertyField == null)
            {
                return;
            }
            InputDialog dialog = new InputDialog("統合する列の数の入力");
            dialog.InputText = propertyField.ColumnProperty.Order.ToString();
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            if (!int.TryParse(dialog.InputText, out int span))
            {
                return;
            }
            if (span < 1)
            {
                span = 1;
            }
            propertyField.ColumnProperty.Order = span;
            tableView.BuildFields();
            BuildColumns();
            RefreshView();
        }

        /// <summary>
        /// Lets the add-in view pick a file, starting from the cell's current text, and writes the
        /// chosen path through SetCellValue.
        /// </summary>
        private void CellSelectFileMenuItem_Click(object sender, EventArgs e)
        {
            FieldCell cell = GetCurrentCell();
            if (cell == null)
            {
                return;
            }
            Context.Property property = cell.Property;
            ContextData record = CurrentRecord;
            if (property == null || record == null)
            {
                return;
            }
            string path = Model.CastString(cell.Value);
            if (addinView.SelectFile(property, ref path, false))
            {
                SetCellValue(record, cell, path);
            }
        }

        /// <summary>
        /// The folder browser starts from the record's stored value, not from the cell's displayed
        /// value.
        /// </summary>
        private void CellSelectFolderMenuItem_Click(object sender, EventArgs e)
        {
            FieldCell cell = GetCurrentCell();
            if (cell == null)
            {
                return;
            }
            Context.Property property = cell.Property;
            ContextData record = CurrentRecord;
            if (property == null || record == null)
            {
                return;
            }
            string path = Model.CastString(record[property]);
            if (FormDesignerPanel.ShowFolderBrowser(property, ref path))
            {
                SetCellValue(record, cell, path);
            }
        }

        /// <summary>
        /// Makes the field showing the property current and refreshes the view.
        /// </summary>
        internal void SelectField(Context.Property property)
        {
            CurrentFieldData = tableView.FieldOf(property);
            RefreshView();
        }

        /// <summary>
        /// Edits the cell's text in the content editor and writes the result back through
        /// SetCellValue when the editor confirms.
        /// </summary>
        private void CellEditContentMenuItem_Click(object sender, EventArgs e)
        {
            FieldCell cell = GetCurrentCell();
            if (cell == null)
            {
                return;
            }
            Context.Property property = cell.Property;
            ContextData record = CurrentRecord;
            if (property == null || record == null)
            {
                return;
            }
            string content = Model.CastString(cell.Value);
            if (FormDesignerPanel.EditContent(property, ref content))
            {
                SetCellValue(record, cell, content);
            }
        }

        /// <summary>
        /// Passes the stored value, not the displayed one, to the add-in view for opening.
        /// </summary>
        private void CellOpenMenuItem_Click(object sender, EventArgs e)
        {
            Context.Property property = GetCurrentProperty();
            ContextData record = CurrentRecord;
            if (property == null || record == null)
            {
                return;
            }
            addinView.OpenFile(property, record[property]);
        }

        /// <summary>
        /// Clearing writes the value the property holds in its context's first record, not null.
        /// </summary>
        private void CellClearValueMenuItem_Click(object sender, EventArgs e)
        {
            FieldCell cell = GetCurrentCell();
            if (cell == null)
            {
                return;
            }
            ContextData record = CurrentRecord;
            if (record == null)
            {
                return;
            }
            object value = cell.Property.Context.FirstRecord[cell.Property];
            SetCellValue(record, cell, value);
        }

        /// <summary>
        /// Copies the cell's display text. A DBNull value leaves the clipboard as it was, while an
        /// empty text clears it.
        /// </summary>
        private void CellCopyMenuItem_Click(object sender, EventArgs e)
        {
            FieldCell cell = GetCurrentCell();
            if (cell == null)
            {
                return;
            }
            Context.Property property = cell.Property;
            if (property == null)
            {
                return;
            }
            object value = cell.Value;
            if (value == DBNull.Value)
            {
                return;
            }
            string text = Model.CastStringForDisplay(value, property);
            Clipboard.Clear();
            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }

        private void CellSaveAsMenuItem_Click(object sender, EventArgs e)
        {
            ContextData record = CurrentRecord;
            Context.Property property = GetCurrentProperty();
            if (property == null || record == null)
            {
                return;
            }
            addinView.SaveFileAs(property, record[property]);
        }

        /// <summary>
        /// In designable mode the cell menu shows the command definition behind a button cell.
        /// </summary>
        private void CellShowDeclearMenuItem_Click(object sender, EventArgs e)
        {
            if (currentField is ButtonField buttonField)
            {
                CommandDialogs.ShowCommandDefinition(buttonField.Command, ParentForm);
            }
        }

        /// <summary>
        /// The tree item appears only in tree view and is labelled from the selected row's
        /// expansion state.
        /// </summary>
        private void RowMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            bool isTree = tableView.IsTreeView;
            if (isTree)
            {
                GridRowBase row = GetRow(SelectedRowIndex);
                if (row != null)
                {
                    rowTreeExpandMenuItem.Text = row.TreeState.IsExpanded ? "ツリー折りたたみ(&E)" : "ツリー展開(&E)";
                }
            }
            rowTreeExpandMenuItem.Visible = isTree;
        }

        /// <summary>
        /// Needs an active record; which records are deleted is decided by the add-in view.
        /// </summary>
        private void RowDeleteRecordMenuItem_Click(object sender, EventArgs e)
        {
            if (addinView == null)
            {
                return;
            }
            if (ActiveRecord == null)
            {
                return;
            }
            addinView.DeleteRecords();
        }

        /// <summary>
        /// Copy is gated by the add-in view's CheckEditable.
        /// </summary>
        private void RowCopyMenuItem_Click(object sender, EventArgs e)
        {
            if (addinView == null)
            {
                return;
            }
            if (!addinView.CheckEditable())
            {
                return;
            }
            addinView.CopyRecords(false);
        }

        /// <summary>
        /// Duplication is gated the same way and copies the context's selected record.
        /// </summary>
        private void RowDuplicateRecordMenuItem_Click(object sender, EventArgs e)
        {
            if (addinView == null)
            {
                return;
            }
            if (!addinView.CheckEditable())
            {
                return;
            }
            addinView.DuplicateRecord(context.SelectedRecord);
        }

        /// <summary>
        /// Reads and writes the row height through the layout's CurrentIndex, the same field that
        /// OnRowHeightChanged updates. Without a layout the dialog starts empty and only the grid's
        /// RowHeight changes.
        /// </summary>
        private void SetHeightMenuItem_Click(object sender, EventArgs e)
        {
            InputDialog dialog = new InputDialog("行の縦幅(ピクセル単位)の入力");
            ContextLayout layout = context.StoreState;
            dialog.InputText = layout != null ? layout.CurrentIndex.ToString() : "";
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            if (!int.TryParse(dialog.InputText, out int height))
            {
                return;
            }
            RowHeight = height;
            if (layout != null)
            {
                layout.CurrentIndex = height;
            }
            OnContextRefreshed();
        }

        private void RowTreeExpandMenuItem_Click(object sender, EventArgs e)
        {
            ToggleTreeNode();
        }

        /// <summary>
        /// Expands or collapses only the selected row's node, passing false where the toggle-all
        /// item passes true, then refreshes.
        /// </summary>
        private void ToggleTreeNode()
        {
            GridRowBase row = GetRow(SelectedRowIndex);
            if (row == null)
            {
                return;
            }
            TreeNodeState state = row.TreeState;
            if (state.IsExpanded)
            {
                state.Collapse(false);
            }
            else
            {
                state.Expand(false);
            }
            RefreshView();
        }

        /// <summary>
        /// Used by the picker, editor and clear items. It writes the value into the cell, applies
        /// it to the record through ApplyCellValue, starts a record edit in the add-in view,
        /// repaints the row and marks the main form modified. A missing field or a header field is
        /// ignored.
        /// </summary>
        private void SetCellValue(ContextData record, FieldCell cell, object value)
        {
            if (record == null)
            {
                return;
            }
            FieldData field = currentField;
            if (field == null || field.FieldType == FieldData.FieldTypes.Header)
            {
                return;
            }
            cell.Value = value;
            ApplyCellValue(record, field, cell);
            addinView.BeginRecordEdit(record);
            UpdateRow(record);
            mainForm.MarkModified();
        }

        /// <summary>
        /// Repaints the current record's row. When no in-place edit is open it first refreshes the
        /// add-in view's editor, and afterwards it clears the edit request flag set by F2.
        /// </summary>
        public override void OnRefreshContent()
        {
            ContextData record = CurrentRecord;
            if (record != null)
            {
                if (!IsEditing && addinView != null)
                {
                    addinView.RefreshEditor();
                }
                UpdateRow(record);
                if (addinView != null)
                {
                    addinView.EditRequested = false;
                }
            }
            base.OnRefreshContent();
        }

        /// <summary>
        /// Commits an in-place edit. It resolves the column's field and record, ignoring anything
        /// other than normal and extended fields. The value is applied through ApplyCellValue, and
        /// a failure rejects the edit. Extended fields then apply the changes on the axis record.
        /// Normal fields stop if the value did not change; otherwise they start a record edit,
        /// apply structure-edit targets in a batch, and commit the record through the add-in view
        /// on a background thread via AddRecordCallback.
        /// </summary>
        protected override bool CommitCellEdit(CellContext args)
        {
            AddRecordCallback callback = new AddRecordCallback();
            callback.Owner = this;
            int rowIndex = args.RowIndex;
            int columnIndex = args.ColumnIndex;
            if (rowIndex < 0 || columnIndex < 0)
            {
                return true;
            }
            TreeRecordRow row = args.Row as TreeRecordRow;
            GridColumnBase column = args.Column;
            ColumnCell columnCell = GetColumnCell(column, row);
            if (columnCell == null)
            {
                return true;
            }
            FieldData field = columnCell.Field;
            if (field == null)
            {
                return true;
            }
            if (field.FieldType != FieldData.FieldTypes.Normal && field.FieldType != FieldData.FieldTypes.Extend)
            {
                return true;
            }
            // The row's own data item is preferred, with the view record list as the fallback.
            callback.Record = row.DataItem as ContextData;
            if (callback.Record == null)
            {
                callback.Record = context.GetViewRecord(rowIndex);
            }
            if (callback.Record == null)
            {
                return true;
            }
            if (args.Editor == null)
            {
                return true;
            }
            Context.Property property = field is PropertyField ? (field as PropertyField).ColumnProperty : null;
            Dictionary<Context.Relation, IList<ContextData>> structureTargets = null;
            // Structure-edit targets are gathered before the value is applied.
            if (context.IsUserStructureEdit)
            {
                structureTargets = context.GetStructureEditTargets(callback.Record);
            }
            FieldCell cell = args.Cell as FieldCell;
            // The old value is read before applying, so an unchanged value can be detected below.
            object oldValue = GetCellOldValue(callback.Record, field, cell);
            if (!ApplyCellValue(callback.Record, field, cell))
            {
                return false;
            }
            // On a sub-row of an extended column, the edited property is the cell's own rather
            // than the column's.
            if (field is ExtendField && CurrentSubRow > 0)
            {
                property = cell.Property;
            }
            if (property == null || !property.AllowEdit)
            {
                return true;
            }
            if (field.FieldType == FieldData.FieldTypes.Extend)
            {
                ContextData axisRecord = callback.Record.GetAxisRecord((field as ExtendField).SourceRowIndex, false);
                if (axisRecord != null)
                {
                    axisRecord.ApplyChanges();
                }
                return true;
            }
            object newValue = callback.Record[property];
            // A null old value always counts as a change.
            if (oldValue != null && Model.EvaluateCondition(oldValue, newValue, ConditionOper.EQ, false))
            {
                return true;
            }
            if (!addinView.BeginRecordEdit(callback.Record))
            {
                return false;
            }
            if (structureTargets != null)
            {
                mainForm.DataManager.BeginBatch();
                Dictionary<Context.Property, bool> changed = new Dictionary<Context.Property, bool>();
                changed[property] = true;
                context.ApplyStructureEditTargets(structureTargets, callback.Record, changed);
                mainForm.DataManager.EndBatch();
            }
            mainForm.RunInBackground(new ParameterizedThreadStart(callback.AddRecordInternal));
            return true;
        }

        /// <summary>
        /// Maps a drop target cell to the record it edits: the row record for normal fields, the
        /// axis record (without creating one) for extended fields, and null otherwise.
        /// </summary>
        private ContextData GetCellRecord(CellContext args)
        {
            int rowIndex = args.RowIndex;
            int columnIndex = args.ColumnIndex;
            if (rowIndex < 0 || columnIndex < 0)
            {
                return null;
            }
            FieldData field = (args.Column as ColumnCell).Field;
            if (field == null)
            {
                return null;
            }
            ContextData record = GetRow(rowIndex).DataItem as ContextData;
            if (record == null)
            {
                record = context.GetViewRecord(rowIndex);
            }
            ContextData target;
            if (field.FieldType == FieldData.FieldTypes.Normal)
            {
                target = record;
            }
            else if (field.FieldType == FieldData.FieldTypes.Extend)
            {
                target = record.GetAxisRecord((field as ExtendField).SourceRowIndex, false);
            }
            else
            {
                return null;
            }
            return target;
        }

        /// <summary>
        /// Reads the stored value for the cell's property: from the record for normal fields, and
        /// at the axis index for extended fields. It returns null for properties that cannot be
        /// edited and for other field types.
        /// </summary>
        private object GetCellOldValue(ContextData record, FieldData field, FieldCell cell)
        {
            Context.Property property = cell.Property;
            if (property == null || !property.AllowEdit)
            {
                return null;
            }
            object value;
            if (field.FieldType == FieldData.FieldTypes.Normal)
            {
                value = record[property];
            }
            else if (field.FieldType == FieldData.FieldTypes.Extend)
            {
                value = record[property, (field as ExtendField).SourceRowIndex];
            }
            else
            {
                value = null;
            }
            return value;
        }

        /// <summary>
        /// Writes the cell's value into the data. Normal fields go through the add-in view's
        /// ChangeValue, and any result other than Assigned fails. Extended fields write into the
        /// axis record, which is created if missing. Afterwards the target's property state is
        /// refreshed, relations are applied in a new TaskWorld, its version is updated, and an undo
        /// entry is recorded with the old value. It returns false for properties that cannot be
        /// edited and for other field types.
        /// </summary>
        private bool ApplyCellValue(ContextData record, FieldData field, FieldCell cell)
        {
            Context.Property property = cell.Property;
            if (property == null || !property.AllowEdit)
            {
                return false;
            }
            object oldValue;
            object newValue = cell.Value;
            ContextData target;
            if (field.FieldType == FieldData.FieldTypes.Normal)
            {
                oldValue = record[property];
                // Related records are propagated before the value changes.
                record.PropagateToRelatedRecords(property);
                if (addinView.ChangeValue(record, property, newValue) != AssignResult.Assigned)
                {
                    return false;
                }
                target = record;
            }
            else if (field.FieldType == FieldData.FieldTypes.Extend)
            {
                ContextData axisRecord = record.GetAxisRecord((field as ExtendField).SourceRowIndex, true);
                target = axisRecord;
                oldValue = axisRecord[property];
                record.PropagateToRelatedRecords(property);
                axisRecord.SetPropertyValue(property, newValue, true);
            }
            else
            {
                return false;
            }
            target.RefreshPropertyState(property);
            TaskWorld world = new TaskWorld(context.Frame);
            context.ApplyRelationsForProperty(target, property, world);
            target.UpdateVersion();
            mainForm.GetService<UndoService>().RecordValueChange(target, property, oldValue);
            return true;
        }

        /// <summary>
        /// Returns false when the layout is disabled, a field is current, no record is active,
        /// inserts are not allowed or editing is off.
        /// </summary>
        protected override bool CanAddFromCell()
        {
            if (context.StoreState != null && !context.StoreState.IsEnabled)
            {
                return false;
            }
            if (HasCurrentField)
            {
                return false;
            }
            if (ActiveRecord == null)
            {
                return false;
            }
            if (!context.AllowInsert)
            {
                return false;
            }
            if (!AllowEditing)
            {
                return false;
            }
            if (addinView != null)
            {
                addinView.DeleteRecords();
            }
            return true;
        }

        /// <summary>
        /// Saves a width dragged by the user into the field's property. Header columns also set the
        /// layout's minimum width. Extended columns copy the width to the extension's first visible
        /// property and the axis layout's minimum width, then mark the form modified. Non-property
        /// fields are ignored.
        /// </summary>
        protected override void OnColumnWidthChanged(GridColumnBase column, int width)
        {
            ColumnCell cell;
            if (column is MergedColumnCell)
            {
                cell = (column as MergedColumnCell).LastItem;
            }
            else
            {
                cell = column as ColumnCell;
            }
            FieldData field = cell.Field;
            PropertyField propertyField = field as PropertyField;
            if (propertyField == null)
            {
                return;
            }
            propertyField.ColumnProperty.Width = column.Width;
            if (field.FieldType == FieldData.FieldTypes.Header)
            {
                if (context.StoreState != null)
                {
                    context.StoreState.MinimumWidth = width;
                }
            }
            else if (field.FieldType == FieldData.FieldTypes.Extend)
            {
                Context.Property firstColumn = extendInfo.FirstVisibleColumn;
                if (firstColumn != null)
                {
                    firstColumn.Width = width;
                    if (extendInfo.AxisContext.StoreState != null)
                    {
                        extendInfo.AxisContext.StoreState.MinimumWidth = width;
                    }
                    mainForm.MarkModified();
                }
            }
        }

        /// <summary>
        /// Stores the dragged height in the layout, and heights under the minimum are stored as 0.
        /// </summary>
        protected override void OnRowHeightChanged(int row, int height)
        {
            if (context.StoreState != null)
            {
                if (height < MinimumRowHeight)
                {
                    height = 0;
                }
                context.StoreState.CurrentIndex = height;
            }
        }

        /// <summary>
        /// Repaints the selected row once the tooltips are hidden.
        /// </summary>
        protected override void OnHideTooltips()
        {
            base.OnHideTooltips();
            PaintRecord(SelectedRowIndex);
            toolTip.Hide(this);
        }

        /// <summary>
        /// List-box cells use the column's own list box, placed over the cell, instead of the base
        /// editor. A cell wider than tall and more than 40 pixels high lays its items out in
        /// columns. For example, a 300 by 50 cell gives 300 / (300 / 150 + 1) = 100-pixel columns.
        /// Without a list box or a FieldCell no editor is shown.
        /// </summary>
        protected override void ShowCellEditor(CellContext args, GridCellBase cell, bool focus)
        {
            if (cell.CellKind == ContextLayout.ControlKind.ListBox)
            {
                ListBox listBox = args.Column.EditorControl as ListBox;
                if (listBox != null)
                {
                    FieldCell fieldCell = args.Cell as FieldCell;
                    if (fieldCell != null)
                    {
                        listBox.Location = new Point(args.X, args.Y + 1);
                        listBox.Size = new Size(args.Width, args.Height);
                        listBox.Visible = true;
                        listBox.MultiColumn = args.Width > args.Height && args.Height > 40;
                        if (listBox.MultiColumn)
                        {
                            listBox.ColumnWidth = args.Width / (args.Width / (args.Height * 3) + 1);
                        }
                        AddinView.FillListBox(listBox, fieldCell.Property, cell.Value);
                        return;
                    }
                }
            }
            else
            {
                base.ShowCellEditor(args, cell, focus);
            }
        }

        /// <summary>
        /// For list-box cells the value is read back from the list box into the cell. The commit
        /// reports success even when no list box or field cell was found.
        /// </summary>
        protected override bool CommitEditor(CellContext args)
        {
            if (args.CellKind == ContextLayout.ControlKind.ListBox)
            {
                ListBox listBox = args.Column.EditorControl as ListBox;
                if (listBox != null)
                {
                    FieldCell cell = args.Cell as FieldCell;
                    if (cell != null)
                    {
                        object value = AddinView.GetListValue(listBox, cell.Property);
                        cell.Value = value;
                    }
                }
                return true;
            }
            return base.CommitEditor(args);
        }

        /// <summary>
        /// Starts a copy drag of the selected record. First, each assist relation that targets this
        /// context with FlagA set, and whose home context shares this frame or is a detail
        /// relation, highlights its cached source view in orange. ClearRelationHighlights removes
        /// the highlight on drop or Escape.
        /// </summary>
        protected override void StartDrag()
        {
            if (!dragEnabled || SelectedRowIndex < 0)
            {
                return;
            }
            ContextData record = context.GetViewRecord(SelectedRowIndex);
            if (record == null)
            {
                return;
            }
            foreach (Context.Relation relation in context.Relations)
            {
                Context.AssistRelation assist = relation as Context.AssistRelation;
                if (assist != null && relation.AwayContext == context && assist.FlagA)
                {
                    if (relation.HomeContext.Frame == context.Frame || relation.IsDetail)
                    {
                        AddinView source = relation.HomeContext.GetCachedSource();
                        if (source != null)
                        {
                            source.SetHighlightColor(Color.Orange);
                        }
                    }
                }
            }
            DataObject data = new DataObject(RecordDataFormat.Name, record);
            DoDragDrop(data, DragDropEffects.Copy);
        }

        /// <summary>
        /// Text width in the grid font, never less than the minimum column width.
        /// </summary>
        internal int MeasureTextWidth(string text)
        {
            int width = MeasureText(text, Font);
            if (MinimumColumnWidth < width)
            {
                return width;
            }
            return MinimumColumnWidth;
        }

        private void NotifyFilterChanged()
        {
            if (addinView != null)
            {
                addinView.RefreshFilterView();
            }
        }

        /// <summary>
        /// Replaces the user filters on the current property with one new value filter. With an
        /// active record the filter is equality to that record's value. Without one the dialog asks
        /// for a value, which must cast to the property's type; non-combo string properties then
        /// match with Like. Sort bindings are reset before the data is regenerated.
        /// </summary>
        internal void AddFilterFromCell()
        {
            if (currentField == null)
            {
                return;
            }
            if (currentField.FieldType == FieldData.FieldTypes.Header)
            {
                return;
            }
            Context.Property property = currentField is PropertyField ? (currentField as PropertyField).ColumnProperty : null;
            if (property == null)
            {
                return;
            }
            EndEdit();
            ValueFilterCondition condition;
            ContextData record = ActiveRecord;
            if (record == null)
            {
                filterDialog.TargetProperty = property;
                filterDialog.ValueText = null;
                filterDialog.Text = property.Id + "のフィルタ";
                filterDialog.ShowDialog();
                if (filterDialog.DialogResult != DialogResult.OK)
                {
                    return;
                }
                string text = filterDialog.ValueText;
                if (!Model.TryCastObject(property, text, out object value))
                {
                    Startup.ShowWarning((LocalizedMessage)("値がデータ型に合致しないためフィルタできません。\n" + text), addinView);
                    return;
                }
                condition = new ValueFilterCondition(context, FilterCondition.Occasion.ByUser);
                try
                {
                    if (!property.IsComboBox && property.DataType == Model.DataTypes.String)
                    {
                        condition.ConstrainProperty(property, ConditionOper.Like, value);
                    }
                    else
                    {
                        condition.ConstrainProperty(property, ConditionOper.EQ, value);
                    }
                }
                catch (Exception ex)
                {
                    Startup.ShowWarning((LocalizedMessage)("データ型が異なるためフィルタできません。" + ex.Message), addinView);
                    return;
                }
            }
            else
            {
                condition = new ValueFilterCondition(context, FilterCondition.Occasion.ByUser);
                condition.ConstrainProperty(property, ConditionOper.EQ, record[property]);
            }
            context.ReleaseUserFilters(property);
            context.ConditionList.Add(condition);
            context.ResetSortBindings();
            RegenerateData();
        }

        /// <summary>
        /// Works like AddFilterFromCell but always filters out the active record's value.
        /// </summary>
        internal void AddNotEqualFilter()
        {
            if (currentField == null)
            {
                return;
            }
            if (currentField.FieldType == FieldData.FieldTypes.Header)
            {
                return;
            }
            Context.Property property = currentField is PropertyField ? (currentField as PropertyField).ColumnProperty : null;
            if (property == null)
            {
                return;
            }
            EndEdit();
            ContextData record = ActiveRecord;
            ValueFilterCondition condition = new ValueFilterCondition(context, FilterCondition.Occasion.ByUser);
            condition.ConstrainProperty(property, ConditionOper.NE, record[property]);
            context.ReleaseUserFilters(property);
            context.ConditionList.Add(condition);
            context.ResetSortBindings();
            RegenerateData();
        }

        /// <summary>
        /// If any user-editable condition already targets the property, every user filter on it is
        /// released; otherwise an equality filter on the active record's value is added. Unlike the
        /// other filter methods, this keeps the existing sort bindings.
        /// </summary>
        internal void ToggleEqualFilter()
        {
            if (currentField == null)
            {
                return;
            }
            if (currentField.FieldType == FieldData.FieldTypes.Header)
            {
                return;
            }
            Context.Property property = currentField is PropertyField ? (currentField as PropertyField).ColumnProperty : null;
            if (property == null)
            {
                return;
            }
            EndEdit();
            ContextData record = ActiveRecord;
            bool filtered = false;
            foreach (FilterCondition existing in context.ConditionList)
            {
                if (property == existing.TargetProperty && existing.IsUserEditable)
                {
                    filtered = true;
                }
            }
            if (filtered)
            {
                context.ReleaseUserFilters(property);
            }
            else
            {
                ValueFilterCondition condition = new ValueFilterCondition(context, FilterCondition.Occasion.ByUser);
                condition.ConstrainProperty(property, ConditionOper.EQ, record[property]);
                context.ConditionList.Add(condition);
            }
            RegenerateData();
        }

        /// <summary>
        /// Common tail of sorting and filtering: regenerate the data, update the selection,
        /// refresh, notify the filter view, then scroll the selection into view.
        /// </summary>
        private void RegenerateData()
        {
            context.GenerateData();
            context.UpdateSelection();
            RefreshView();
            NotifyFilterChanged();
            ScrollToSelection();
        }

        /// <summary>
        /// Prefers the property of the cell under the cursor, because merged and extended columns
        /// hold a separate field per sub-cell. Otherwise it uses the field's own property, or for a
        /// header field the extension property on the current sub-row, and null when that sub-row
        /// is out of range.
        /// </summary>
        internal Context.Property GetCurrentProperty()
        {
            if (currentField == null)
            {
                return null;
            }
            FieldCell cell = GetCurrentCell();
            if (cell != null)
            {
                return cell.Property;
            }
            Context.Property property;
            if (currentField is PropertyField)
            {
                property = (currentField as PropertyField).ColumnProperty;
            }
            else if (currentField.FieldType == FieldData.FieldTypes.Header)
            {
                if (CurrentSubRow < 0)
                {
                    return null;
                }
                Context.Property[] properties = extendInfo.GetPropertyArray(true);
                if (CurrentSubRow < properties.Length)
                {
                    property = properties[CurrentSubRow];
                }
                else
                {
                    property = null;
                }
            }
            else
            {
                property = null;
            }
            return property;
        }

        private FieldCell GetCurrentCell()
        {
            if (currentField == null)
            {
                return null;
            }
            GridCellBase cell = GetCell(SelectedRowIndex, SelectedColumnIndex, CurrentSubRow);
            if (cell == null)
            {
                return null;
            }
            return cell as FieldCell;
        }

        /// <summary>
        /// Handles two kinds of drop. Files go to the main form first; if it does not open them,
        /// each file becomes a new record once the add-in view allows the drop and pending edits
        /// commit. A dropped record dropped onto an extension content cell is linked to the axis
        /// record under the cursor through the assist relation. Any other dropped record is handed
        /// to the add-in view.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
                if (!mainForm.OpenFiles(files))
                {
                    if (!addinView.CanDrop())
                    {
                        return;
                    }
                    if (!CommitPendingEdit())
                    {
                        return;
                    }
                    AddFileRecords(files);
                }
                e.Effect = DragDropEffects.None;
                return;
            }
            ClearRelationHighlights();
            if (!addinView.CanDrop())
            {
                return;
            }
            if (addinView != null)
            {
                addinView.EndDrag();
            }
            if (!CommitPendingEdit())
            {
                return;
            }
            ContextData record = (ContextData)e.Data.GetData(RecordDataFormat.Name);
            CellContext target = HitTestCell(e.X, e.Y);
            if (target != null)
            {
                Context.Property property = null;
                GridCellBase cell = target.Cell;
                if (cell is FieldCell)
                {
                    property = (cell as FieldCell).Property;
                }
                Context targetContext = property != null ? property.Context : context;
                if (context.IsExtended && extendInfo.ContentContext == targetContext)
                {
                    Context.AssistRelation relation = targetContext.GetAssistRelation(record.Context);
                    if (relation != null)
                    {
                        ContextData targetRecord = GetCellRecord(target);
                        addinView.LinkRecords(relation, targetRecord, record);
                    }
                }
                else
                {
                    addinView.DropRecord(record);
                }
            }
            else
            {
                addinView.DropRecord(record);
            }
            EndEdit();
            RefreshRows();
            RestoreFocus();
        }

        /// <summary>
        /// Adds one record per file, writing the file name into the context's primary property, and
        /// stops at the first failure after showing an error. Nothing happens when the context has
        /// no primary property.
        /// </summary>
        private void AddFileRecords(string[] files)
        {
            DropFileContext dropContext = new DropFileContext();
            dropContext.Property = context.FindPrimaryProperty();
            if (dropContext.Property != null)
            {
                foreach (string file in files)
                {
                    RecordInitializer initializer = new RecordInitializer(new DropFileItemBinder { Context2 = dropContext, FileName = file }.SetFileValue);
                    try
                    {
                        addinView.AddRecord(initializer, null);
                    }
                    catch (Exception ex)
                    {
                        Startup.ShowError("CTU-34X", "行追加", ex);
                        break;
                    }
                }
                RestoreFocus();
            }
        }

        /// <summary>
        /// Files are always accepted as a copy. A record drag needs editing enabled and the record
        /// format, and then UpdateDragEffect decides.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }
            if (!AllowEditing)
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            if (!e.Data.GetDataPresent(RecordDataFormat.Name))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            UpdateDragEffect(e);
        }

        /// <summary>
        /// Over empty space a copy is allowed when this context has an assist relation with FlagA
        /// set from the record's context. Over a cell, the context of the cell's property, or this
        /// context, needs any assist relation to the record's context. Otherwise the effect is left
        /// unchanged over empty space and set to none over a cell.
        /// </summary>
        private void UpdateDragEffect(DragEventArgs e)
        {
            ContextData record = (ContextData)e.Data.GetData(RecordDataFormat.Name);
            if (record == null)
            {
                return;
            }
            CellContext target = HitTestCell(e.X, e.Y);
            if (target == null)
            {
                if (HasAssistRelation(context, record.Context, true))
                {
                    e.Effect = DragDropEffects.Copy;
                }
                return;
            }
            GridCellBase cell = target.Cell;
            Context.Property property = null;
            if (cell is FieldCell)
            {
                property = (cell as FieldCell).Property;
            }
            Context targetContext = property != null ? property.Context : context;
            if (HasAssistRelation(targetContext, record.Context, false))
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }
            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Looks for an assist relation from home to away among home's relations, and requires
        /// FlagA only when asked.
        /// </summary>
        private bool HasAssistRelation(Context home, Context away, bool flagRequired)
        {
            foreach (Context.Relation relation in home.Relations)
            {
                Context.AssistRelation assist = relation as Context.AssistRelation;
                if (assist != null && relation.HomeContext == home && relation.AwayContext == away)
                {
                    if (!flagRequired || assist.FlagA)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The effect is computed again on every move and the control repainted.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            UpdateDragEffect(e);
            Invalidate();
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            base.OnQueryContinueDrag(e);
            if (e.EscapePressed)
            {
                ClearRelationHighlights();
            }
        }

        /// <summary>
        /// Resets the highlight colour on every FlagA assist relation's cached source whose home
        /// context shares this frame or is a detail relation.
        /// </summary>
        private void ClearRelationHighlights()
        {
            foreach (Context.Relation relation in project.contextRelations)
            {
                Context.AssistRelation assist = relation as Context.AssistRelation;
                if (assist != null && assist.FlagA)
                {
                    if (relation.HomeContext.Frame == context.Frame || relation.IsDetail)
                    {
                        AddinView source = relation.HomeContext.GetCachedSource();
                        if (source != null)
                        {
                            source.SetHighlightColor(Color.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The mouse back and forward buttons step through the sheet history.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.XButton1)
            {
                mainForm.GetService<SheetHistoryService>().GoBack();
                return;
            }
            if (e.Button == MouseButtons.XButton2)
            {
                mainForm.GetService<SheetHistoryService>().GoForward();
            }
        }

        /// <summary>
        /// Control alone with the wheel changes the font level instead of scrolling; any other
        /// modifier combination scrolls normally.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (ModifierKeys == Keys.Control)
            {
                ChangeFontLevel(e.Delta);
                return;
            }
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Moves one level per wheel event whatever the delta's size, and only when the result is
        /// between 0 and 3. The new level is saved in the layout and then applied. For example,
        /// level 3 with a positive delta would become 4 and is ignored.
        /// </summary>
        private void ChangeFontLevel(int delta)
        {
            int level = (int)FontSizeLevel;
            if (delta > 0)
            {
                level++;
            }
            else
            {
                level--;
            }
            if (-1 < level && level < 4)
            {
                if (context.StoreState != null)
                {
                    context.StoreState.SizeLevel = (ContextLayout.SizeLevel2)level;
                }
                ApplyFontLevel((ContextLayout.SizeLevel2)level);
                RefreshView();
            }
        }

        /// <summary>
        /// Shift+Delete removes the current property, Ctrl+Delete deletes records, and Ctrl+N and
        /// Ctrl+D insert and duplicate when a row may be added. Ctrl+Z and Ctrl+Y undo and redo
        /// unless an editor has focus. F2 requests editing, Ctrl+Alt+Minus shrinks the font (with
        /// Shift it grows), and Ctrl+Space toggles selection. Keys not handled here go on to the
        /// base grid.
        /// </summary>
        internal override void OnKeyDownShortcut(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete:
                    if (e.Shift)
                    {
                        ColRemovePropertyMenuItem_Click(this, e);
                        e.Handled = true;
                    }
                    else if (e.Control)
                    {
                        addinView.DeleteRecords();
                        e.Handled = true;
                    }
                    break;
                case Keys.N:
                    if (!e.Shift && e.Control && addinView != null)
                    {
                        if (CanAddRow())
                        {
                            addinView.InsertRecord();
                        }
                        // Ctrl+N is marked handled even when no row may be added.
                        e.Handled = true;
                    }
                    break;
                case Keys.D:
                    if (!e.Shift && e.Control && addinView != null)
                    {
                        e.Handled = true;
                        if (CanAddRow())
                        {
                            addinView.DuplicateRecord(context.SelectedRecord);
                        }
                    }
                    break;
                case Keys.Z:
                    if (e.Control && !EditorHasFocus)
                    {
                        mainForm.GetService<UndoService>().Undo();
                        e.Handled = true;
                    }
                    break;
                case Keys.Y:
                    if (e.Control && !EditorHasFocus)
                    {
                        mainForm.GetService<UndoService>().Redo();
                        e.Handled = true;
                    }
                    break;
                case Keys.F2:
                    e.Handled = true;
                    addinView.EditRequested = true;
                    BeginEdit();
                    break;
                case Keys.OemMinus:
                    if (e.Control && e.Alt)
                    {
                        ChangeFontLevel(e.Shift ? 1 : -1);
                        e.Handled = true;
                    }
                    break;
                case Keys.Space:
                    if (e.Control)
                    {
                        e.Handled = true;
                        ToggleSelection();
                    }
                    break;
            }
            if (!e.Handled)
            {
                base.OnKeyDownShortcut(e);
            }
        }

        /// <summary>
        /// A refresh raised elsewhere rebuilds the whole layout.
        /// </summary>
        void IRecordAffectListener.AffectRefresh(ContextData record)
        {
            OnContextRefreshed();
        }

        /// <summary>
        /// Follows a selection made elsewhere. It is ignored when the record is already current,
        /// when a pending edit fails to commit, or when the record belongs to another context.
        /// Otherwise the row is updated, the record becomes active unless it is already in the
        /// context's multi-selection, and the grid and filter view refresh.
        /// </summary>
        void IRecordAffectListener.AffectSelected(ContextData record, bool flag)
        {
            if (CurrentRecord == record)
            {
                return;
            }
            if (!CommitPendingEdit())
            {
                return;
            }
            if (record != null && record.Context != context)
            {
                return;
            }
            UpdateRow(record);
            if (!context.SelectedRecords.Contains(record))
            {
                ActiveRecord = record;
            }
            RefreshAll();
            NotifyFilterChanged();
        }

        /// <summary>
        /// Refreshes only when the row's selection actually changed.
        /// </summary>
        void IRecordAffectListener.AffectUnselected(ContextData record)
        {
            if (SetRecordSelected(record, false))
            {
                RefreshAll();
                NotifyFilterChanged();
            }
        }

        void IRecordAffectListener.AffectClearSelection()
        {
        }

        /// <summary>
        /// Runs the action on the main form's thread, synchronously either way.
        /// </summary>
        void IUiInvoker.InvokeOnUi(MethodInvoker action)
        {
            if (mainForm.InvokeRequired)
            {
                mainForm.Invoke(action);
                return;
            }
            action.Invoke();
        }

        /// <summary>
        /// Changes the font level and rescales every property width and the row header width by the
        /// ratio of the new to the old font height. For example, going from height 15 to 20 gives a
        /// ratio of 1.33, so a 120-pixel column becomes 160.
        /// </summary>
        internal void ApplyFontLevel(ContextLayout.SizeLevel2 level)
        {
            int previousHeight = Font.Height;
            FontSizeLevel = level;
            float ratio = (float)Font.Height / previousHeight;
            foreach (Context.Property property in context.PropertyList)
            {
                property.Width = (int)(ratio * property.Width);
            }
            RowHeaderWidth = (int)(ratio * RowHeaderWidth);
        }

        /// <summary>
        /// Adding and removing list items act on the current column's editor and require it to be a
        /// ListBox.
        /// </summary>
        private void CellAddItemMenuItem_Click(object sender, EventArgs e)
        {
            FieldCell cell = GetCurrentCell();
            if (cell == null)
            {
                return;
            }
            if (cell.Property == null)
            {
                return;
            }
            GridColumnBase column = CurrentColumn;
            if (column == null)
            {
                return;
            }
            Control control = column.EditorControl;
            if (control is ListBox listBox)
            {
                addinView.AddListItem(listBox, cell.Property);
            }
        }

        private void CellRemoveItemMenuItem_Click(object sender, EventArgs e)
        {
            FieldCell cell = GetCurrentCell();
            if (cell == null)
            {
                return;
            }
            if (cell.Property == null)
            {
                return;
            }
            GridColumnBase column = CurrentColumn;
            if (column == null)
            {
                return;
            }
            Control control = column.EditorControl;
            if (control is ListBox listBox)
            {
                addinView.RemoveListItem(listBox);
            }
        }

        /// <summary>
        /// Select-all and unselect-all pass the column's editor control to the add-in view as it
        /// is.
        /// </summary>
        private void CellSelectAllMenuItem_Click(object sender, EventArgs e)
        {
            FieldCell cell = GetCurrentCell();
            if (cell == null)
            {
                return;
            }
            if (cell.Property == null)
            {
                return;
            }
            GridColumnBase column = CurrentColumn;
            if (column == null)
            {
                return;
            }
            Control control = column.EditorControl;
            addinView.SelectAllItems(control);
        }

        private void CellUnSelectAllMenuItem_Click(object sender, EventArgs e)
        {
            FieldCell cell = GetCurrentCell();
            if (cell == null)
            {
                return;
            }
            if (cell.Property == null)
            {
                return;
            }
            GridColumnBase column = CurrentColumn;
            if (column == null)
            {
                return;
            }
            Control control = column.EditorControl;
            addinView.UnselectAllItems(control);
        }

        /// <summary>
        /// Cell overlay attached to rows that carry Gantt bars. Painting and hit-testing go to the
        /// owning view and are turned off under a trial licence or when there is no licence
        /// service.
        /// </summary>
        internal class OverlayHandler : CellOverlay
        {
            private readonly TableChartView owner;
            private readonly bool enabled;
            internal OverlayHandler(TableChartView view)
            {
                enabled = Startup.LicenseService != null && !Startup.LicenseService.isTrial;
                owner = view;
            }
            internal override bool HitTest(GridBase grid, RowPaintArgs rowArgs, CellContext cellArgs, int line, Point point)
            {
                if (!enabled)
                {
                    return false;
                }
                // The Gantt bar test and the base overlay test must both hit.
                return owner.HitTestGanttBar(rowArgs, cellArgs, line, point) != null && base.HitTest(grid, rowArgs, cellArgs, line, point);
            }
            internal override bool Paint(Graphics graphics, RowPaintArgs rowArgs, CellContext cellArgs, int line, Color color)
            {
                if (!enabled)
                {
                    return false;
                }
                return owner.PaintGanttBars(graphics, rowArgs, cellArgs, line);
            }
        }

        /// <summary>
        /// One bar per axis record key on a row. StartColumn and EndColumn are axis period indexes
        /// looked up among the column layouts when painting, and an empty BarColor means the
        /// palette decides.
        /// </summary>
        internal class GanttBarInfo
        {
            internal GridRowBase Row;
            internal ContextData Record;
            internal DateTime StartTime;
            internal DateTime EndTime;
            internal int StartColumn;
            internal int EndColumn;
            internal FieldCell Cell;
            internal string Content;
            internal string Label;
            internal Color BarColor;
        }

        /// <summary>
        /// Grid column backed by a FieldData. Most properties read from the field when one is set
        /// and fall back to the base values otherwise. Width is written into the field, and setting
        /// it without a field is ignored.
        /// </summary>
        internal class ColumnCell : GridColumnBase
        {
            private FieldData field;
            /// <summary>
            /// Set by BuildColumns on the earlier of two adjacent cells with the same header text
            /// on one line; such cells get no timeline colours on the next build.
            /// </summary>
            internal bool IsMergedWithPrevious;

            internal FieldData Field
            {
                get => field;
                set => field = value;
            }

            internal override string Text
            {
                get => field == null ? base.Text : field.Text;
                set => base.Text = value;
            }

            internal override int Width
            {
                get => field == null ? base.Width : field.ColumnWidth;
                set
                {
                    if (field == null)
                    {
                        return;
                    }
                    field.ColumnWidth = value;
                }
            }

            /// <summary>
            /// The field's RowIndex, or -1 without a field; OnMoveSelection and UpdateRow treat it
            /// as a position.
            /// </summary>
            public override int FieldPosition => field == null ? -1 : field.RowIndex;

            internal override ContextLayout.ControlKind CellKind
            {
                get => field == null ? base.CellKind : field.CellType;
                set => base.CellKind = value;
            }

            internal override bool IsEditable
            {
                get => field == null ? base.IsEditable : field.IsEditable;
                set => base.IsEditable = value;
            }

            /// <summary>
            /// Buttons are centred, and properties use their CellStyle.
            /// </summary>
            internal override ContextLayout.TextAlignment Alignment
            {
                get => field == null
                                            ? base.Alignment
                                            : field is ButtonField
                                            ? ContextLayout.TextAlignment.Center
                                            : field is PropertyField
                                            ? ((PropertyField)field).ColumnProperty.CellStyle
                                            : base.Alignment;
                set => base.Alignment = value;
            }

            public override bool IsKey
            {
                get => field == null
                                            ? base.IsKey
                                            : field is ButtonField
                                            ? false
                                            : field is PropertyField ? ((PropertyField)field).ColumnProperty.IsKey : base.IsKey;
                set => base.IsKey = value;
            }

            internal override bool IsExtend => field is ExtendField;

            public bool IsAssigned => field == null || field.IsAssigned;
        }

        /// <summary>
        /// Column that stacks one item per header line. GetOrCreate and SetAt pad the list with new
        /// items up to the index, so indexes can be filled out of order. For example, SetAt(3, x)
        /// on an empty list adds three new items and then x. Width, kind and back colour come from
        /// the last item, and setting BackColor is ignored.
        /// </summary>
        internal class CellGroup<TItem> : GridColumnBase
            where TItem : GridColumnBase, new()
        {
            private bool allowMerge = true;
            private readonly List<TItem> items = new List<TItem>();

            public override bool AllowMerge
            {
                get => allowMerge;
                set => allowMerge = value;
            }

            public List<TItem> Items => items;

            internal override GridColumnBase GetSubColumn(int index) => index >= items.Count ? null : items[index];

            internal TItem GetOrCreate(int index)
            {
                while (index >= items.Count)
                {
                    items.Add(new TItem());
                }
                return items[index];
            }

            internal void SetAt(int index, TItem item)
            {
                while (index > items.Count)
                {
                    items.Add(new TItem());
                }
                if (index == items.Count)
                {
                    items.Add(item);
                }
                else
                {
                    items[index] = item;
                }
            }

            /// <summary>
            /// Creates an item when the list is empty, so reading it never returns null.
            /// </summary>
            internal TItem LastItem => items.Count == 0 ? GetOrCreate(0) : GetOrCreate(items.Count - 1);

            public override int SubColumnCount => items.Count;

            internal override Color BackColor
            {
                get => LastItem.BackColor;
                set
                {
                }
            }

            internal override int Width
            {
                get => LastItem.Width;
                set => LastItem.Width = value;
            }

            internal override ContextLayout.ControlKind CellKind
            {
                get => LastItem.CellKind;
                set => LastItem.CellKind = value;
            }
        }

        internal class MergedColumnCell : CellGroup<ColumnCell>
        {
        }

        /// <summary>
        /// Row that records the view version it was last filled at, which UpdateRow compares to
        /// skip refills, and its Gantt bars keyed by axis record key.
        /// </summary>
        internal class TreeRecordRow : GridRowBase
        {
            internal TreeRecordRow(TableChartView owner) : base(owner)
            {
            }

            internal uint Version { get; set; }

            internal Dictionary<object, GanttBarInfo> GanttBars { get; set; }
        }

        /// <summary>
        /// Cell whose type, alignment, display format, value conversion and IME mode all follow the
        /// property of its FieldData when it has one.
        /// </summary>
        internal class FieldCell : GridCellBase
        {
            private FieldData data;
            private bool highlighted;
            internal FieldCell(int index) : base(index)
            {
            }

            internal FieldData Data
            {
                get => data;
                set => data = value;
            }

            internal Context.Property Property => data is PropertyField ? ((PropertyField)data).ColumnProperty : null;

            internal override Model.DataTypes DataType
            {
                get
                {
                    Context.Property property = Property;
                    return property == null ? base.DataType : property.DataType;
                }
                set
                {
                }
            }

            internal override bool IsEditable
            {
                get => data == null ? base.IsEditable : base.IsEditable && data.IsEditable;
                set => base.IsEditable = value;
            }

            internal override ContextLayout.TextAlignment Alignment
            {
                get
                {
                    Context.Property property = Property;
                    return property == null ? base.Alignment : property.CellStyle;
                }
            }

            public override bool CanEdit => IsEditable && data != null;

            internal override bool IsHighlighted
            {
                get => highlighted;
                set => highlighted = value;
            }

            internal int RowIndex => cellRowIndex;

            /// <summary>
            /// Labels show the raw string, enumerated properties their display text, and other
            /// values are cast with the property's format; a failed cast shows three dashes.
            /// </summary>
            protected override string FormatValue(object value)
            {
                Context.Property property = Property;
                if (property == null)
                {
                    return base.FormatValue(value);
                }
                return cellKind == ContextLayout.ControlKind.Label
                    ? Model.CastString(value)
                    : property.Enumeration != null
                        ? property.Enumeration.GetDisplayText(value)
                        : Model.TryCastString(value, property.Format, out string text) ? text : "---";
            }

            /// <summary>
            /// Converts input to the property's type. Enumerated lists cast to a list of values,
            /// other enumerations look up the value from its string, and plain properties are cast
            /// or become DBNull on failure. It returns false and keeps the old value when the
            /// result equals the current value.
            /// </summary>
            internal override bool TryApplyValue(object value)
            {
                Context.Property property = Property;
                if (property == null)
                {
                    return base.TryApplyValue(value);
                }
                object converted;
                if (property.Enumeration != null)
                {
                    if (property.DataType == Model.DataTypes.List)
                    {
                        Model.TryCastEnumeratedList(property, value, out List<object> list);
                        converted = list;
                    }
                    else
                    {
                        converted = property.Enumeration.FindValue(Model.CastString(value));
                    }
                }
                else if (!Model.TryCastObject(property, value, out converted))
                {
                    converted = DBNull.Value;
                }
                if (Model.IsEqual(converted, cellValue))
                {
                    return false;
                }
                Value = converted;
                return true;
            }

            /// <summary>
            /// IME input is disabled for simple data types or when the property switches IME off.
            /// </summary>
            internal override void ConfigureEditor(TextBox editor)
            {
                Context.Property property = Property;
                if (property == null)
                {
                    return;
                }
                editor.ImeMode = Model.IsSimpleType(property.DataType) || property.OffImeMode ? ImeMode.Disable : ImeMode.Inherit;
            }

            /// <summary>
            /// Text for the editor comes from the property's input formatting when there is a
            /// property, otherwise from a plain string cast.
            /// </summary>
            internal override string GetEditText()
            {
                Context.Property property = Property;
                return property == null ? Model.CastString(cellValue) : Model.CastStringForInput(cellValue, property);
            }

            /// <summary>
            /// Detaches the cell from its field, resets its kind and applies null. With the field
            /// gone, the base conversion handles that null.
            /// </summary>
            internal void ClearCell()
            {
                data = null;
                cellKind = ContextLayout.ControlKind.None;
                _ = TryApplyValue(null);
            }
        }

        /// <summary>
        /// Target properties of the highlighting conditions that matched one record.
        /// </summary>
        internal class HighlightInfo
        {
            internal void AddProperty(Context.Property property) => Properties.Add(property);
            internal List<Context.Property> Properties = new List<Context.Property>();
        }

        /// <summary>
        /// Carries the owner view and the edited record into the background call started by
        /// CommitCellEdit.
        /// </summary>
        private sealed class AddRecordCallback
        {
            public TableChartView Owner;
            public ContextData Record;

            internal void AddRecordInternal(object state)
            {
                Owner.addinView.CommitRecord(Record);
            }
        }

        /// <summary>
        /// Shared by every file in one AddFileRecords call, and holds the primary property to write
        /// into.
        /// </summary>
        private sealed class DropFileContext
        {
            public Context.Property Property;
        }

        /// <summary>
        /// One binder per dropped file; its SetFileValue becomes the RecordInitializer that writes
        /// the file name into the new record.
        /// </summary>
        private sealed class DropFileItemBinder
        {
            public string FileName;
            public DropFileContext Context2;

            internal void SetFileValue(ContextData record)
            {
                record.SetPropertyValueSafe(Context2.Property, FileName);
            }
        }
    }
}
