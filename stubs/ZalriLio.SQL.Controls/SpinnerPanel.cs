// Stand-in for the maker's controls library ZalriLio.SQL.Controls: a "working" indicator. While
// it is shown it draws a ring of spokes, one after another highlighted, turning about eight times
// a second, in the colour of its SkinManager.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalriLio.SQL.Controls
{
    public class SpinnerPanel : Control, ISupportInitialize
    {
        private const int SpokeCount = 12;
        private const int MaximumDiameter = 32;

        private readonly Timer timer = new Timer();
        private SkinManager skinManager;
        private int leadSpoke;
        private bool initializing;

        public SpinnerPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            this.timer.Interval = 1000 / SpokeCount;
            this.timer.Tick += delegate
            {
                this.leadSpoke = (this.leadSpoke + 1) % SpokeCount;
                Invalidate();
            };
        }

        public SpinnerPanel(IContainer container)
            : this()
        {
            container.Add(this);
        }

        /// <summary>The skin whose colours the spinner is drawn in.</summary>
        public SkinManager SkinManager
        {
            get { return this.skinManager; }
            set
            {
                this.skinManager = value;
                Invalidate();
            }
        }

        void ISupportInitialize.BeginInit()
        {
            this.initializing = true;
        }

        void ISupportInitialize.EndInit()
        {
            this.initializing = false;
            UpdateAnimation();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            UpdateAnimation();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateAnimation();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            this.timer.Stop();
            base.OnHandleDestroyed(e);
        }

        /// <summary>Turns only while the spinner can be seen.</summary>
        private void UpdateAnimation()
        {
            this.timer.Enabled = !this.initializing && !IsDisposed && IsHandleCreated && Visible;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int diameter = Math.Min(MaximumDiameter, Math.Min(ClientSize.Width, ClientSize.Height) - 2);
            if (diameter < 8)
                return;

            Color color = this.skinManager != null ? this.skinManager.HighlightColor : SystemColors.Highlight;
            float centreX = ClientSize.Width / 2f, centreY = ClientSize.Height / 2f;
            float outer = diameter / 2f, inner = outer * 0.45f;

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            for (int i = 0; i < SpokeCount; i++)
            {
                // The lead spoke is solid; those behind it fade out.
                int age = (this.leadSpoke - i + SpokeCount) % SpokeCount;
                int alpha = 255 - age * (220 / SpokeCount);
                double angle = 2 * Math.PI * i / SpokeCount - Math.PI / 2;
                float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
                using (Pen pen = new Pen(Color.FromArgb(alpha, color), Math.Max(2f, diameter / 10f)))
                {
                    pen.StartCap = pen.EndCap = LineCap.Round;
                    e.Graphics.DrawLine(pen, centreX + cos * inner, centreY + sin * inner, centreX + cos * outer, centreY + sin * outer);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
