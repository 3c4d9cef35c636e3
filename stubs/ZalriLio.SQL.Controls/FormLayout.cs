// Stand-in for the maker's controls library ZalriLio.SQL.Controls: remembers a form's position,
// size and window state under a registry key of the current user (HKCU) and puts them back on the
// next run.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZalriLio.SQL.Controls
{
    public sealed class FormLayout
    {
        private const string LeftValue = "Left";
        private const string TopValue = "Top";
        private const string WidthValue = "Width";
        private const string HeightValue = "Height";
        private const string WindowStateValue = "WindowState";

        private bool hasBounds;
        private Rectangle bounds;
        private bool hasWindowState;
        private FormWindowState windowState;
        private Form master;

        /// <summary>Takes the layout of form as it is now.</summary>
        public FormLayout(Form form)
        {
            this.windowState = form.WindowState;
            this.hasWindowState = true;
            // A maximized or minimized form keeps the bounds it returns to.
            this.bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            this.hasBounds = this.bounds.Width > 0 && this.bounds.Height > 0;
        }

        private FormLayout()
        {
        }

        /// <summary>
        /// Reads the layout kept under key. With restoreWindowState the kept window state is put
        /// back too. With a master form the form keeps its remembered size but is placed centred on
        /// master. A missing key gives a layout that leaves the form as it is (centred on master,
        /// when given).
        /// </summary>
        public static FormLayout LoadFromRegistry(string key, bool restoreWindowState, Form master)
        {
            FormLayout layout = new FormLayout();
            layout.master = master;
            using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(key, false))
            {
                if (settings == null)
                    return layout;

                object left = settings.GetValue(LeftValue), top = settings.GetValue(TopValue);
                object width = settings.GetValue(WidthValue), height = settings.GetValue(HeightValue);
                if (left is int && top is int && width is int && height is int && (int)width > 0 && (int)height > 0)
                {
                    layout.bounds = new Rectangle((int)left, (int)top, (int)width, (int)height);
                    layout.hasBounds = true;
                }

                object state = settings.GetValue(WindowStateValue);
                if (restoreWindowState && state is int && Enum.IsDefined(typeof(FormWindowState), (int)state))
                {
                    layout.windowState = (FormWindowState)(int)state;
                    layout.hasWindowState = true;
                }
            }
            return layout;
        }

        /// <summary>Applies this layout to form.</summary>
        public void RestoreLayout(Form form)
        {
            if (this.hasBounds)
            {
                form.StartPosition = FormStartPosition.Manual;
                if (this.master != null)
                    form.Bounds = CentredOn(this.master.Bounds, this.bounds.Size);
                else
                    form.Bounds = this.bounds;
            }
            else if (this.master != null)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = CentredOn(this.master.Bounds, form.Size).Location;
            }

            if (this.hasWindowState)
                form.WindowState = this.windowState;
        }

        /// <summary>Writes this layout under key; with saveWindowState the window state too.</summary>
        public void PersistToRegistry(string key, bool saveWindowState)
        {
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(key))
            {
                if (this.hasBounds)
                {
                    settings.SetValue(LeftValue, this.bounds.Left, RegistryValueKind.DWord);
                    settings.SetValue(TopValue, this.bounds.Top, RegistryValueKind.DWord);
                    settings.SetValue(WidthValue, this.bounds.Width, RegistryValueKind.DWord);
                    settings.SetValue(HeightValue, this.bounds.Height, RegistryValueKind.DWord);
                }
                if (saveWindowState && this.hasWindowState)
                    settings.SetValue(WindowStateValue, (int)this.windowState, RegistryValueKind.DWord);
            }
        }

        private static Rectangle CentredOn(Rectangle master, Size size)
        {
            return new Rectangle(master.Left + (master.Width - size.Width) / 2,
                master.Top + (master.Height - size.Height) / 2, size.Width, size.Height);
        }
    }
}
