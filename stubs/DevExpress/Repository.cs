// Stands in for DevExpress's in-place editor settings (DevExpress.XtraEditors.Repository) that
// ResultsPanel uses: a memo editor whose WordWrap makes the cells of a column wrap their text,
// kept in the grid control's RepositoryItems and handed to a column's ColumnEdit.
using System.Collections.ObjectModel;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Editor settings a column can use.</summary>
    public class RepositoryItem
    {
    }

    /// <summary>A multi-line text editor; with WordWrap the column's cells wrap at the column width.</summary>
    public class RepositoryItemMemoEdit : RepositoryItem
    {
        public bool WordWrap { get; set; } = true;
    }

    public class RepositoryItemCollection : Collection<RepositoryItem>
    {
    }
}
