using System;
using System.Drawing;
using System.Drawing.Drawing2D;

class RectangleHelpers
{
    #region Rectangle movement

    /// <summary>
    /// Scales a source rectangle to comply with the target dimensions while keeping the aspect ratio.
    /// </summary>
    public static Rectangle FitInside(Rectangle source, Size target)
    {
        // Source area is either too small or too large...
        if (source.Height < target.Height || source.Width < target.Width )
        {
            // ...in either case create a valid rectangle using the aspect of the target 
            // picture box. Start with the source's width, it's always available...
            float aspect = (float)target.Width / System.Math.Max(1, target.Height);
            // Max(1, ...) above keeps a zero-height target from dividing by zero. Example: a
            // 160x90 target gives aspect 1.78, so a source 100 wide becomes 100x56; a 90x160
            // target gives aspect 0.56, so a source 100 high becomes 56x100.
            if ( aspect > 1 ) 
            { 
                return new Rectangle(source.Left, source.Top, source.Width, (int)(source.Width / aspect)); 
            }

            return new Rectangle(source.Left, source.Top, (int)(source.Height * aspect), source.Height);
        }

        // ...source has enough dimensions so place it in the middle of the picture box 
        return new Rectangle(source.X + (source.Width - target.Width) / 2, source.Y + (source.Height - target.Height) / 2, target.Width, target.Height);
    }


    /// <summary>
    /// Resizes a rectangle passed as 'ref' by either positive or negative percentages. Positive
    /// values make it bigger, negatives make it smaller. Resizing is done relative to the current
    /// size; i.e. summing up ±10 percent will result in an overall size of ±21 percent.
    /// </summary>
    public static void InflateByPercent(ref Rectangle rect, int percentX, int percentY)
    {
        // Deltas are truncated toward zero and applied to each side, so width 200 at 10 percent
        // gives deltaw 20 and a new width of 240.
        int deltaw = rect.Width * Math.Abs(percentX) / 100;
        int deltah = rect.Height * Math.Abs(percentY) / 100;

        rect.Inflate(deltaw * Math.Sign(percentX), deltah * Math.Sign(percentY));
    }


    public static void InflateByPercent(ref Rectangle rect, int percent) { InflateByPercent(ref rect, percent, percent); }


    /// <summary>
    /// Deflation is inflation with negated percentages, so the truncation is the same as when
    /// inflating.
    /// </summary>
    public static void DeflateByPercent(ref Rectangle rect, int percentX, int percentY) { InflateByPercent(ref rect, -percentX, -percentY); }
    public static void DeflateByPercent(ref Rectangle rect, int percent) { InflateByPercent(ref rect, -percent); }


    /// <summary>
    /// Keeps the top-left corner and scales only the size: 150 percent turns 80x40 into 120x60.
    /// </summary>
    public static Rectangle ScaleByPercent(Rectangle rect, int percent)
    {
        return new Rectangle(rect.Left, rect.Top, rect.Width * percent / 100, rect.Height * percent / 100);
    }


    /// <summary>
    /// Enlarges a rectangle passed as 'ref' by the given number of points in total, split evenly between both sides.
    /// </summary>
    public static void InflateBy(ref Rectangle rect, int value) { rect.Inflate(value / 2, value / 2); }


    /// <summary>
    /// As in InflateBy, odd values are halved downwards: 5 shrinks each side by 2, the size by 4.
    /// </summary>
    public static void DeflateBy(ref Rectangle rect, int Value) { rect.Inflate(-(Value / 2), -(Value / 2)); }


    public static Point TopLeft(Rectangle rect)
    {
        return new Point(rect.Left, rect.Top);
    }

    public static Point TopRight(Rectangle rect)
    {
        return new Point(rect.Right, rect.Top);
    }

    public static Point BottomLeft(Rectangle rect)
    {
        return new Point(rect.Left, rect.Bottom);
    }

    public static Point BottomRight(Rectangle rect)
    {
        return new Point(rect.Right, rect.Bottom);
    }

