/*
 * Opens EditDatabaseForm on a database named Sales and types into the private controls of its
 * ConnectionPropertiesControl by reflection. It then checks what BuildDatabase and BuildServer
 * return, when the OK button is enabled, and how OK tests the connection against a StandInServer.
 * Open, Enter and Field are the helpers the three tests share.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SqlServerStandIn;
using Xunit;
using ZalriLio.SQLMultiScript.Engine;

/// <summary>
/// Editing a database's credentials: what is entered in the dialog becomes the database and server.
/// </summary>
public class EditDatabaseFormTests
{
	private static T Field<T>(object owner, string name)
	{
		// GetField returns null for a wrong name, and the call then fails with a
		// NullReferenceException rather than an assertion message.
		return (T) owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}

	private static EditDatabaseForm Open(string server, string login, string password)
	{
		EditDatabaseForm form = new EditDatabaseForm();
		form.SetDatabase(new Database("Sales", new Server(server, login, password)));
		return form;
	}

	private static void Enter(EditDatabaseForm form, bool windows, string login, string password)
	{
		ConnectionPropertiesControl entry = Field<ConnectionPropertiesControl>(form, "_authentication");
		// Only the chosen button is set, and login and password are typed whichever authentication
		// is chosen.
		Field<RadioButton>(entry, windows ? "windowsRadioButton" : "sqlRadioButton").Checked = true;
		Field<TextBox>(entry, "loginTextBox").Text = login;
		Field<TextBox>(entry, "passwordTextBox").Text = password;
	}

	[Fact]
	public void BuildsDatabaseAndServerFromWhatWasEntered()
	{
		using (EditDatabaseForm form = Open("127.0.0.1,14330", "olduser", "oldpw"))
		{
			// The caption joins server and database with a dot, followed by the word
			// Authentication.
			Assert.Equal("127.0.0.1,14330.Sales Authentication", form.Text);
			Assert.Equal("olduser", Field<ConnectionPropertiesControl>(form, "_authentication").SqlLogin);

			Enter(form, false, "newuser", "newpw");
			Database database = form.BuildDatabase();
			Server server = form.BuildServer();
			Assert.Equal(new object[] { "Sales", "127.0.0.1,14330", false, "newuser", "newpw" },
				new object[] { database.Name, database.Server, database.IntegratedSecurity, database.Username, database.Password });
			Assert.Equal(new object[] { "127.0.0.1,14330", false, "newuser", "newpw" },
				new object[] { server.ServerName, server.IntegratedSecurity, server.UserName, server.Password });

			// Windows authentication keeps no login.
			Enter(form, true, "newuser", "newpw");
			database = form.BuildDatabase();
			Assert.True(database.IntegratedSecurity);
			Assert.Null(database.Username);
		}
	}

	/// <summary>
	/// A login is needed only for SQL authentication. The password is empty in every case, so it
	/// plays no part in enabling OK.
	/// </summary>
	[Theory]
	[InlineData(true, "", true)]
	[InlineData(false, "", false)]
	[InlineData(false, "sa", true)]
	public void OkNeedsWindowsAuthenticationOrALogin(bool windows, string login, bool okEnabled)
	{
		using (EditDatabaseForm form = Open("127.0.0.1,14330", "olduser", "oldpw"))
		{
			Enter(form, windows, login, "");
			Assert.Equal(okEnabled, Field<Button>(form, "_add").Enabled);
		}
	}

	[Fact]
	public void OkTestsTheConnectionShowingAFailureAndClosingOnSuccess()
	{
		string folder = Path.Combine(Path.GetTempPath(), "EditDatabaseFormTests-" + Guid.NewGuid());
		Directory.CreateDirectory(folder);
		using (StandInServer sqlServer = new StandInServer(folder, "tester", "secret"))
		{
			sqlServer.Start();
			EditDatabaseForm form = Open("127.0.0.1," + sqlServer.Port, "tester", "wrong");
			// Show rather than ShowDialog keeps control in the test, whose message pumping is done
			// by WaitFor.
			form.Show();
			ConnectionPropertiesControl entry = Field<ConnectionPropertiesControl>(form, "_authentication");
			Button ok = Field<Button>(form, "_add");

			ok.PerformClick();
			// The controls are disabled right after the click, so the connection test runs on
			// without blocking the click, and WaitFor must pump until it reports.
			Assert.False(entry.ControlsEnabled);
			WaitFor(() => entry.ShowError);
			Assert.False(entry.Working);
			Assert.True(entry.ControlsEnabled);
			// Once the error shows, the status has moved off the testing text and the form stays
			// open.
			Assert.NotEqual(SQLMultiScript.Properties.StringResources.Connection_Testing, entry.StatusText);
			Assert.True(form.Visible);

			Enter(form, false, "tester", "secret");
			ok.PerformClick();
			// On success the form hides itself with DialogResult OK, so it is disposed here by
			// hand.
			WaitFor(() => !form.Visible);
			Assert.Equal(DialogResult.OK, form.DialogResult);
			form.Dispose();
		}
		Directory.Delete(folder, true);
	}

	private static void WaitFor(Func<bool> condition)
	{
		Stopwatch watch = Stopwatch.StartNew();
		// DoEvents lets posted handlers run on this thread; after 30 seconds the loop stops and
		// the final assertion fails instead of hanging.
		while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(30))
			Application.DoEvents();
		Assert.True(condition());
	}
}
