// Stand-in for the maker's controls library ZalriLio.SQL.Controls: a small help icon placed next
// to an option. Pointing at it shows its HelpText as a tool tip; clicking it opens a small help
// box with a title bar (title drawn in FormTitleColor) and the text, closed by a click or by
// clicking elsewhere.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalriLio.SQL.Controls.InteractiveHelp
{
    public class InteractiveHelpAnchor : Control
    {
        private readonly ToolTip toolTip = new ToolTip();
        private string helpText;
        private Color formTitleColor = Color.White;

        public InteractiveHelpAnchor()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Color.Transparent;
            Size = new Size(16, 16);
        }

        /// <summary>The help shown on pointing at or clicking the icon.</summary>
        public string HelpText
        {
            get { return this.helpText; }
            set
            {
                this.helpText = value;
                this.toolTip.SetToolTip(this, value);
            }
        }

        /// <summary>The colour of the title in the help box.</summary>
        public Color FormTitleColor
        {
            get { return this.formTitleColor; }
            set { this.formTitleColor = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle circle = new Rectangle(0, 0, Math.Min(Width, Height) - 1, Math.Min(Width, Height) - 1);
            using (Brush fill = new SolidBrush(Color.FromArgb(40, 100, 190)))
                e.Graphics.FillEllipse(fill, circle);
            using (Font font = new Font(FontFamily.GenericSansSerif, circle.Height * 0.55f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString("?", font, Brushes.White, circle, format);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (String.IsNullOrEmpty(this.helpText))
                return;

            this.toolTip.Hide(this);
            HelpBox box = new HelpBox(this.helpText, this.formTitleColor);
            // Below right of the icon, moved back onto the screen when it would go past an edge.
            Point corner = PointToScreen(new Point(Width, Height));
            Rectangle area = Screen.FromControl(this).WorkingArea;
            box.Location = new Point(Math.Max(area.Left, Math.Min(corner.X, area.Right - box.Width)),
                Math.Max(area.Top, Math.Min(corner.Y, area.Bottom - box.Height)));
            box.Show(FindForm());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.toolTip.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>The box a click opens: a title bar and the help text.</summary>
        private sealed class HelpBox : Form
        {
            public HelpBox(string text, Color titleColor)
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                // The form's own colour shows as a one-pixel frame round the title and the text.
                BackColor = Color.FromArgb(40, 100, 190);

                Size textSize = TextRenderer.MeasureText(text, Font, new Size(300, 0), TextFormatFlags.WordBreak);
                int width = Math.Max(160, textSize.Width + 14);

                Label title = new Label();
                title.Location = new Point(1, 1);
                title.Size = new Size(width - 2, 20);
                title.Text = "Help";
                title.TextAlign = ContentAlignment.MiddleLeft;
                title.Font = new Font(Font, FontStyle.Bold);
                title.ForeColor = titleColor;

                Label body = new Label();
                body.Location = new Point(1, 21);
                body.Size = new Size(width - 2, textSize.Height + 12);
                body.Padding = new Padding(6);
                body.BackColor = SystemColors.Info;
                body.ForeColor = SystemColors.InfoText;
                body.Text = text;

                Controls.Add(title);
                Controls.Add(body);
                ClientSize = new Size(width, body.Bottom + 1);

                title.Click += delegate { Close(); };
                body.Click += delegate { Close(); };
                Deactivate += delegate { Close(); };
            }
        }
    }
}
