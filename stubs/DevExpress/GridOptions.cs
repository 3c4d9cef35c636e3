// Stands in for the DevExpress grid view option sets that ResultsPanel's code sets
// (OptionsView, OptionsBehavior, OptionsCustomization, OptionsSelection, and the filter, layout
// and menu options). Those that change what is shown raise a change the view applies; the others
// hold their value.
using System;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>A set of options that tells its view when one changes.</summary>
    public abstract class ViewOptionsBase
    {
        readonly Action changed;

        protected ViewOptionsBase(Action changed) { this.changed = changed; }

        /// <summary>
        /// Calls changed even when the value equals the old one. DevExpress options raise their
        /// change only when the value differs.
        /// </summary>
        protected void Set<T>(ref T field, T value)
        {
            field = value;
            if (this.changed != null) this.changed();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Views.Base;

    public class GridOptionsView : ViewOptionsBase
    {
        bool showVertLines = true, showHorzLines = true, showColumnHeaders = true, showIndicator = true;
        bool columnAutoWidth = true, rowAutoHeight, enableAppearanceEvenRow;

        internal GridOptionsView(Action changed) : base(changed) { }

        public bool ShowVertLines { get { return this.showVertLines; } set { Set(ref this.showVertLines, value); } }
        public bool ShowHorzLines { get { return this.showHorzLines; } set { Set(ref this.showHorzLines, value); } }
        public bool ShowColumnHeaders { get { return this.showColumnHeaders; } set { Set(ref this.showColumnHeaders, value); } }
        /// <summary>The indicator is the row header column at the left.</summary>
        public bool ShowIndicator { get { return this.showIndicator; } set { Set(ref this.showIndicator, value); } }
        /// <summary>Columns without a fixed width share the view's width.</summary>
        public bool ColumnAutoWidth { get { return this.columnAutoWidth; } set { Set(ref this.columnAutoWidth, value); } }
        /// <summary>Rows grow to show all of their (wrapped) text.</summary>
        public bool RowAutoHeight { get { return this.rowAutoHeight; } set { Set(ref this.rowAutoHeight, value); } }
        public bool EnableAppearanceEvenRow { get { return this.enableAppearanceEvenRow; } set { Set(ref this.enableAppearanceEvenRow, value); } }
        /// <summary>
        /// ShowDetailButtons and ShowGroupPanel default to false here and tell the view nothing
        /// when set. DevExpress shows both by default.
        /// </summary>
        public bool ShowDetailButtons { get; set; }
        public bool ShowGroupPanel { get; set; }
        public bool ShowPreviewLines { get; set; }
    }

    public class GridOptionsBehavior : ViewOptionsBase
    {
        bool editable = true;

        internal GridOptionsBehavior(Action changed) : base(changed) { }

        public bool Editable { get { return this.editable; } set { Set(ref this.editable, value); } }
        public bool AutoSelectAllInEditor { get; set; }
        public bool AutoUpdateTotalSummary { get; set; }
        public bool KeepFocusedRowOnUpdate { get; set; }
    }

    public class GridOptionsCustomization : ViewOptionsBase
    {
        bool allowColumnResizing = true;

        internal GridOptionsCustomization(Action changed) : base(changed) { }

        public bool AllowColumnResizing { get { return this.allowColumnResizing; } set { Set(ref this.allowColumnResizing, value); } }
        /// <summary>
        /// AllowColumnMoving, AllowFilter, AllowGroup and AllowSort default to false in this stub
        /// and raise no change. In DevExpress all four default to true.
        /// </summary>
        public bool AllowColumnMoving { get; set; }
        public bool AllowFilter { get; set; }
        public bool AllowGroup { get; set; }
        public bool AllowSort { get; set; }
    }

    public class GridOptionsSelection : ViewOptionsBase
    {
        bool multiSelect;
        GridMultiSelectMode multiSelectMode;

        internal GridOptionsSelection(Action changed) : base(changed) { }

        public bool MultiSelect { get { return this.multiSelect; } set { Set(ref this.multiSelect, value); } }
        public GridMultiSelectMode MultiSelectMode { get { return this.multiSelectMode; } set { Set(ref this.multiSelectMode, value); } }
        public bool EnableAppearanceFocusedCell { get; set; }
        public bool EnableAppearanceHideSelection { get; set; }
        public bool UseIndicatorForSelection { get; set; }
    }

    public class GridOptionsFilter
    {
        public bool AllowColumnMRUFilterList { get; set; }
        public bool AllowFilterEditor { get; set; }
        public bool AllowMRUFilterList { get; set; }
    }

    public class OptionsColumnLayout
    {
        public bool AddNewColumns { get; set; }
        public bool RemoveOldColumns { get; set; }
        public bool StoreLayout { get; set; }
    }

    public class GridOptionsLayout
    {
        public GridOptionsLayout() { this.Columns = new OptionsColumnLayout(); }
        public OptionsColumnLayout Columns { get; private set; }
    }

    public class GridOptionsMenu
    {
        public bool EnableColumnMenu { get; set; }
        public bool EnableFooterMenu { get; set; }
        public bool EnableGroupPanelMenu { get; set; }
    }
}
