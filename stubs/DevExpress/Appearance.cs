// Stands in for DevExpress's appearance objects (DevExpress.Utils.AppearanceObject and the
// view's appearance set) that ResultsPanel sets: row font, even-row back colour, cell font,
// vertical alignment and the fore colour a RowCellStyle handler gives a cell.
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
    }

    public class TextOptions
    {
        readonly AppearanceObject owner;
        VertAlignment vAlignment;

        internal TextOptions(AppearanceObject owner) { this.owner = owner; }

        public VertAlignment VAlignment
        {
            get { return this.vAlignment; }
            set { this.vAlignment = value; this.owner.OnChanged(); }
        }
    }

    /// <summary>Colours, font and text options; raises Changed so the view shows a new value.</summary>
    public class AppearanceObject
    {
        Font font;
        Color foreColor, backColor;

        public AppearanceObject()
        {
            this.Options = new AppearanceOptions();
            this.TextOptions = new TextOptions(this);
        }

        internal event EventHandler Changed;

        public AppearanceOptions Options { get; private set; }
        public TextOptions TextOptions { get; private set; }

        public Font Font
        {
            get { return this.font; }
            set { this.font = value; OnChanged(); }
        }

        public Color ForeColor
        {
            get { return this.foreColor; }
            set { this.foreColor = value; OnChanged(); }
        }

        public Color BackColor
        {
            get { return this.backColor; }
            set { this.backColor = value; this.Options.UseBackColor = !value.IsEmpty; OnChanged(); }
        }

        internal void OnChanged()
        {
            if (this.Changed != null) this.Changed(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.Utils;

    /// <summary>The appearances of a grid view that ResultsPanel sets.</summary>
    public class GridViewAppearances
    {
        internal GridViewAppearances(EventHandler changed)
        {
            this.Row = new AppearanceObject();
            this.EvenRow = new AppearanceObject();
            this.FixedLine = new AppearanceObject();
            this.Row.Changed += changed;
            this.EvenRow.Changed += changed;
        }

        public AppearanceObject Row { get; private set; }
        public AppearanceObject EvenRow { get; private set; }
        public AppearanceObject FixedLine { get; private set; }
    }
}
