// Stands in for DevExpress's grid column types (DevExpress.XtraGrid.Columns) that ResultsPanel
// names: GridColumn with its field, caption, visible index, width, best fit, editor, cell
// appearance and column options; the column collection; the sort info the view sorts by.
using System;
using System.Collections.ObjectModel;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        readonly GridColumn owner;
        bool allowEdit = true, allowSize = true, fixedWidth;

        internal OptionsColumn(GridColumn owner) { this.owner = owner; }

        public bool AllowEdit { get { return this.allowEdit; } set { this.allowEdit = value; this.owner.OnChanged(); } }
        public bool AllowSize { get { return this.allowSize; } set { this.allowSize = value; this.owner.OnChanged(); } }
        /// <summary>The column keeps its width when the view fits its columns to its width.</summary>
        public bool FixedWidth { get { return this.fixedWidth; } set { this.fixedWidth = value; this.owner.OnChanged(); } }
    }

    /// <summary>A column of a grid view, showing the field FieldName of each row.</summary>
    public class GridColumn
    {
        string caption = String.Empty;
        int width = 75, minWidth = 20;
        RepositoryItem columnEdit;

        // Before the column joins a view its place is kept here.
        internal int PendingIndex = -1;

        public GridColumn()
        {
            this.FieldName = String.Empty;
            this.Name = String.Empty;
            this.AppearanceCell = new AppearanceObject();
            this.AppearanceCell.Changed += delegate { OnChanged(); };
            this.OptionsColumn = new OptionsColumn(this);
        }

        internal GridView View { get; set; }

        public string Name { get; set; }
        public string FieldName { get; set; }
        public FixedStyle Fixed { get; set; }
        public ColumnSortMode SortMode { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public AppearanceObject AppearanceCell { get; private set; }
        public OptionsColumn OptionsColumn { get; private set; }

        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value ?? String.Empty; OnChanged(); }
        }

        public RepositoryItem ColumnEdit
        {
            get { return this.columnEdit; }
            set { this.columnEdit = value; OnChanged(); }
        }

        /// <summary>Position among the shown columns; -1 hides the column, a position past the end puts it last.</summary>
        public int VisibleIndex
        {
            get { return this.View != null ? this.View.GetVisibleIndex(this) : this.PendingIndex; }
            set
            {
                if (this.View != null)
                {
                    this.View.SetVisibleIndex(this, value);
                }
                else
                {
                    this.PendingIndex = value < 0 ? -1 : value;
                }
            }
        }

        /// <summary>Showing a hidden column puts it among the shown ones in the order of the view's Columns.</summary>
        public bool Visible
        {
            get { return this.VisibleIndex >= 0; }
            set
            {
                if (value == this.Visible) return;
                this.VisibleIndex = !value ? -1 : this.View != null ? this.View.GetNaturalIndex(this) : Int32.MaxValue;
            }
        }

        public int MinWidth
        {
            get { return this.minWidth; }
            set
            {
                this.minWidth = Math.Max(0, value);
                if (this.width < this.minWidth) this.Width = this.minWidth;
                else OnChanged();
            }
        }

        public int Width
        {
            get { return this.width; }
            set
            {
                value = Math.Max(value, this.minWidth);
                if (value == this.width) return;
                this.width = value;
                if (this.View != null) this.View.OnColumnWidthChanged(this);
            }
        }

        /// <summary>Sets the width to fit the caption and every cell's text.</summary>
        public void BestFit()
        {
            if (this.View != null) this.Width = this.View.CalcBestWidth(this);
        }

        internal void OnChanged()
        {
            if (this.View != null) this.View.OnColumnChanged(this);
        }
    }

    /// <summary>The columns of a view; adding or removing one updates the view.</summary>
    public class GridColumnCollection : Collection<GridColumn>
    {
        readonly GridView view;

        internal GridColumnCollection(GridView view) { this.view = view; }

        /// <summary>The column at index, or null when there is none.</summary>
        public new GridColumn this[int index]
        {
            get { return index >= 0 && index < this.Count ? base[index] : null; }
        }

        public void AddRange(GridColumn[] columns)
        {
            foreach (GridColumn c in columns) Add(c);
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            base.InsertItem(index, item);
            this.view.OnColumnAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            GridColumn item = base[index];
            base.RemoveItem(index);
            this.view.OnColumnRemoved(item);
        }

        protected override void ClearItems()
        {
            var items = new GridColumn[this.Count];
            CopyTo(items, 0);
            base.ClearItems();
            foreach (GridColumn c in items) this.view.OnColumnRemoved(c);
        }
    }

    /// <summary>Sort the view's rows by a column.</summary>
    public class GridColumnSortInfo
    {
        public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder)
        {
            this.Column = column;
            this.SortOrder = sortOrder;
        }

        public GridColumn Column { get; private set; }
        public ColumnSortOrder SortOrder { get; private set; }
    }

    public class GridColumnSortInfoCollection : Collection<GridColumnSortInfo>
    {
        readonly Action changed;

        internal GridColumnSortInfoCollection(Action changed) { this.changed = changed; }

        public void AddRange(GridColumnSortInfo[] sortInfos)
        {
            foreach (GridColumnSortInfo s in sortInfos) base.InsertItem(this.Count, s);
            this.changed();
        }

        protected override void InsertItem(int index, GridColumnSortInfo item) { base.InsertItem(index, item); this.changed(); }
    }
}
