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
		project.Scripts.Add(new ScriptRecord("one.sql"));
		project.Scripts.Add(new ScriptRecord("two.sql"));
		project.Scripts[0].Text = "select 1";
		project.Scripts[1].Text = "select 2";
		project.DatabaseList = new DatabaseList();
		project.DatabaseList.Add(new Database("alpha", new Server("127.0.0.1,1", "sa", "pw")));
		project.DatabaseList.Add(new Database("beta", new Server("127.0.0.1,2", "sa", "pw")));

		engine = new Engine(Path.Combine(folder, "engine.db3"));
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
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}

	private static void SetProgramField(string name, object value)
	{
		typeof(MainForm).Assembly.GetType("Program")
			.GetField(name, BindingFlags.NonPublic | BindingFlags.Static)
			.SetValue(null, value);
	}

	private ListView List(string name)
	{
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
		List<string> shown = new List<string>();

		// The message box is modal; a timer running inside its loop reads and closes it.
		Timer closer = new Timer();
		closer.Interval = 50;
		closer.Tick += delegate
		{
			List<Form> open = new List<Form>();
			foreach (Form other in Application.OpenForms)
				if (other != form && other.Visible)
					open.Add(other);
			foreach (Form other in open)
			{
				shown.Add(MessageText(other));
				other.Close();
			}
		};
		closer.Start();
		MenuItem("m_ExecuteMenuItem").PerformClick();
		closer.Stop();

		Assert.Equal(new[] { "No licence found, or trial expired" }, shown);
		Assert.Equal(0, fetches);
	}

	/// <summary>
	/// The text of a message box form.
	/// </summary>
	private static string MessageText(Form messageBox)
	{
		FieldInfo text = messageBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
		return text != null ? (string)text.GetValue(messageBox) : messageBox.Text;
	}
}
