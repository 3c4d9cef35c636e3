// Stands in for the small DevExpress enums and settings holders that ResultsPanel's designer code
// names (look and feel, border style, alignment, header state, sort order, fixed columns,
// selection mode). They hold the value they are given; GridView reads the ones that change
// what is shown.
using System.Drawing;

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, Style3D }

    /// <summary>Look-and-feel settings of a grid control; the WinForms grid keeps its own look.</summary>
    public class UserLookAndFeel
    {
        public LookAndFeelStyle Style { get; set; }
        public bool UseDefaultLookAndFeel { get; set; } = true;
        public bool UseWindowsXPTheme { get; set; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder }
}

namespace DevExpress.Utils
{
    public enum VertAlignment { Default, Top }
}

namespace DevExpress.Utils.Drawing
{
    /// <summary>The drawing state of a header: Hot while the mouse is over it.</summary>
    public enum ObjectState { Normal, Hot }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending }
    public enum UnboundColumnType { Bound, String }
}

namespace DevExpress.XtraGrid
{
    /// <summary>What a column is sorted by; this grid always sorts by the cell value.</summary>
    public enum ColumnSortMode { Default, Value }
}

namespace DevExpress.XtraGrid.Columns
{
    public enum FixedStyle { None, Left }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum GridMultiSelectMode { RowSelect, CellSelect }
    public enum DrawFocusRectStyle { CellFocus, None }
}
