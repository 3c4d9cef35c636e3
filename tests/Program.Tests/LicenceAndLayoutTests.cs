/*
 * Tests three pieces of Program behaviour: the licence check with no licence present, saving and
 * restoring a form's layout under the current user's registry, and filling ServerRegistry from a
 * StandInServer's browser port. The layout test deletes its registry key in finally, and the
 * browser test clears SQL_BROWSER_ADDRESS in finally, so neither leaves state behind for later
 * tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using SqlServerStandIn;
using Xunit;

/// <summary>The program's licence rules with the refusing licence, remembered window layouts, and
/// the server list filled from the SQL Browser.</summary>
public sealed class LicenceAndLayoutTests
{
    /// <summary>
    /// Layouts are stored per form name under this current-user key, and each run uses a fresh name
    /// so it never sees an earlier layout.
    /// </summary>
    private const string LayoutKey = "Software\\ZalriLio\\SQL Multi Script 1\\UI\\";

    [Fact]
    public void WithoutALicenceNoServerMayRunAndTheAboutBoxSaysUnlicensed()
    {
        Program.LoadLicence();
        // With no licence loaded, the number of servers allowed to run is zero.
        Assert.Equal(0, Program.ServerLimit);

        using (AboutForm about = new AboutForm())
        {
            about.Show();
            Application.DoEvents();
            // The text is looked for only among the about box's direct controls.
            Assert.Contains(about.Controls.Cast<Control>(), c => c.Text == "Unlicensed trial");
        }
    }

    /// <summary>
    /// A minimized form saved with forceToFront comes back maximized, and a normal form comes back
    /// normal.
    /// </summary>
    [Theory]
    [InlineData(FormWindowState.Normal, false, FormWindowState.Normal)]
    [InlineData(FormWindowState.Minimized, true, FormWindowState.Maximized)]
    public void AFormComesBackWhereAndAsItWasLeft(FormWindowState state, bool forceToFront, FormWindowState expected)
    {
        string name = "LayoutTestForm" + Guid.NewGuid().ToString("N");
        Rectangle bounds = new Rectangle(100, 120, 420, 260);
        try
        {
            using (Form form = new Form { Name = name, StartPosition = FormStartPosition.Manual, Bounds = bounds })
            {
                // Not shown: without a window manager (as under Xvfb) a shown form's state stays Normal.
                form.WindowState = state;
                Program.SaveFormLayout(form, forceToFront);
            }

            using (Form form = new Form { Name = name })
            {
                // The second form has no bounds of its own, so the bounds checked after returning
                // it to Normal can only come from the saved layout.
                Program.RestoreFormLayout(form);
                Assert.Equal(expected, form.WindowState);
                form.WindowState = FormWindowState.Normal;
                Assert.Equal(bounds, form.Bounds);
            }
        }
        finally
        {
            // Passing false means the delete does not throw when the key was never written.
            Registry.CurrentUser.DeleteSubKeyTree(LayoutKey + name, false);
        }
    }

    [Fact]
    public void TheServerListHoldsTheInstanceTheSqlBrowserReports()
    {
        string folder = Path.Combine(Path.GetTempPath(), "LicenceAndLayoutTests-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        try
        {
            using (StandInServer server = new StandInServer(folder, "sa", "Str0ng!Pass", 0, 0))
            {
                server.Start();
                Environment.SetEnvironmentVariable("SQL_BROWSER_ADDRESS", "127.0.0.1:" + server.BrowserPort);
                try
                {
                    ServerRegistry.Instance.RefreshServers(true);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("SQL_BROWSER_ADDRESS", null);
                }
                Assert.Contains(ServerRegistry.Instance.Servers, s => s.ServerName == "localhost\\SQLEXPRESS");
            }
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
