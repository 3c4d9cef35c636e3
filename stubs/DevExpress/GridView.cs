// Stands in for DevExpress's grid views (DevExpress.XtraGrid.Views.Base.BaseView and
// DevExpress.XtraGrid.Views.Grid.GridView) as ResultsPanel uses them. The view keeps the column
// model, the bound list and the sorted row order, and shows them in its GridControl's WinForms
// DataGridView (virtual mode): options, fonts, even rows, wrapped cells and auto row height,
// check-box editing (CellValueChanging), custom cell and header drawing, cell styles, selection,
// copy, and saving/restoring the column layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>A view that a GridControl shows.</summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public virtual void BeginInit() { }
        public virtual void EndInit() { }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>A table of rows and columns over the grid control's data source.</summary>
    public class GridView : BaseView
    {
        GridControl control;
        IList list;
        PropertyDescriptorCollection properties;
        List<int> rowMap = new List<int>();
        readonly List<GridColumn> visibleColumns = new List<GridColumn>();
        int lockCount;
        bool syncing;
        int hotHeader = -1;
        bool heightsPending;
        BorderStyles borderStyle;

        public GridView()
        {
            this.Columns = new GridColumnCollection(this);
            this.SortInfo = new GridColumnSortInfoCollection(() => { BuildRowMap(); SyncRows(); });
            this.FormatConditions = new List<object>();
            this.Appearance = new GridViewAppearances(delegate { OnOptionsChanged(); });
            this.OptionsView = new GridOptionsView(OnOptionsChanged);
            this.OptionsBehavior = new GridOptionsBehavior(OnOptionsChanged);
            this.OptionsCustomization = new GridOptionsCustomization(OnOptionsChanged);
            this.OptionsSelection = new GridOptionsSelection(OnOptionsChanged);
            this.OptionsFilter = new GridOptionsFilter();
            this.OptionsLayout = new GridOptionsLayout();
            this.OptionsMenu = new GridOptionsMenu();
        }

        public event EventHandler RowCountChanged;
        public event KeyEventHandler KeyDown;
        public event CellValueChangedEventHandler CellValueChanging;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader;
        public event RowCellStyleEventHandler RowCellStyle;
        public event ColumnEventHandler ColumnWidthChanged;

        public GridColumnCollection Columns { get; private set; }
        public GridColumnSortInfoCollection SortInfo { get; private set; }
        /// <summary>
        /// Nothing reads this list, so a condition added to it changes no cell. In DevExpress,
        /// format conditions restyle the cells whose values match them.
        /// </summary>
        public List<object> FormatConditions { get; private set; }
        public GridViewAppearances Appearance { get; private set; }
        public GridOptionsView OptionsView { get; private set; }
        public GridOptionsBehavior OptionsBehavior { get; private set; }
        public GridOptionsCustomization OptionsCustomization { get; private set; }
        public GridOptionsSelection OptionsSelection { get; private set; }
        public GridOptionsFilter OptionsFilter { get; private set; }
        public GridOptionsLayout OptionsLayout { get; private set; }
        public GridOptionsMenu OptionsMenu { get; private set; }
        /// <summary>
        /// This only stores the value and nothing in the view reads it. In DevExpress, setting
        /// ActiveFilterEnabled switches the view's active filter on or off. The same goes for
        /// FixedLineWidth and FocusRectStyle below, which in DevExpress set the width of the
        /// fixed-column separator and how the focused cell is outlined.
        /// </summary>
        public bool ActiveFilterEnabled { get; set; }
        public int FixedLineWidth { get; set; }
        public DrawFocusRectStyle FocusRectStyle { get; set; }

        public BorderStyles BorderStyle
        {
            get { return this.borderStyle; }
            set { this.borderStyle = value; OnOptionsChanged(); }
        }

        public GridControl GridControl
        {
            get { return this.control; }
            set
            {
                if (value == this.control) return;
                if (this.control != null) Unhook(this.control.Grid);
                this.control = value;
                if (value == null) return;
                value.MainView = this;
                Hook(value.Grid);
                Bind(value.DataSource);
            }
        }

        DataGridView Grid { get { return this.control != null ? this.control.Grid : null; } }

        #region Rows
        public int RowCount { get { return this.rowMap.Count; } }

        /// <summary>The row holding the current cell, or -1.</summary>
        public int FocusedRowHandle
        {
            // This property can only be read here and gives -1 when the DataGridView has no
            // current cell. In DevExpress, FocusedRowHandle can also be set to move the focus to a
            // row.
            get { return this.Grid != null && this.Grid.CurrentCell != null ? this.Grid.CurrentCell.RowIndex : -1; }
        }

        bool IsValidRow(int rowHandle) { return rowHandle >= 0 && rowHandle < this.rowMap.Count; }

        /// <summary>The list item shown in a row (a DataRowView for a table), or null.</summary>
        public object GetRow(int rowHandle)
        {
            return IsValidRow(rowHandle) ? this.list[this.rowMap[rowHandle]] : null;
        }

        /// <summary>The index in the data source of the item a (sorted) row shows, or -1.</summary>
        public int GetDataSourceRowIndex(int rowHandle)
        {
            return IsValidRow(rowHandle) ? this.rowMap[rowHandle] : -1;
        }

        PropertyDescriptor FindProperty(GridColumn column)
        {
            return this.properties == null ? null : this.properties.Find(column.FieldName, true);
        }

        internal object GetRowCellValue(int rowHandle, GridColumn column)
        {
            object row = GetRow(rowHandle);
            PropertyDescriptor p = row == null ? null : FindProperty(column);
            return p == null ? null : p.GetValue(row);
        }

        static string DisplayText(object value)
        {
            return value == null || value is DBNull ? String.Empty : Convert.ToString(value);
        }

        /// <summary>Reads the rows from the data source again (sorted) and shows them.</summary>
        public void RefreshData()
        {
            int before = this.rowMap.Count;
            BuildRowMap();
            SyncRows();
            if (this.rowMap.Count != before) OnRowCountChanged();
        }

        internal void Bind(object dataSource)
        {
            IBindingList old = this.list as IBindingList;
            if (old != null) old.ListChanged -= List_ListChanged;
            this.list = dataSource == null ? null : ListBindingHelper.GetList(dataSource) as IList;
            this.properties = this.list == null ? null : ListBindingHelper.GetListItemProperties(this.list);
            IBindingList bindingList = this.list as IBindingList;
            if (bindingList != null) bindingList.ListChanged += List_ListChanged;
            BuildRowMap();
            SyncAll(); // a column's cell type follows its field's type
        }

        internal void OnRowCountChanged()
        {
            if (this.RowCountChanged != null) this.RowCountChanged(this, EventArgs.Empty);
        }

        void List_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded ||
                e.ListChangedType == ListChangedType.PropertyDescriptorDeleted ||
                e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
                this.properties = ListBindingHelper.GetListItemProperties(this.list);
            RefreshData();
        }

        /// <summary>Orders the list's items by the SortInfo columns; equal items keep their list order.</summary>
        void BuildRowMap()
        {
            int count = this.list == null ? 0 : this.list.Count;
            var map = Enumerable.Range(0, count).ToList();
            // Only Ascending entries whose field is found are used, so a column sorted Descending
            // leaves the rows in list order. In DevExpress, a descending sort reverses that
            // column's order.
            var sorts = this.SortInfo.Where(s => s.SortOrder == ColumnSortOrder.Ascending && FindProperty(s.Column) != null)
                                     .Select(s => FindProperty(s.Column)).ToList();
            if (sorts.Count > 0)
            {
                map.Sort((a, b) =>
                {
                    foreach (PropertyDescriptor p in sorts)
                    {
                        int c = CompareValues(p.GetValue(this.list[a]), p.GetValue(this.list[b]));
                        if (c != 0) return c;
                    }
                    return a.CompareTo(b);
                });
            }
            this.rowMap = map;
        }

        static int CompareValues(object a, object b)
        {
            bool aNull = a == null || a is DBNull, bNull = b == null || b is DBNull;
            if (aNull || bNull) return aNull == bNull ? 0 : (aNull ? -1 : 1);
            if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable) a).CompareTo(b);
            return String.Compare(DisplayText(a), DisplayText(b), StringComparison.CurrentCultureIgnoreCase);
        }
        #endregion

        #region Columns
        internal int GetVisibleIndex(GridColumn column)
        {
            return this.visibleColumns.IndexOf(column);
        }

        /// <summary>The place before the first shown column that follows this one in Columns.</summary>
        internal int GetNaturalIndex(GridColumn column)
        {
            for (int i = this.Columns.IndexOf(column) + 1; i < this.Columns.Count; i++)
                if (this.visibleColumns.Contains(this.Columns[i])) return this.visibleColumns.IndexOf(this.Columns[i]);
            return this.visibleColumns.Count;
        }

        internal void SetVisibleIndex(GridColumn column, int index)
        {
            int old = this.visibleColumns.IndexOf(column);
            if (old >= 0) this.visibleColumns.RemoveAt(old);
            if (index >= 0) this.visibleColumns.Insert(Math.Min(index, this.visibleColumns.Count), column);
            if (old != this.visibleColumns.IndexOf(column)) SyncAll();
        }

        internal void OnColumnAdded(GridColumn column)
        {
            column.View = this;
            if (column.PendingIndex >= 0) SetVisibleIndex(column, column.PendingIndex);
            column.PendingIndex = -1;
        }

        internal void OnColumnRemoved(GridColumn column)
        {
            column.PendingIndex = this.visibleColumns.IndexOf(column);
            column.View = null;
            if (this.visibleColumns.Remove(column)) SyncAll();
        }

        internal void OnColumnChanged(GridColumn column)
        {
            DataGridViewColumn c = FindGridColumn(column);
            if (c == null || this.lockCount > 0) return;
            ApplyColumn(column, c);
            AutoRowHeights();
        }

        internal void OnColumnWidthChanged(GridColumn column)
        {
            DataGridViewColumn c = FindGridColumn(column);
            if (c != null && c.Width != column.Width && this.lockCount == 0)
            {
                this.syncing = true;
                c.Width = column.Width;
                this.syncing = false;
                AutoRowHeights();
            }
            if (this.ColumnWidthChanged != null) this.ColumnWidthChanged(this, new ColumnEventArgs(column));
        }

        DataGridViewColumn FindGridColumn(GridColumn column)
        {
            if (this.Grid == null) return null;
            foreach (DataGridViewColumn c in this.Grid.Columns)
                if (c.Tag == column) return c;
            return null;
        }

        static bool WordWraps(GridColumn column)
        {
            RepositoryItemMemoEdit memo = column.ColumnEdit as RepositoryItemMemoEdit;
            return memo != null && memo.WordWrap;
        }

        Font RowFont
        {
            get { return this.Appearance.Row.Font ?? (this.control != null ? this.control.Font : Control.DefaultFont); }
        }

        /// <summary>The width that shows the caption (when headers show) and every cell's text.</summary>
        internal int CalcBestWidth(GridColumn column)
        {
            Font font = column.AppearanceCell.Font ?? this.RowFont;
            int width = 0;
            if (this.OptionsView.ShowColumnHeaders)
                width = TextRenderer.MeasureText(column.Caption, this.control != null ? this.control.Font : font).Width + 8;
            for (int i = 0; i < this.rowMap.Count; i++)
                width = Math.Max(width, TextRenderer.MeasureText(DisplayText(GetRowCellValue(i, column)), font).Width + 8);
            return width;
        }
        #endregion

        #region Showing in the DataGridView
        public void BeginUpdate() { this.lockCount++; }

        public void EndUpdate()
        {
            if (this.lockCount > 0 && --this.lockCount == 0) SyncAll();
        }

        public override void BeginInit() { BeginUpdate(); }
        public override void EndInit() { EndUpdate(); }

        void OnOptionsChanged()
        {
            if (this.Grid == null || this.lockCount > 0) return;
            ApplyViewOptions();
            foreach (DataGridViewColumn c in this.Grid.Columns) ApplyColumn((GridColumn) c.Tag, c);
            AutoRowHeights();
        }

        void SyncAll()
        {
            DataGridView g = this.Grid;
            if (g == null || this.lockCount > 0) return;
            this.syncing = true;
            ApplyViewOptions();
            g.RowCount = 0;
            g.Columns.Clear();
            foreach (GridColumn column in this.visibleColumns)
            {
                PropertyDescriptor p = FindProperty(column);
                DataGridViewColumn c = p != null && p.PropertyType == typeof(bool)
                    ? (DataGridViewColumn) new DataGridViewCheckBoxColumn()
                    : new DataGridViewTextBoxColumn();
                c.Tag = column;
                c.SortMode = DataGridViewColumnSortMode.NotSortable;
                c.ReadOnly = true; // check boxes are toggled by CellMouseClick, text is not edited
                ApplyColumn(column, c);
                g.Columns.Add(c);
            }
            this.syncing = false;
            SyncRows();
        }

        void ApplyViewOptions()
        {
            DataGridView g = this.Grid;
            GridOptionsView v = this.OptionsView;
            g.ColumnHeadersVisible = v.ShowColumnHeaders;
            g.RowHeadersVisible = v.ShowIndicator;
            g.CellBorderStyle = v.ShowVertLines
                ? (v.ShowHorzLines ? DataGridViewCellBorderStyle.Single : DataGridViewCellBorderStyle.SingleVertical)
                : (v.ShowHorzLines ? DataGridViewCellBorderStyle.SingleHorizontal : DataGridViewCellBorderStyle.None);
            g.BorderStyle = this.borderStyle == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            g.MultiSelect = this.OptionsSelection.MultiSelect;
            g.SelectionMode = this.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect
                ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect;
            g.AllowUserToResizeColumns = this.OptionsCustomization.AllowColumnResizing;
            Font font = this.RowFont;
            g.DefaultCellStyle.Font = font;
            g.RowTemplate.Height = font.Height + 9;
            var even = new DataGridViewCellStyle();
            if (v.EnableAppearanceEvenRow && !this.Appearance.EvenRow.BackColor.IsEmpty)
                even.BackColor = this.Appearance.EvenRow.BackColor;
            g.AlternatingRowsDefaultCellStyle = even;
        }

        void ApplyColumn(GridColumn column, DataGridViewColumn c)
        {
            bool wasSyncing = this.syncing;
            this.syncing = true;
            c.HeaderText = column.Caption;
            c.MinimumWidth = Math.Max(2, column.MinWidth);
            bool fill = this.OptionsView.ColumnAutoWidth && !column.OptionsColumn.FixedWidth;
            c.AutoSizeMode = fill ? DataGridViewAutoSizeColumnMode.Fill : DataGridViewAutoSizeColumnMode.None;
            if (!fill) c.Width = Math.Max(c.MinimumWidth, column.Width);
            c.Resizable = column.OptionsColumn.AllowSize && !column.OptionsColumn.FixedWidth && !fill
                ? DataGridViewTriState.True : DataGridViewTriState.False;
            var style = new DataGridViewCellStyle();
            if (column.AppearanceCell.Font != null) style.Font = column.AppearanceCell.Font;
            if (column.AppearanceCell.TextOptions.VAlignment == VertAlignment.Top) style.Alignment = DataGridViewContentAlignment.TopLeft;
            if (WordWraps(column)) style.WrapMode = DataGridViewTriState.True;
            c.DefaultCellStyle = style;
            this.syncing = wasSyncing;
        }

        void SyncRows()
        {
            DataGridView g = this.Grid;
            if (g == null || this.lockCount > 0) return;
            int count = g.Columns.Count > 0 ? this.rowMap.Count : 0;
            if (g.RowCount != count)
            {
                g.RowCount = 0;
                g.RowCount = count;
            }
            g.Invalidate();
            AutoRowHeights();
        }

        /// <summary>With RowAutoHeight, each row gets the height of its tallest (wrapped) cell text,
        /// measured once after the changes of the current message.</summary>
        void AutoRowHeights()
        {
            DataGridView g = this.Grid;
            if (g == null || !this.OptionsView.RowAutoHeight || this.lockCount > 0 || this.heightsPending) return;
            if (!g.IsHandleCreated)
            {
                MeasureRowHeights();
                return;
            }
            this.heightsPending = true;
            g.BeginInvoke(new MethodInvoker(MeasureRowHeights));
        }

        void MeasureRowHeights()
        {
            this.heightsPending = false;
            DataGridView g = this.Grid;
            if (g == null || !this.OptionsView.RowAutoHeight || this.lockCount > 0) return;
            for (int row = 0; row < g.RowCount; row++)
            {
                int height = g.RowTemplate.Height;
                foreach (DataGridViewColumn c in g.Columns)
                {
                    GridColumn column = (GridColumn) c.Tag;
                    Font font = column.AppearanceCell.Font ?? this.RowFont;
                    string text = DisplayText(GetRowCellValue(row, column));
                    Size size = WordWraps(column)
                        ? TextRenderer.MeasureText(text, font, new Size(Math.Max(1, c.Width - 8), 0), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl)
                        : TextRenderer.MeasureText(text, font);
                    height = Math.Max(height, size.Height + 8);
                }
                if (g.Rows[row].Height != height) g.Rows[row].Height = height;
            }
        }

        void Hook(DataGridView g)
        {
            g.CellValueNeeded += Grid_CellValueNeeded;
            g.CellFormatting += Grid_CellFormatting;
            g.CellPainting += Grid_CellPainting;
            g.CellMouseClick += Grid_CellMouseClick;
            g.CellMouseEnter += Grid_CellMouseEnter;
            g.CellMouseLeave += Grid_CellMouseLeave;
            g.ColumnWidthChanged += Grid_ColumnWidthChanged;
            g.KeyDown += Grid_KeyDown;
            SyncAll();
        }

        void Unhook(DataGridView g)
        {
            g.CellValueNeeded -= Grid_CellValueNeeded;
            g.CellFormatting -= Grid_CellFormatting;
            g.CellPainting -= Grid_CellPainting;
            g.CellMouseClick -= Grid_CellMouseClick;
            g.CellMouseEnter -= Grid_CellMouseEnter;
            g.CellMouseLeave -= Grid_CellMouseLeave;
            g.ColumnWidthChanged -= Grid_ColumnWidthChanged;
            g.KeyDown -= Grid_KeyDown;
        }

        GridColumn ColumnAt(int index)
        {
            return index >= 0 && index < this.Grid.Columns.Count ? (GridColumn) this.Grid.Columns[index].Tag : null;
        }

        void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            object value = GetRowCellValue(e.RowIndex, ColumnAt(e.ColumnIndex));
            if (this.Grid.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) value = value is bool ? value : false;
            e.Value = value;
        }

        void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0) return;
            if (!(this.Grid.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn))
            {
                e.Value = DisplayText(e.Value);
                e.FormattingApplied = true;
            }
            if (this.RowCellStyle == null) return;
            // The handler starts from the cell's fore color, and only ForeColor is read back from
            // it. In DevExpress, RowCellStyle also applies the back color, font and other
            // appearance settings that the handler sets.
            var appearance = new AppearanceObject { ForeColor = e.CellStyle.ForeColor };
            this.RowCellStyle(this, new RowCellStyleEventArgs(e.RowIndex, ColumnAt(e.ColumnIndex), appearance));
            if (appearance.ForeColor != e.CellStyle.ForeColor)
                e.CellStyle.ForeColor = e.CellStyle.SelectionForeColor = appearance.ForeColor;
        }

        void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (column == null) return;
            if (e.RowIndex < 0)
            {
                // A hot header is drawn tinted unless a handler sets it back to Normal.
                var info = new GridColumnInfoArgs { State = e.ColumnIndex == this.hotHeader ? ObjectState.Hot : ObjectState.Normal };
                if (this.CustomDrawColumnHeader != null) this.CustomDrawColumnHeader(this, new ColumnHeaderCustomDrawEventArgs(info));
                if (info.State == ObjectState.Hot)
                {
                    e.PaintBackground(e.CellBounds, false);
                    using (var brush = new SolidBrush(Color.FromArgb(64, SystemColors.Highlight)))
                        e.Graphics.FillRectangle(brush, e.CellBounds);
                    e.PaintContent(e.CellBounds);
                    e.Handled = true;
                }
            }
            else if (this.CustomDrawCell != null)
            {
                e.PaintBackground(e.CellBounds, (e.State & DataGridViewElementStates.Selected) != 0);
                var args = new RowCellCustomDrawEventArgs(e.Graphics, e.CellBounds, column, GetRowCellValue(e.RowIndex, column));
                this.CustomDrawCell(this, args);
                e.Handled = args.Handled;
            }
        }

        void Grid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 || e.ColumnIndex < 0) return;
            this.hotHeader = e.ColumnIndex;
            this.Grid.InvalidateCell(e.ColumnIndex, -1);
        }

        void Grid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 || e.ColumnIndex < 0) return;
            this.hotHeader = -1;
            this.Grid.InvalidateCell(e.ColumnIndex, -1);
        }

        /// <summary>A click on an editable check-box cell toggles it: CellValueChanging, then the value is stored.</summary>
        void Grid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (e.RowIndex < 0 || e.Button != MouseButtons.Left || column == null || !this.OptionsBehavior.Editable ||
                !column.OptionsColumn.AllowEdit || !(this.Grid.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn))
                return;
            object newValue = !true.Equals(GetRowCellValue(e.RowIndex, column));
            // The event is raised only for a left click on an editable check-box cell, and the
            // toggled value is written to the data item straight after the handlers return. In
            // DevExpress, CellValueChanging is raised whenever the value of any kind of in-place
            // editor changes.
            if (this.CellValueChanging != null)
                this.CellValueChanging(this, new CellValueChangedEventArgs(e.RowIndex, newValue));
            PropertyDescriptor p = FindProperty(column);
            object row = GetRow(e.RowIndex);
            if (p != null && row != null && !p.IsReadOnly) p.SetValue(row, newValue);
            this.Grid.InvalidateRow(e.RowIndex);
        }

        void Grid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (this.syncing) return;
            GridColumn column = (GridColumn) e.Column.Tag;
            if (column != null && column.Width != e.Column.Width) column.Width = e.Column.Width;
            AutoRowHeights();
        }

        void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.KeyDown != null) this.KeyDown(this, e);
        }
        #endregion

        #region Selection and clipboard
        public void Focus()
        {
            if (this.Grid != null) this.Grid.Focus();
        }

        public void SelectAll()
        {
            if (this.Grid != null) this.Grid.SelectAll();
        }

        /// <summary>The number of rows with a selected cell.</summary>
        public int SelectedRowsCount
        {
            get
            {
                return this.Grid == null ? 0 : this.Grid.SelectedCells.Cast<DataGridViewCell>().Select(c => c.RowIndex).Distinct().Count();
            }
        }

        public bool IsCellSelected(int rowHandle, GridColumn column)
        {
            DataGridViewColumn c = FindGridColumn(column);
            return c != null && IsValidRow(rowHandle) && rowHandle < this.Grid.RowCount && this.Grid[c.Index, rowHandle].Selected;
        }

        /// <summary>Puts the selected cells on the clipboard as text: one line per row, cells separated by tabs.</summary>
        public void CopyToClipboard()
        {
            if (this.Grid == null) return;
            var cells = this.Grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            if (cells.Count == 0) return;
            var rows = cells.Select(c => c.RowIndex).Distinct().OrderBy(r => r).ToList();
            var columns = cells.Select(c => c.ColumnIndex).Distinct().OrderBy(c => c).ToList();
            var text = new StringBuilder();
            foreach (int row in rows)
            {
                if (text.Length > 0) text.Append("\r\n");
                text.Append(String.Join("\t", columns.Select(c =>
                    this.Grid[c, row].Selected ? DisplayText(GetRowCellValue(row, ColumnAt(c))) : String.Empty)));
            }
            Clipboard.SetDataObject(new DataObject(DataFormats.UnicodeText, text.ToString()), true);
        }
        #endregion

        #region Layout
        /// <summary>Writes each column's field name, visible index and width.</summary>
        public void SaveLayoutToStream(Stream stream)
        {
            // The layout is written as binary records of field name, visible index and width only.
            // DevExpress saves layouts as XML and includes many more settings, such as sorting and
            // filtering. A stream from one therefore cannot be read by the other.
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(this.Columns.Count);
                foreach (GridColumn column in this.Columns)
                {
                    writer.Write(column.FieldName);
                    writer.Write(column.VisibleIndex);
                    writer.Write(column.Width);
                }
            }
        }

        /// <summary>Gives the columns with a saved field name their saved width, visibility and order.</summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            var saved = new List<Tuple<GridColumn, int, int>>();
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string fieldName = reader.ReadString();
                    int visibleIndex = reader.ReadInt32(), width = reader.ReadInt32();
                    GridColumn column = this.Columns.FirstOrDefault(c => c.FieldName == fieldName);
                    if (column != null) saved.Add(Tuple.Create(column, visibleIndex, width));
                }
            }
            BeginUpdate();
            // The saved columns are applied in order of their saved visible index, so each insert
            // lands after the ones placed before it. Columns whose field name is not in the stream
            // keep their current width and position. Because of BeginUpdate, the grid is rebuilt
            // only once, at EndUpdate.
            foreach (var s in saved.OrderBy(s => s.Item2))
            {
                s.Item1.Width = s.Item3;
                s.Item1.VisibleIndex = s.Item2;
            }
            EndUpdate();
        }
        #endregion
    }
}