    /// <summary>
    /// Returns a rectangle that's as wide as rect is high and has the same location but a square shape.
    /// </summary>
    public static Rectangle ToSquare(Rectangle rect)
    {
        return new Rectangle(rect.Left, rect.Top, rect.Height, rect.Height);
    }


    /// <summary>
    /// Returns a rectangle that's the size of an image located at rect. The rectangle rest returns
    /// the remainder of rect to be used as label location.
    /// </summary>
    public static Rectangle SplitLeftSquare(Rectangle rect, Size imageSize, out Rectangle rest)
    {
        Rectangle r = ToSquare(rect);
        // rest begins at the square's right edge and takes the width left over, e.g. 200x40 gives
        // a 160x40 rest at Left + 40.
        rest = new Rectangle(r.Right, rect.Top, rect.Width - r.Width, rect.Height);

        return FitInside(r, imageSize);
    }


    public static Rectangle TrimLeft(Rectangle rect, int Padding)
    {
        // Cuts the padding off the left side without going below zero width.
        return new Rectangle(Math.Min(rect.Right, rect.Left + Padding),
                             rect.Top,
                             Math.Max(0, rect.Width - Padding),
                             rect.Height);
    }


    /// <summary>
    /// Centers a rectangle of dimension width/height within a passed rectangle.
    /// </summary>
    public static Rectangle CenterWithin(int width, int height, Rectangle bounds)
    {
        int dw = 0;
        int dh = 0;

        // An axis where the inner size is not smaller than bounds keeps the full bounds extent.
        if (width < bounds.Width) { dw = bounds.Width - width; }
        if (height < bounds.Height) { dh = bounds.Height - height; }

        if (dw == 0 && dh == 0) { return bounds; }

        Rectangle Ret = new Rectangle(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
        // Half the difference comes off each side. An odd difference leaves the result one larger,
        // e.g. bounds 105 wide and width 100 give 101.
        Ret.Inflate(-(dw / 2), -(dh / 2));

        return Ret;
    }


    /// <summary>
    /// Calculates the width of part relative to the width of whole in percent.
    /// </summary>
    public static int WidthPercentOf(Rectangle whole, Rectangle part)
    {
        // A zero or negative whole width yields 100 instead of dividing by zero. Part 50 of whole
        // 200 gives 25, and a part wider than whole gives more than 100.
        return whole.Width <= 0 ? 100 : part.Width * 100 / whole.Width;
    }


    /// <summary>
    /// Returns a copy of a rectangle moved by the given horizontal and vertical offsets.
    /// </summary>
    public static Rectangle OffsetBy(Rectangle rect, int Deltax, int Deltay)
    {
        return new Rectangle(rect.Left + Deltax, rect.Top + Deltay, rect.Width, rect.Height);
    }

    #endregion

    #region Colour

    public static bool AreColorsSimilar(Color color, Color Compare)
    {
        // Since the Color struct does not implement IComparable<>, a straight greater/smaller comparison is not possible.
        // Therefore the sum of the channel differences is calculated.

        int delta = 0;
        delta = delta + System.Math.Abs(color.R - Compare.R);
        delta = delta + System.Math.Abs(color.G - Compare.G);
        delta = delta + System.Math.Abs(color.B - Compare.B);

        // The channel sum ranges from 0 to 765. Similar means per below 30, i.e. a sum of at most
        // 230. White against (200,200,200) sums to 165, giving 21: similar. Alpha is not compared.
        int per = System.Math.Min(100, System.Math.Max(0, delta * 100 / 768));

        return per < 30;
    }

    /// <summary>
    /// Returns the first of first and second that stands out from Compare, otherwise fallback,
    /// which is not checked.
    /// </summary>
    public static Color PickContrastingColor(Color first, Color second, Color fallback, Color Compare)
    {
        if (!AreColorsSimilar(first, Compare)) { return first; }
        if (!AreColorsSimilar(second, Compare)) { return second; }
        return fallback;
    }

    #endregion

    #region Fonts

    /// <summary>
    /// A 1x1 bitmap supplies a Graphics without needing a control. width limits the layout width so
    /// the text wraps, and ToSize truncates fractional results.
    /// </summary>
    public static Size MeasureTextSize(string text, Font font, int width)
    {
        Size Ret;

        using (Bitmap B = new Bitmap(1, 1))
        {
            using (Graphics g = Graphics.FromImage(B))
            {
                Ret = (g.MeasureString(text, font, width)).ToSize();
            }
        }

        return Ret;
    }


    public static Size MeasureTextSize(string text, Font font)
    {
        Size Ret;

        using (Bitmap B = new Bitmap(1, 1))
        {
            using (Graphics g = Graphics.FromImage(B))
            {
                Ret = (g.MeasureString(text, font)).ToSize();
            }
        }

        return Ret;
    }


    public static int MeasureLineHeight(Font font)
    {
        int Ret;

        using (Bitmap B = new Bitmap(1, 1))
        {
            using (Graphics g = Graphics.FromImage(B))
            {
                // The line height is taken from measuring a single "M".
                Ret = (g.MeasureString("M", font)).ToSize().Height;
            }
        }

        return Ret;
    }

    #endregion

    /// <summary>
    /// Transforms the rgb values of source for a grey-toned result.
    /// </summary>
    public static Bitmap ToGrayscale(Bitmap source)
    {
        // The caller owns the returned bitmap; source is left unchanged.
        Bitmap Greyscale = new Bitmap(source.Width, source.Height);
        // y walks rows and x walks columns, so GetPixel and SetPixel take (x, y) as (column, row).
        for (int y = 0; y < Greyscale.Height; y++)
        {
            for (int x = 0; x < Greyscale.Width; x++)
            {
                Color c = source.GetPixel(x, y);
                // The weights sum to 1.0, so grey stays within 0 to 255; alpha is carried over
                // unchanged.
                int grey = (int)(c.R * 0.3 + c.G * 0.59 + c.B * 0.11);
                Greyscale.SetPixel(x, y, Color.FromArgb(c.A, grey, grey, grey));
            }
        }

        return Greyscale;
    }

    /// <summary>
    /// Holds one shared instance per format, created once. Every call returns the same object, so
    /// callers must neither modify nor dispose it.
    /// </summary>
    internal static class TextFormats
    {
        private static StringFormat defaultFormat;
        private static StringFormat ellipsisFormat;
        private static StringFormat farFormat;
        private static StringFormat topLineFormat;
        private static StringFormat pathEllipsisFormat;
        private static StringFormat centerFormat;

        static TextFormats()
        {
            ellipsisFormat = new StringFormat(StringFormatFlags.NoWrap);
            ellipsisFormat.Alignment = StringAlignment.Near;
            ellipsisFormat.LineAlignment = StringAlignment.Center;
            ellipsisFormat.Trimming = StringTrimming.EllipsisCharacter;

            // Every other format is a copy of ellipsisFormat (no wrapping, vertically centred,
            // character ellipsis) with at most one property changed.
            defaultFormat = new StringFormat(ellipsisFormat);

            farFormat = new StringFormat(ellipsisFormat);
            farFormat.Alignment = StringAlignment.Far;

            topLineFormat = new StringFormat(ellipsisFormat);
            topLineFormat.LineAlignment = StringAlignment.Near;

            pathEllipsisFormat = new StringFormat(ellipsisFormat);
            pathEllipsisFormat.Trimming = StringTrimming.EllipsisPath;

            centerFormat = new StringFormat(ellipsisFormat);
            centerFormat.Alignment = StringAlignment.Center;
        }

        public static StringFormat DefaultFormat() { return defaultFormat; }

        public static StringFormat EllipsisFormat() { return ellipsisFormat; }

        public static StringFormat TopLineFormat() { return topLineFormat; }

        public static StringFormat FarFormat() { return farFormat; }

        public static StringFormat PathEllipsisFormat() { return pathEllipsisFormat; }

        public static StringFormat CenterFormat() { return centerFormat; }
    }

}
