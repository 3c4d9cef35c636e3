// Stand-in for the maker's controls library ZalriLio.SQL.Controls: the entry point of the
// product's help viewer. The viewer and its pages are not part of this build, so it tells the
// user which help topic was asked for, and from where.
using System;
using System.Windows.Forms;

namespace ZalriLio.SQL.Controls.Help
{
    public static class HelpSystem
    {
        /// <summary>Shows help topic topic for the window that holds control.</summary>
        public static void ShowHelp(Control control, int topic)
        {
            Form form = control == null ? null : control.FindForm();
            string from = form != null && !String.IsNullOrEmpty(form.Text) ? " from \"" + form.Text + "\"" : String.Empty;
            MessageBox.Show(form,
                String.Format("Help topic {0} was asked for{1}.\n\nThe help viewer is not part of this build.", topic, from),
                "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
