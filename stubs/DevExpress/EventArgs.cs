// Stands in for the DevExpress grid event arguments and handlers ResultsPanel subscribes to:
// CellValueChanging, CustomDrawCell, ColumnWidthChanged (Views.Base), RowCellStyle and
// CustomDrawColumnHeader (Views.Grid) with the header state they set (Views.Grid.ViewInfo).
using System;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Base
{
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
    public delegate void ColumnEventHandler(object sender, ColumnEventArgs e);

    /// <summary>A cell of a row that is being given a new value.</summary>
    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, object value)
        {
            this.RowHandle = rowHandle;
            this.Value = value;
        }

        public int RowHandle { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>A cell about to be drawn; a handler that draws it itself sets Handled.</summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(Graphics graphics, Rectangle bounds, GridColumn column, object cellValue)
        {
            this.Graphics = graphics;
            this.Bounds = bounds;
            this.Column = column;
            this.CellValue = cellValue;
        }

        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public GridColumn Column { get; private set; }
        public object CellValue { get; private set; }
        public bool Handled { get; set; }
    }

    public class ColumnEventArgs : EventArgs
    {
        public ColumnEventArgs(GridColumn column) { this.Column = column; }
        public GridColumn Column { get; private set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    /// <summary>What a column header is drawn with.</summary>
    public class GridColumnInfoArgs
    {
        public ObjectState State { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);
    public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);

    /// <summary>A cell about to be drawn; the handler may change its Appearance.</summary>
    public class RowCellStyleEventArgs : EventArgs
    {
        public RowCellStyleEventArgs(int rowHandle, GridColumn column, AppearanceObject appearance)
        {
            this.RowHandle = rowHandle;
            this.Column = column;
            this.Appearance = appearance;
        }

        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public AppearanceObject Appearance { get; private set; }
    }

    /// <summary>A column header about to be drawn.</summary>
    public class ColumnHeaderCustomDrawEventArgs : EventArgs
    {
        public ColumnHeaderCustomDrawEventArgs(GridColumnInfoArgs info) { this.Info = info; }
        public GridColumnInfoArgs Info { get; private set; }
    }
}
