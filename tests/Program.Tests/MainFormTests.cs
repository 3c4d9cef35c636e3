/*
 * Builds the main window as Program does. A Project with two unsaved scripts and two databases,
 * and an Engine on a temp file, are put into Program's private static fields by reflection before
 * MainForm is created and shown. Tests then drive the lists, menu items or Close, while
 * WhileDialogsAnswered answers the modal dialogs these raise and collects their text. Dispose
 * clears the statics before disposing the engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZalriLio.SQLMultiScript.Engine;

/// <summary>
/// The main window as Program.Main creates it, over a project with two scripts and two databases.
/// </summary>
public sealed class MainFormTests : IDisposable
{
	private readonly string folder;
	private readonly Engine engine;
	private readonly Project project;
	private readonly MainForm form;

	public MainFormTests()
	{
		folder = Path.Combine(Path.GetTempPath(), "MainFormTests-" + Guid.NewGuid());
		Directory.CreateDirectory(folder);

		project = new Project();
		project.Filename = Path.Combine(folder, "Project.sms");
		// These two options are the ones the start-up test expects the engine to have received:
		// one fetch thread and a timeout of 42.
		project.Options.UseParallelExecution = false;
		project.Options.ExecutionTimeout = 42;
		project.Scripts.Add(new ScriptRecord("one.sql"));
		project.Scripts.Add(new ScriptRecord("two.sql"));
		project.Scripts[0].Text = "select 1";
		project.Scripts[1].Text = "select 2";
		project.DatabaseList = new DatabaseList();
		project.DatabaseList.Add(new Database("alpha", new Server("127.0.0.1,1", "sa", "pw")));
		project.DatabaseList.Add(new Database("beta", new Server("127.0.0.1,2", "sa", "pw")));

		engine = new Engine(Path.Combine(folder, "engine.db3"));
		// Both fields are set before MainForm is constructed; the start-up test reads the engine's
		// options without any further call.
		SetProgramField("m_Engine", engine);
		SetProgramField("m_CurrentProject", project);

		form = new MainForm();
		form.Show();
		Application.DoEvents();
	}

	public void Dispose()
	{
		form.Dispose();
		SetProgramField("m_CurrentProject", null);
		SetProgramField("m_Engine", null);
		engine.Dispose();
		// An IOException from the delete is swallowed, so a file still held open does not fail the
		// test.
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}

	private static void SetProgramField(string name, object value)
	{
		// Program is looked up by name in the form's assembly and its private statics are set
		// directly.
		typeof(MainForm).Assembly.GetType("Program")
			.GetField(name, BindingFlags.NonPublic | BindingFlags.Static)
			.SetValue(null, value);
	}

	private ListView List(string name)
	{
		// Find searches nested controls too, and indexing [0] throws if no control has that name.
		return (ListView)form.Controls.Find(name, true)[0];
	}

	private ToolStripMenuItem MenuItem(string name)
	{
		return (ToolStripMenuItem)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	[Fact]
	public void ListsShowTheProjectsScriptsAndDatabasesTicked()
	{
		ListView scripts = List("m_ScriptListView");
		ListView databases = List("m_DatabaseListView");

		// Each item carries its record in Tag, in project order.
		Assert.Equal(project.Scripts.ToArray(), new[] { scripts.Items[0].Tag, scripts.Items[1].Tag });
		Assert.StartsWith("two.sql", scripts.Items[1].Text);
		Assert.Equal(new[] { "alpha", "beta" }, new[] { databases.Items[0].Text, databases.Items[1].Text });
		Assert.True(scripts.Items[0].Checked && databases.Items[1].Checked);
	}

	[Fact]
	public void TogglingATickChangesSelected()
	{
		List("m_ScriptListView").Items[1].Checked = false;
		List("m_DatabaseListView").Items[0].Checked = false;

		// SelectedScripts follows the unticked item at once, with no other call.
		Assert.Equal(new[] { project.Scripts[0] }, project.SelectedScripts);
		Assert.False(((Database)List("m_DatabaseListView").Items[0].Tag).Selected);
		Assert.True(((Database)List("m_DatabaseListView").Items[1].Tag).Selected);

		List("m_ScriptListView").Items[1].Checked = true;
		Assert.Equal(2, project.SelectedScripts.Count);
	}

	[Fact]
	public void ExecuteEndsInTheEnginesRefusalShownToTheUserAndStartsNoFetch()
	{
		int fetches = 0;
		engine.FetchingScripts += delegate { fetches++; };
		// Every dialog raised while Execute runs is closed after its text is recorded.
		List<string> shown = WhileDialogsAnswered(delegate { MenuItem("m_ExecuteMenuItem").PerformClick(); },
			delegate(Form dialog) { dialog.Close(); });

		// Exactly one message, the licence refusal, is shown, and FetchingScripts never fires.
		Assert.Equal(new[] { "No licence found, or trial expired" }, shown);
		Assert.Equal(0, fetches);
	}

	[Fact]
	public void TheProjectsOptionsAreGivenToTheEngineAtStart()
	{
		Assert.Equal(42, engine.CmdTimeout);
		Assert.Equal(1, engine.FetchThreadCount);
	}

	[Fact]
	public void ClosingOffersTheModifiedScriptsAndSavesTheProject()
	{
		List<string> shown = WhileDialogsAnswered(delegate { form.Close(); }, delegate(Form dialog)
		{
			// Don't Save
			((Button)dialog.GetType().GetField("m_SaveNone", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
		});

		// Both scripts have text and were never saved, so one multi-save form lists them. Don't
		// Save was chosen, yet the project file is still written.
		Assert.Equal(new[] { "one.sql, two.sql" }, shown);
		Assert.True(File.Exists(project.Filename));
	}

	/// <summary>
	/// Runs action while a timer answers each modal dialog it opens, and returns what they showed.
	/// </summary>
	private List<string> WhileDialogsAnswered(MethodInvoker action, Action<Form> answer)
	{
		List<string> shown = new List<string>();
		// A Windows Forms timer ticks on the UI thread, so it keeps running inside a modal
		// dialog's message loop while action waits for that dialog.
		Timer timer = new Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			// Forms are copied to a list first because answering closes them, which changes
			// Application.OpenForms during the loop.
			List<Form> open = new List<Form>();
			foreach (Form other in Application.OpenForms)
				if (other != form && other.Visible)
					open.Add(other);
			foreach (Form other in open)
			{
				shown.Add(MessageText(other));
				answer(other);
			}
		};
		timer.Start();
		action();
		// Dialogs opened after action returns are not answered.
		timer.Stop();
		return shown;
	}

	/// <summary>
	/// The text of a message box, or the files a multi-save form lists.
	/// </summary>
	private static string MessageText(Form dialog)
	{
		MultiSaveForm saveForm = dialog as MultiSaveForm;
		if (saveForm != null)
			return String.Join(", ", saveForm.GetScriptPaths());
		// A dialog type with a private msgbox_text field gives that text; any other dialog gives
		// its caption.
		FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
		return text != null ? (string)text.GetValue(dialog) : dialog.Text;
	}
}
