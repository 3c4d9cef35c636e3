/*
 * Links the current project to the editing lists and to the engine. FillScriptList and
 * FillDatabaseList rebuild the lists from the project under m_Filling. The check, selection and
 * text events then copy the user's changes back into the ScriptRecord and Database objects. Run
 * gathers the ticked scripts and databases, checks the server limit and passes them to the engine.
 * The engine's events, subscribed in the constructor and removed in Dispose, feed the results
 * panel. On closing, modified scripts are offered for saving, and then the project and the window
 * layout are saved. AddDatabasesForm reads a server's database names using the entered login and
 * returns the ticked ones as Database objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZalriLio.SQL.Controls;
using ZalriLio.SQLMultiScript.Engine;

/// <summary>
/// The main window: the project's scripts with an editor, its databases, the results panel and
/// the commands that run the scripts through the engine.
/// </summary>
internal sealed class MainForm : Form
{
	#region Fields

	/// <summary>
	/// Set while the lists or the editor are filled from the project, so the change events that
	/// filling raises are not taken for the user's edits.
	/// </summary>
	private bool m_Filling;
	/// <summary>
	/// Numbers the names of new scripts: Script1.sql, then Script2.sql, and so on. The count is
	/// never lowered, so removing Script1.sql does not free that name for reuse.
	/// </summary>
	private int m_NewScriptCount;

	private IContainer components;
	private MenuStrip m_MainMenu;
	private ToolStrip m_ToolStrip;
	private SplitContainer m_MainSplitContainer;
	private SplitContainer m_WorkSplitContainer;
	private SplitContainer m_ListsSplitContainer;
	private ListView m_ScriptListView;
	private ListView m_DatabaseListView;
	private TextBox m_ScriptEditor;
	private ResultsPanel m_ResultsPanel;
	private ToolStripMenuItem m_NewScriptMenuItem;
	private ToolStripMenuItem m_OpenScriptMenuItem;
	private ToolStripMenuItem m_SaveScriptMenuItem;
	private ToolStripMenuItem m_SaveScriptAsMenuItem;
	private ToolStripMenuItem m_RevertScriptMenuItem;
	private ToolStripMenuItem m_RemoveScriptMenuItem;
	private ToolStripMenuItem m_ExitMenuItem;
	private ToolStripMenuItem m_AddDatabasesMenuItem;
	private ToolStripMenuItem m_EditCredentialsMenuItem;
	private ToolStripMenuItem m_RemoveDatabaseMenuItem;
	private ToolStripMenuItem m_ExecuteMenuItem;
	private ToolStripMenuItem m_ParseMenuItem;
	private ToolStripMenuItem m_CancelMenuItem;
	private ToolStripComboBox m_ErrorModeComboBox;
	private ToolStripMenuItem m_OptionsMenuItem;
	private ToolStripMenuItem m_HelpTopicsMenuItem;
	private ToolStripMenuItem m_AboutMenuItem;

	#endregion Fields

	#region Constructors

	public MainForm()
	{
		this.InitializeComponent();

		this.Text = AssemblyInfo.GetTitle();

		// The results panel shows what the engine reports. Running out of disk space or memory for results cancels the run with a warning.
		ZalriLio.SQLMultiScript.Engine.Engine engine = Program.Engine;
		// Each subscription here is removed in Dispose with an equal delegate. An event added here
		// needs its removal added there as well.
		engine.FetchingScripts += new ZalriLio.SQLMultiScript.Engine.Engine.FetchingScriptsHandler(this.m_ResultsPanel.OnFetching);
		engine.FetchedScript += new ZalriLio.SQLMultiScript.Engine.Engine.ScriptFetchedHandler(this.m_ResultsPanel.OnFetched);
		engine.DataSetInfoRetrived += new ZalriLio.SQLMultiScript.Engine.Engine.DataSetInfoRetrivedHandler(this.m_ResultsPanel.OnResultSetsReady);
		engine.DataSetRetrived += new ZalriLio.SQLMultiScript.Engine.Engine.DataTableRetrivedHandler(this.m_ResultsPanel.OnDataSetReady);
		engine.MessagesRetrived += new ZalriLio.SQLMultiScript.Engine.Engine.DataTableRetrivedHandler(this.m_ResultsPanel.OnMessagesReady);
		engine.OutOfSpaceError += new ZalriLio.SQLMultiScript.Engine.Engine.EngineErrorHandler(this.m_ResultsPanel.OnFetchCancelRequested);
		engine.ResultsOutOfMemError += new ZalriLio.SQLMultiScript.Engine.Engine.EngineErrorHandler(this.m_ResultsPanel.OnFetchCancelRequested);

		Project project = Program.CurrentProject;
		if (project.DatabaseList == null)
		{
			// A project without a database list gets an empty one, so FillDatabaseList and Run can
			// enumerate it without a null check.
			project.DatabaseList = new DatabaseList();
		}

		// The engine receives the options before any list is filled. Setting the combo's index
		// afterwards raises SelectedIndexChanged, which writes the same error mode back to the
		// project and the engine.
		this.ApplyOptions();
		// Selects the first script, or none if the project has no scripts.
		this.FillScriptList();
		this.FillDatabaseList();
		// The choices are in the order of ErrorMode's values.
		this.m_ErrorModeComboBox.SelectedIndex = (int)project.ErrorMode;
	}

	#endregion Constructors

	#region Options

	/// <summary>
	/// Gives the project's options and error mode to the engine and the results panel.
	/// </summary>
	private void ApplyOptions()
	{
		Project project = Program.CurrentProject;
		ApplicationOptions options = project.Options;
		ZalriLio.SQLMultiScript.Engine.Engine engine = Program.Engine;

		// Every run after this uses these limits, and they change only through ApplyOptions.
		engine.CmdTimeout = options.ExecutionTimeout;
		engine.DataLimit = options.MaximumNonXMLDataRetrieved;
		engine.XmlLimit = options.MaximumXMLDataRetrieved;
		// Serial execution runs one database at a time.
		engine.FetchThreadCount = options.UseParallelExecution ? options.MaximumParallelServers : 1;
		engine.ErrorMode = project.ErrorMode;

		this.m_ResultsPanel.SetDisplayFormat(options.DisplayFormat);
	}

	private void OptionsMenuItem_Click(object sender, EventArgs e)
	{
		using (OptionsForm optionsForm = new OptionsForm())
		{
			optionsForm.LoadOptions(Program.CurrentProject.Options);
			Program.RestoreFormLayoutFromOwner(optionsForm, this);
			// The options are replaced only on OK; Cancel leaves the project and the engine as
			// they were.
			if (optionsForm.ShowDialog(this) == DialogResult.OK)
			{
				// The project gets a new options object built by the dialog, and this object is
				// then pushed out to the engine and the results panel.
				Program.CurrentProject.Options = optionsForm.BuildOptions();
				this.ApplyOptions();
			}
		}
	}

	private void ErrorModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		// The index maps to the enum value by position, so adding a choice to the combo needs a
		// matching ErrorMode value in the same place.
		ErrorMode mode = (ErrorMode)this.m_ErrorModeComboBox.SelectedIndex;
		Program.CurrentProject.ErrorMode = mode;
		Program.Engine.ErrorMode = mode;
	}

	#endregion Options

	#region Scripts

	private ScriptRecord SelectedScript
	{
		get
		{
			if (this.m_ScriptListView.SelectedItems.Count == 0)
				return null;
			// The as cast yields null if the item's Tag is not a ScriptRecord.
			return this.m_ScriptListView.SelectedItems[0].Tag as ScriptRecord;
		}
	}

	/// <summary>
	/// Fills the script list from the project, keeping the given script selected.
	/// </summary>
	private void FillScriptList(ScriptRecord selected)
	{
		// While the list is cleared and refilled, each added item with a tick raises ItemChecked
		// and each selection raises SelectedIndexChanged. The flag keeps those events from writing
		// to the records. ShowSelectedScript then runs once, after the flag is cleared.
		this.m_Filling = true;
		try
		{
			this.m_ScriptListView.BeginUpdate();
			this.m_ScriptListView.Items.Clear();
			foreach (ScriptRecord script in Program.CurrentProject.Scripts)
			{
				// Two cells per row: the name, and the state text that UpdateScriptItem fills in.
				ListViewItem item = new ListViewItem(new string[] { "", "" });
				item.Tag = script;
				this.UpdateScriptItem(item);
				this.m_ScriptListView.Items.Add(item);
				// The match is by reference. A null selection leaves nothing selected, so the
				// editor is emptied and made read-only.
				if (script == selected)
				{
					item.Selected = true;
					item.Focused = true;
				}
			}
			this.m_ScriptListView.EndUpdate();
		}
		finally
		{
			this.m_Filling = false;
		}
		this.ShowSelectedScript();
	}

	private void FillScriptList()
	{
		this.FillScriptList(Program.CurrentProject.Scripts.Count > 0 ? Program.CurrentProject.Scripts[0] : null);
	}

	/// <summary>
	/// Shows the name, tick and state of a script as its record reports them.
	/// </summary>
	private void UpdateScriptItem(ListViewItem item)
	{
		ScriptRecord script = (ScriptRecord)item.Tag;
		// The flag is saved and restored, not simply cleared, because FillScriptList also calls
		// this method and needs the flag to stay set until its own finally block. Setting Checked
		// raises ItemChecked.
		bool filling = this.m_Filling;
		this.m_Filling = true;
		item.Checked = script.Selected;
		this.m_Filling = filling;

		// A modified script named Script1.sql is shown as "Script1.sql *".
		item.Text = script.Modified ? script.Name + " *" : script.Name;
		item.ToolTipText = script.FullName;
		switch (script.State)
		{
			case ScriptRecordState.UNSAVED:
				item.SubItems[1].Text = "Not saved";
				break;
			case ScriptRecordState.READONLY:
				item.SubItems[1].Text = "Read-only";
				break;
			case ScriptRecordState.ERROR:
				item.SubItems[1].Text = "Error: " + script.ErrorText;
				break;
			default:
				item.SubItems[1].Text = "";
				break;
		}
		// For a script in error, the tooltip shows the error text instead of the full path.
		if (script.State == ScriptRecordState.ERROR)
			item.ToolTipText = script.ErrorText;
		item.ForeColor = script.State == ScriptRecordState.ERROR ? Color.Red : SystemColors.WindowText;
	}

	private void UpdateSelectedScriptItem()
	{
		if (this.m_ScriptListView.SelectedItems.Count > 0)
			this.UpdateScriptItem(this.m_ScriptListView.SelectedItems[0]);
	}

	/// <summary>
	/// Puts the selected script in the editor; read-only and erring scripts can't be edited.
	/// </summary>
	private void ShowSelectedScript()
	{
		ScriptRecord script = this.SelectedScript;
		// Setting the editor's Text raises TextChanged. The flag stops that event from copying the
		// text back and touching the script's Modified state.
		this.m_Filling = true;
		try
		{
			if (script == null)
			{
				this.m_ScriptEditor.Text = "";
				this.m_ScriptEditor.ReadOnly = true;
			}
			else
			{
				this.m_ScriptEditor.Text = script.Text;
				this.m_ScriptEditor.ReadOnly = script.State == ScriptRecordState.READONLY ||
					script.State == ScriptRecordState.ERROR;
			}
		}
		finally
		{
			this.m_Filling = false;
		}

		this.m_SaveScriptMenuItem.Enabled = this.m_SaveScriptAsMenuItem.Enabled =
			this.m_RemoveScriptMenuItem.Enabled = script != null;
		// Revert is disabled for a script that was never saved, because it has no file to reload.
		this.m_RevertScriptMenuItem.Enabled = script != null && script.State != ScriptRecordState.UNSAVED;
	}

	private void ScriptListView_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (!this.m_Filling)
			this.ShowSelectedScript();
	}

	private void ScriptListView_ItemChecked(object sender, ItemCheckedEventArgs e)
	{
		if (this.m_Filling)
			return;

		// The record is told first, and the row is redrawn only if the record's Selected value
		// differs from the tick.
		ScriptRecord script = (ScriptRecord)e.Item.Tag;
		script.Selected = e.Item.Checked;
		// A script in error stays unticked, as its record reports.
		if (e.Item.Checked != script.Selected)
			this.UpdateScriptItem(e.Item);
	}

	private void ScriptEditor_TextChanged(object sender, EventArgs e)
	{
		ScriptRecord script = this.SelectedScript;
		if (this.m_Filling || script == null)
			return;

		// The row is redrawn only on the first edit after an unmodified state, so it can pick up
		// the " *" once. Later keystrokes skip the redraw.
		bool wasModified = script.Modified;
		script.Text = this.m_ScriptEditor.Text;
		if (!wasModified)
			this.UpdateSelectedScriptItem();
	}

	private void NewScriptMenuItem_Click(object sender, EventArgs e)
	{
		this.m_NewScriptCount++;
		ScriptRecord script = new ScriptRecord(String.Format("Script{0}.sql", this.m_NewScriptCount));
		Program.CurrentProject.Scripts.Add(script);
		this.FillScriptList(script);
		this.m_ScriptEditor.Focus();
	}

	private void OpenScriptMenuItem_Click(object sender, EventArgs e)
	{
		using (OpenFileDialog dialog = new OpenFileDialog())
		{
			dialog.Filter = "SQL files (*.sql)|*.sql|All files (*.*)|*.*";
			dialog.Multiselect = true;
			dialog.InitialDirectory = Program.LastFolderPath;
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;

			// When several files are chosen, each becomes a script, and the last one added ends up
			// selected.
			ScriptRecord script = null;
			foreach (string fileName in dialog.FileNames)
			{
				script = new ScriptRecord(Path.GetFileName(fileName), Path.GetDirectoryName(fileName));
				Program.CurrentProject.Scripts.Add(script);
			}
			// dialog.FileName is the first chosen file. All files picked in one dialog share its
			// folder, which becomes the last folder used.
			Program.SetLastFolderPath(Path.GetDirectoryName(dialog.FileName));
			this.FillScriptList(script);
		}
	}

	private void SaveScriptMenuItem_Click(object sender, EventArgs e)
	{
		if (this.SelectedScript != null)
		{
			this.SaveScript(this.SelectedScript, false);
			// The list is rebuilt so the row shows the new name, state and mark, with the same
			// record still selected.
			this.FillScriptList(this.SelectedScript);
		}
	}

	private void SaveScriptAsMenuItem_Click(object sender, EventArgs e)
	{
		if (this.SelectedScript != null)
		{
			this.SaveScript(this.SelectedScript, true);
			this.FillScriptList(this.SelectedScript);
		}
	}

	/// <summary>
	/// Saves a script, asking for a file name and encoding when it has no file, its file is
	/// read-only, or saveAs is set.
	/// </summary>
	/// <returns>False if the user cancelled or the save failed</returns>
	private bool SaveScript(ScriptRecord script, bool saveAs)
	{
		try
		{
			// A script already saved to a writable file is saved in place with no dialog. Unsaved,
			// read-only and erring scripts, and Save As, all go through the dialog.
			if (!saveAs && script.State == ScriptRecordState.SAVED)
			{
				script.Save();
				return true;
			}

			using (SaveFileDialogWithEncoding dialog = new SaveFileDialogWithEncoding())
			{
				dialog.Filter = "SQL files (*.sql)|*.sql|All files (*.*)|*.*";
				dialog.DefaultExt = "sql";
				dialog.FileName = script.Name;
				// Falls back to the last folder used when the script has no folder of its own.
				dialog.InitialDirectory = script.Dir ?? Program.LastFolderPath;
				// A script read from a file keeps its encoding unless another is chosen.
				if (script.State != ScriptRecordState.UNSAVED)
					dialog.EncodingType = script.EncodingType;
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return false;

				// The script takes the chosen file's name, folder and encoding. The last folder
				// used is then updated to that folder.
				script.Save(Path.GetFileName(dialog.FileName), Path.GetDirectoryName(dialog.FileName), dialog.EncodingType);
				Program.SetLastFolderPath(Path.GetDirectoryName(dialog.FileName));
				return true;
			}
		}
		catch (Exception ex)
		{
			// Any failure is reported with its message and returns false. That cancels closing
			// when the save was part of FormClosing.
			this.ShowError(ex.Message);
			return false;
		}
	}

	private void RevertScriptMenuItem_Click(object sender, EventArgs e)
	{
		ScriptRecord script = this.SelectedScript;
		if (script != null)
		{
			// The list is refilled afterwards so the row and the editor show the reverted text and
			// state.
			script.RevertToSaved();
			this.FillScriptList(script);
		}
	}

	private void RemoveScriptMenuItem_Click(object sender, EventArgs e)
	{
		ScriptRecord script = this.SelectedScript;
		if (script != null)
		{
			Program.CurrentProject.Scripts.Remove(script);
			// After a removal the first remaining script is selected, not the neighbour of the one
			// removed.
			this.FillScriptList();
		}
	}

	#endregion Scripts

	#region Databases

	private Database SelectedDatabase
	{
		get
		{
			if (this.m_DatabaseListView.SelectedItems.Count == 0)
				return null;
			return this.m_DatabaseListView.SelectedItems[0].Tag as Database;
		}
	}

	private void FillDatabaseList()
	{
		// The selected database is captured before the list is cleared, then matched by reference
		// on each new row.
		Database selected = this.SelectedDatabase;
		this.m_Filling = true;
		try
		{
			this.m_DatabaseListView.BeginUpdate();
			this.m_DatabaseListView.Items.Clear();
			foreach (Database database in Program.CurrentProject.DatabaseList)
			{
				ListViewItem item = new ListViewItem(new string[] { database.Name, database.Server, "" });
				item.Tag = database;
				item.Checked = database.Selected;
				// The login column shows one of three things: Windows authentication, "Login
				// required", or the SQL Server login name.
				if (database.IntegratedSecurity)
					item.SubItems[2].Text = "Windows authentication";
				else if (database.RequiresLogin)
					item.SubItems[2].Text = "Login required";
				else
					item.SubItems[2].Text = database.Username;
				item.ForeColor = database.RequiresLogin ? SystemColors.GrayText : SystemColors.WindowText;
				item.Selected = database == selected;
				this.m_DatabaseListView.Items.Add(item);
			}
			this.m_DatabaseListView.EndUpdate();
		}
		finally
		{
			this.m_Filling = false;
		}
		// Called directly so that Edit Credentials and Remove are enabled to match the selection
		// restored above.
		this.DatabaseListView_SelectedIndexChanged(this, EventArgs.Empty);
	}

	private void DatabaseListView_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.m_EditCredentialsMenuItem.Enabled = this.m_RemoveDatabaseMenuItem.Enabled = this.SelectedDatabase != null;
	}

	private void DatabaseListView_ItemChecked(object sender, ItemCheckedEventArgs e)
	{
		if (this.m_Filling)
			return;

		Database database = (Database)e.Item.Tag;
		// The tick is written to the database before the login check below.
		database.Selected = e.Item.Checked;
		// A database that needs a login stays unticked until its credentials are given.
		if (e.Item.Checked && database.RequiresLogin)
		{
			this.m_Filling = true;
			e.Item.Checked = false;
			this.m_Filling = false;
			// BeginInvoke postpones the credentials dialog until the ItemChecked handling has
			// returned, instead of opening a modal dialog inside the list view's check
			// notification.
			this.BeginInvoke(new MethodInvoker(delegate { this.EditCredentials(database); }));
		}
	}

	private void AddDatabasesMenuItem_Click(object sender, EventArgs e)
	{
		using (AddDatabasesForm addForm = new AddDatabasesForm())
		{
			if (addForm.ShowDialog(this) != DialogResult.OK)
				return;

			DatabaseList databaseList = Program.CurrentProject.DatabaseList;
			// A database counts as already present when both its server and its name match,
			// ignoring case. For example, SRV1/Sales matches srv1/sales, and such a duplicate is
			// skipped without a message.
			foreach (Database database in addForm.Databases)
			{
				bool known = false;
				foreach (Database existing in databaseList)
				{
					if (String.Equals(existing.Server, database.Server, StringComparison.OrdinalIgnoreCase) &&
						String.Equals(existing.Name, database.Name, StringComparison.OrdinalIgnoreCase))
						known = true;
				}
				if (!known)
					databaseList.Add(database);
			}
			this.FillDatabaseList();
		}
	}

	private void EditCredentialsMenuItem_Click(object sender, EventArgs e)
	{
		if (this.SelectedDatabase != null)
			this.EditCredentials(this.SelectedDatabase);
	}

	/// <summary>
	/// Edits the login of a database, or of all the project's databases on its server.
	/// </summary>
	private void EditCredentials(Database database)
	{
		using (EditDatabaseForm editForm = new EditDatabaseForm())
		{
			editForm.SetDatabase(database);
			if (editForm.ShowDialog(this) != DialogResult.OK)
				return;

			Server server = editForm.BuildServer();
			// Every database in the project on the same server, ignoring case, is given the one
			// Server object built by the dialog, so they share its login.
			if (editForm.IsAllDatabasesSelected())
			{
				foreach (Database other in Program.CurrentProject.DatabaseList)
				{
					if (String.Equals(other.Server, database.Server, StringComparison.OrdinalIgnoreCase))
						other.ServerObject = server;
				}
			}
			else
			{
				database.ServerObject = server;
			}
			// Only the edited database is ticked. Others on the same server keep their tick state.
			database.Selected = true;
			this.FillDatabaseList();
		}
	}

	private void RemoveDatabaseMenuItem_Click(object sender, EventArgs e)
	{
		Database database = this.SelectedDatabase;
		if (database != null)
		{
			Program.CurrentProject.DatabaseList.Remove(database);
			this.FillDatabaseList();
		}
	}

	#endregion Databases

	#region Run

	private void ExecuteMenuItem_Click(object sender, EventArgs e)
	{
		this.Run(false);
	}

	private void ParseMenuItem_Click(object sender, EventArgs e)
	{
		this.Run(true);
	}

	/// <summary>
	/// Runs or parses the ticked scripts on the ticked databases.
	/// </summary>
	private void Run(bool parseOnly)
	{
		// Servers are counted upper-cased with the invariant culture, so that srv1, SRV1 and srv2
		// count as two servers.
		List<ScriptRecord> scripts = Program.CurrentProject.SelectedScripts;
		List<Database> databases = new List<Database>();
		List<string> servers = new List<string>();
		foreach (Database database in Program.CurrentProject.DatabaseList)
		{
			if (database.Selected)
			{
				databases.Add(database);
				if (!servers.Contains(database.Server.ToUpperInvariant()))
					servers.Add(database.Server.ToUpperInvariant());
			}
		}

		if (scripts.Count == 0 || databases.Count == 0)
		{
			this.ShowError("Tick at least one script and one database to run.");
			return;
		}

		// -1 is unlimited. 0, no valid licence, is left to the engine's own check.
		int serverLimit = Program.ServerLimit;
		// For example, with a limit of 1 and databases on two servers, the message is shown and
		// nothing runs.
		if (serverLimit > 0 && servers.Count > serverLimit)
		{
			this.ShowError(String.Format(
				"Your licence allows scripts to run on {0} server(s) at a time, but databases on {1} servers are ticked.",
				serverLimit, servers.Count));
			return;
		}

		// Only ApplicationException is shown here; any other exception propagates out of the click
		// handler.
		try
		{
			if (parseOnly)
				Program.Engine.Parse(scripts, databases);
			else
				Program.Engine.Fetch(scripts, databases);
		}
		catch (ApplicationException ex)
		{
			this.ShowError(ex.Message);
		}
	}

	private void CancelMenuItem_Click(object sender, EventArgs e)
	{
		Program.Engine.CancelCurrentFetchs();
	}

	private void ShowError(string message)
	{
		AssemblyInfo.ShowMessage(message, this.Text);
	}

	#endregion Run

	#region Help, About and Exit

	private void HelpTopicsMenuItem_Click(object sender, EventArgs e)
	{
		ZalriLio.SQL.Controls.Help.HelpSystem.ShowHelp(this, 5000);
	}

	private void AboutMenuItem_Click(object sender, EventArgs e)
	{
		using (AboutForm aboutForm = new AboutForm())
		{
			aboutForm.ShowDialog(this);
		}
	}

	private void ExitMenuItem_Click(object sender, EventArgs e)
	{
		this.Close();
	}

	#endregion Help, About and Exit

	#region Layout and closing

	private void MainForm_Load(object sender, EventArgs e)
	{
		// The keys used here match those in FormClosing, and that is where the values are saved.
		Program.RestoreFormLayout(this);
		Program.RestoreSplitterDistance(this.m_MainSplitContainer, "MainSplitter");
		Program.RestoreSplitterDistance(this.m_WorkSplitContainer, "WorkSplitter");
		Program.RestoreSplitterDistance(this.m_ListsSplitContainer, "ListsSplitter");
	}

	/// <summary>
	/// Offers the modified scripts for saving, then saves the project and the layout.
	/// </summary>
	private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
	{
		// The two lists run in parallel, so index i in the save dialog refers to modified[i].
		List<ScriptRecord> modified = new List<ScriptRecord>();
		List<string> paths = new List<string>();
		foreach (ScriptRecord script in Program.CurrentProject.Scripts)
		{
			if (script.Modified)
			{
				modified.Add(script);
				paths.Add(script.FullName);
			}
		}

		if (modified.Count > 0)
		{
			using (MultiSaveForm saveForm = new MultiSaveForm())
			{
				saveForm.SetScriptPaths(paths);
				// Save and Don't Save both answer OK; Don't Save leaves nothing ticked.
				if (saveForm.ShowDialog(this) != DialogResult.OK)
				{
					e.Cancel = true;
					return;
				}
				// The checked indices point into modified, in the order the paths were given to
				// the dialog.
				foreach (int index in saveForm.GetCheckedIndices())
				{
					// The first save that fails or is cancelled stops closing. The list is
					// refreshed so it shows the saves already made.
					if (!this.SaveScript(modified[index], false))
					{
						this.FillScriptList(this.SelectedScript);
						e.Cancel = true;
						return;
					}
				}
			}
		}

		try
		{
			// A failed project save is reported, but closing goes on and the layout is still
			// saved.
			Program.CurrentProject.Save();
		}
		catch (Exception ex)
		{
			this.ShowError(ex.Message);
		}

		Program.SaveFormLayout(this, true);
		Program.SaveSplitterDistance(this.m_MainSplitContainer, "MainSplitter");
		Program.SaveSplitterDistance(this.m_WorkSplitContainer, "WorkSplitter");
		Program.SaveSplitterDistance(this.m_ListsSplitContainer, "ListsSplitter");
		// Despite its name this saves the panel's splitters.
		this.m_ResultsPanel.SaveSplitters();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The engine is checked for null before the handlers are removed.
			ZalriLio.SQLMultiScript.Engine.Engine engine = Program.Engine;
			if (engine != null)
			{
				engine.FetchingScripts -= new ZalriLio.SQLMultiScript.Engine.Engine.FetchingScriptsHandler(this.m_ResultsPanel.OnFetching);
				engine.FetchedScript -= new ZalriLio.SQLMultiScript.Engine.Engine.ScriptFetchedHandler(this.m_ResultsPanel.OnFetched);
				engine.DataSetInfoRetrived -= new ZalriLio.SQLMultiScript.Engine.Engine.DataSetInfoRetrivedHandler(this.m_ResultsPanel.OnResultSetsReady);
				engine.DataSetRetrived -= new ZalriLio.SQLMultiScript.Engine.Engine.DataTableRetrivedHandler(this.m_ResultsPanel.OnDataSetReady);
				engine.MessagesRetrived -= new ZalriLio.SQLMultiScript.Engine.Engine.DataTableRetrivedHandler(this.m_ResultsPanel.OnMessagesReady);
				engine.OutOfSpaceError -= new ZalriLio.SQLMultiScript.Engine.Engine.EngineErrorHandler(this.m_ResultsPanel.OnFetchCancelRequested);
				engine.ResultsOutOfMemError -= new ZalriLio.SQLMultiScript.Engine.Engine.EngineErrorHandler(this.m_ResultsPanel.OnFetchCancelRequested);
			}
			if (components != null)
				components.Dispose();
		}
		base.Dispose(disposing);
	}

	#endregion Layout and closing

	#region Windows Form Designer generated code

	private static ToolStripMenuItem NewMenuItem(string name, string text, Keys keys, EventHandler click)
	{
		ToolStripMenuItem item = new ToolStripMenuItem();
		item.Name = name;
		item.Text = text;
		item.ShortcutKeys = keys;
		// A null click handler leaves the item with no Click handler.
		if (click != null)
			item.Click += click;
		return item;
	}

	private static ToolStripButton NewToolButton(string text, EventHandler click)
	{
		ToolStripButton button = new ToolStripButton();
		button.DisplayStyle = ToolStripItemDisplayStyle.Text;
		// The name drops ampersands and spaces from the text: "Save As..." becomes
		// "SaveAs...Button". Both Remove buttons get the same name, "RemoveButton".
		button.Name = text.Replace("&", "").Replace(" ", "") + "Button";
		button.Text = text;
		button.Click += click;
		return button;
	}

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
		ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
		ToolStripMenuItem databasesMenu = new ToolStripMenuItem("&Databases");
		ToolStripMenuItem runMenu = new ToolStripMenuItem("&Run");
		ToolStripMenuItem toolsMenu = new ToolStripMenuItem("&Tools");
		ToolStripMenuItem helpMenu = new ToolStripMenuItem("&Help");
		ToolStrip scriptsToolStrip = new ToolStrip();
		ToolStrip databasesToolStrip = new ToolStrip();
		Label scriptsLabel = new Label();
		Label databasesLabel = new Label();
		this.m_MainMenu = new MenuStrip();
		this.m_ToolStrip = new ToolStrip();
		this.m_MainSplitContainer = new SplitContainer();
		this.m_WorkSplitContainer = new SplitContainer();
		this.m_ListsSplitContainer = new SplitContainer();
		this.m_ScriptListView = new ListView();
		this.m_DatabaseListView = new ListView();
		this.m_ScriptEditor = new TextBox();
		this.m_ResultsPanel = new ResultsPanel();
		this.m_NewScriptMenuItem = NewMenuItem("m_NewScriptMenuItem", "&New Script", Keys.Control | Keys.N, this.NewScriptMenuItem_Click);
		this.m_OpenScriptMenuItem = NewMenuItem("m_OpenScriptMenuItem", "&Open Script...", Keys.Control | Keys.O, this.OpenScriptMenuItem_Click);
		this.m_SaveScriptMenuItem = NewMenuItem("m_SaveScriptMenuItem", "&Save Script", Keys.Control | Keys.S, this.SaveScriptMenuItem_Click);
		this.m_SaveScriptAsMenuItem = NewMenuItem("m_SaveScriptAsMenuItem", "Save Script &As...", Keys.None, this.SaveScriptAsMenuItem_Click);
		this.m_RevertScriptMenuItem = NewMenuItem("m_RevertScriptMenuItem", "&Revert Script", Keys.None, this.RevertScriptMenuItem_Click);
		this.m_RemoveScriptMenuItem = NewMenuItem("m_RemoveScriptMenuItem", "Re&move Script", Keys.None, this.RemoveScriptMenuItem_Click);
		this.m_ExitMenuItem = NewMenuItem("m_ExitMenuItem", "E&xit", Keys.Alt | Keys.F4, this.ExitMenuItem_Click);
		this.m_AddDatabasesMenuItem = NewMenuItem("m_AddDatabasesMenuItem", "&Add Databases...", Keys.None, this.AddDatabasesMenuItem_Click);
		this.m_EditCredentialsMenuItem = NewMenuItem("m_EditCredentialsMenuItem", "&Edit Credentials...", Keys.None, this.EditCredentialsMenuItem_Click);
		this.m_RemoveDatabaseMenuItem = NewMenuItem("m_RemoveDatabaseMenuItem", "&Remove Database", Keys.None, this.RemoveDatabaseMenuItem_Click);
		this.m_ExecuteMenuItem = NewMenuItem("m_ExecuteMenuItem", "&Execute", Keys.F5, this.ExecuteMenuItem_Click);
		this.m_ParseMenuItem = NewMenuItem("m_ParseMenuItem", "&Parse", Keys.Control | Keys.F5, this.ParseMenuItem_Click);
		this.m_CancelMenuItem = NewMenuItem("m_CancelMenuItem", "&Cancel", Keys.Alt | Keys.Pause, this.CancelMenuItem_Click);
		this.m_ErrorModeComboBox = new ToolStripComboBox();
		this.m_OptionsMenuItem = NewMenuItem("m_OptionsMenuItem", "&Options...", Keys.None, this.OptionsMenuItem_Click);
		this.m_HelpTopicsMenuItem = NewMenuItem("m_HelpTopicsMenuItem", "&Help Topics", Keys.F1, this.HelpTopicsMenuItem_Click);
		this.m_AboutMenuItem = NewMenuItem("m_AboutMenuItem", "&About SQL Multi Script", Keys.None, this.AboutMenuItem_Click);
		this.m_MainMenu.SuspendLayout();
		this.m_ToolStrip.SuspendLayout();
		this.m_MainSplitContainer.Panel1.SuspendLayout();
		this.m_MainSplitContainer.Panel2.SuspendLayout();
		this.m_MainSplitContainer.SuspendLayout();
		this.m_WorkSplitContainer.Panel1.SuspendLayout();
		this.m_WorkSplitContainer.Panel2.SuspendLayout();
		this.m_WorkSplitContainer.SuspendLayout();
		this.m_ListsSplitContainer.Panel1.SuspendLayout();
		this.m_ListsSplitContainer.Panel2.SuspendLayout();
		this.m_ListsSplitContainer.SuspendLayout();
		this.SuspendLayout();
		// 
		// m_MainMenu
		// 
		fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
			this.m_NewScriptMenuItem, this.m_OpenScriptMenuItem, this.m_SaveScriptMenuItem,
			this.m_SaveScriptAsMenuItem, this.m_RevertScriptMenuItem, this.m_RemoveScriptMenuItem,
			new ToolStripSeparator(), this.m_ExitMenuItem });
		databasesMenu.DropDownItems.AddRange(new ToolStripItem[] {
			this.m_AddDatabasesMenuItem, this.m_EditCredentialsMenuItem, this.m_RemoveDatabaseMenuItem });
		runMenu.DropDownItems.AddRange(new ToolStripItem[] {
			this.m_ExecuteMenuItem, this.m_ParseMenuItem, this.m_CancelMenuItem });
		toolsMenu.DropDownItems.Add(this.m_OptionsMenuItem);
		helpMenu.DropDownItems.AddRange(new ToolStripItem[] { this.m_HelpTopicsMenuItem, this.m_AboutMenuItem });
		this.m_MainMenu.Items.AddRange(new ToolStripItem[] { fileMenu, databasesMenu, runMenu, toolsMenu, helpMenu });
		this.m_MainMenu.Location = new System.Drawing.Point(0, 0);
		this.m_MainMenu.Name = "m_MainMenu";
		this.m_MainMenu.Size = new System.Drawing.Size(984, 24);
		this.m_MainMenu.TabIndex = 0;
		// 
		// m_ToolStrip
		// 
		this.m_ToolStrip.GripStyle = ToolStripGripStyle.Hidden;
		this.m_ToolStrip.Items.AddRange(new ToolStripItem[] {
			NewToolButton("&Execute", this.ExecuteMenuItem_Click),
			NewToolButton("&Parse", this.ParseMenuItem_Click),
			NewToolButton("&Cancel", this.CancelMenuItem_Click),
			new ToolStripSeparator(),
			new ToolStripLabel("On error:"),
			this.m_ErrorModeComboBox,
			new ToolStripSeparator(),
			NewToolButton("&Options", this.OptionsMenuItem_Click) });
		this.m_ToolStrip.Location = new System.Drawing.Point(0, 24);
		this.m_ToolStrip.Name = "m_ToolStrip";
		this.m_ToolStrip.Size = new System.Drawing.Size(984, 25);
		this.m_ToolStrip.TabIndex = 1;
		// 
		// m_ErrorModeComboBox
		// 
		this.m_ErrorModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.m_ErrorModeComboBox.Items.AddRange(new object[] {
			"Continue executing",
			"Skip to the next script on that database",
			"Stop executing on that database",
			"Stop executing on all databases" });
		this.m_ErrorModeComboBox.Name = "m_ErrorModeComboBox";
		this.m_ErrorModeComboBox.Size = new System.Drawing.Size(260, 25);
		this.m_ErrorModeComboBox.SelectedIndexChanged += new EventHandler(this.ErrorModeComboBox_SelectedIndexChanged);
		// 
		// m_MainSplitContainer
		// 
		this.m_MainSplitContainer.Dock = DockStyle.Fill;
		this.m_MainSplitContainer.Location = new System.Drawing.Point(0, 49);
		this.m_MainSplitContainer.Name = "m_MainSplitContainer";
		this.m_MainSplitContainer.Orientation = Orientation.Horizontal;
		this.m_MainSplitContainer.Panel1.Controls.Add(this.m_WorkSplitContainer);
		this.m_MainSplitContainer.Panel2.Controls.Add(this.m_ResultsPanel);
		this.m_MainSplitContainer.Size = new System.Drawing.Size(984, 662);
		this.m_MainSplitContainer.SplitterDistance = 300;
		this.m_MainSplitContainer.TabIndex = 2;
		// 
		// m_WorkSplitContainer
		// 
		this.m_WorkSplitContainer.Dock = DockStyle.Fill;
		this.m_WorkSplitContainer.Location = new System.Drawing.Point(0, 0);
		this.m_WorkSplitContainer.Name = "m_WorkSplitContainer";
		this.m_WorkSplitContainer.Panel1.Controls.Add(this.m_ListsSplitContainer);
		this.m_WorkSplitContainer.Panel2.Controls.Add(this.m_ScriptEditor);
		this.m_WorkSplitContainer.Size = new System.Drawing.Size(984, 300);
		this.m_WorkSplitContainer.SplitterDistance = 330;
		this.m_WorkSplitContainer.TabIndex = 0;
		// 
		// m_ListsSplitContainer
		// 
		this.m_ListsSplitContainer.Dock = DockStyle.Fill;
		this.m_ListsSplitContainer.Location = new System.Drawing.Point(0, 0);
		this.m_ListsSplitContainer.Name = "m_ListsSplitContainer";
		this.m_ListsSplitContainer.Orientation = Orientation.Horizontal;
		this.m_ListsSplitContainer.Panel1.Controls.Add(this.m_ScriptListView);
		this.m_ListsSplitContainer.Panel1.Controls.Add(scriptsToolStrip);
		this.m_ListsSplitContainer.Panel1.Controls.Add(scriptsLabel);
		this.m_ListsSplitContainer.Panel2.Controls.Add(this.m_DatabaseListView);
		this.m_ListsSplitContainer.Panel2.Controls.Add(databasesToolStrip);
		this.m_ListsSplitContainer.Panel2.Controls.Add(databasesLabel);
		this.m_ListsSplitContainer.Size = new System.Drawing.Size(330, 300);
		this.m_ListsSplitContainer.SplitterDistance = 140;
		this.m_ListsSplitContainer.TabIndex = 0;
		// 
		// scriptsLabel
		// 
		scriptsLabel.Dock = DockStyle.Top;
		scriptsLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
		scriptsLabel.Name = "scriptsLabel";
		scriptsLabel.Size = new System.Drawing.Size(330, 18);
		scriptsLabel.Text = "Scripts (ticked scripts run)";
		scriptsLabel.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// scriptsToolStrip
		// 
		scriptsToolStrip.GripStyle = ToolStripGripStyle.Hidden;
		scriptsToolStrip.Items.AddRange(new ToolStripItem[] {
			NewToolButton("New", this.NewScriptMenuItem_Click),
			NewToolButton("Open...", this.OpenScriptMenuItem_Click),
			NewToolButton("Save", this.SaveScriptMenuItem_Click),
			NewToolButton("Save As...", this.SaveScriptAsMenuItem_Click),
			NewToolButton("Revert", this.RevertScriptMenuItem_Click),
			NewToolButton("Remove", this.RemoveScriptMenuItem_Click) });
		scriptsToolStrip.Name = "scriptsToolStrip";
		scriptsToolStrip.Dock = DockStyle.Top;
		// 
		// m_ScriptListView
		// 
		this.m_ScriptListView.CheckBoxes = true;
		this.m_ScriptListView.Columns.Add("Script", 160);
		this.m_ScriptListView.Columns.Add("State", 150);
		this.m_ScriptListView.Dock = DockStyle.Fill;
		this.m_ScriptListView.FullRowSelect = true;
		this.m_ScriptListView.HideSelection = false;
		this.m_ScriptListView.MultiSelect = false;
		this.m_ScriptListView.Name = "m_ScriptListView";
		this.m_ScriptListView.ShowItemToolTips = true;
		this.m_ScriptListView.TabIndex = 0;
		this.m_ScriptListView.View = View.Details;
		this.m_ScriptListView.SelectedIndexChanged += new EventHandler(this.ScriptListView_SelectedIndexChanged);
		this.m_ScriptListView.ItemChecked += new ItemCheckedEventHandler(this.ScriptListView_ItemChecked);
		// 
		// databasesLabel
		// 
		databasesLabel.Dock = DockStyle.Top;
		databasesLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
		databasesLabel.Name = "databasesLabel";
		databasesLabel.Size = new System.Drawing.Size(330, 18);
		databasesLabel.Text = "Databases (scripts run on ticked databases)";
		databasesLabel.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// databasesToolStrip
		// 
		databasesToolStrip.GripStyle = ToolStripGripStyle.Hidden;
		databasesToolStrip.Items.AddRange(new ToolStripItem[] {
			NewToolButton("Add...", this.AddDatabasesMenuItem_Click),
			NewToolButton("Edit Credentials...", this.EditCredentialsMenuItem_Click),
			NewToolButton("Remove", this.RemoveDatabaseMenuItem_Click) });
		databasesToolStrip.Name = "databasesToolStrip";
		databasesToolStrip.Dock = DockStyle.Top;
		// 
		// m_DatabaseListView
		// 
		this.m_DatabaseListView.CheckBoxes = true;
		this.m_DatabaseListView.Columns.Add("Database", 110);
		this.m_DatabaseListView.Columns.Add("Server", 110);
		this.m_DatabaseListView.Columns.Add("Login", 100);
		this.m_DatabaseListView.Dock = DockStyle.Fill;
		this.m_DatabaseListView.FullRowSelect = true;
		this.m_DatabaseListView.HideSelection = false;
		this.m_DatabaseListView.MultiSelect = false;
		this.m_DatabaseListView.Name = "m_DatabaseListView";
		this.m_DatabaseListView.TabIndex = 1;
		this.m_DatabaseListView.View = View.Details;
		this.m_DatabaseListView.SelectedIndexChanged += new EventHandler(this.DatabaseListView_SelectedIndexChanged);
		this.m_DatabaseListView.ItemChecked += new ItemCheckedEventHandler(this.DatabaseListView_ItemChecked);
		// 
		// m_ScriptEditor
		// 
		this.m_ScriptEditor.AcceptsReturn = true;
		this.m_ScriptEditor.AcceptsTab = true;
		this.m_ScriptEditor.Dock = DockStyle.Fill;
		this.m_ScriptEditor.Font = new System.Drawing.Font(FontFamily.GenericMonospace, 9.75F);
		this.m_ScriptEditor.HideSelection = false;
		this.m_ScriptEditor.MaxLength = 0;
		this.m_ScriptEditor.Multiline = true;
		this.m_ScriptEditor.Name = "m_ScriptEditor";
		this.m_ScriptEditor.ScrollBars = ScrollBars.Both;
		this.m_ScriptEditor.TabIndex = 2;
		this.m_ScriptEditor.WordWrap = false;
		this.m_ScriptEditor.TextChanged += new EventHandler(this.ScriptEditor_TextChanged);
		// 
		// m_ResultsPanel
		// 
		this.m_ResultsPanel.Dock = DockStyle.Fill;
		this.m_ResultsPanel.Name = "m_ResultsPanel";
		this.m_ResultsPanel.TabIndex = 3;
		// 
		// MainForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(984, 711);
		this.Controls.Add(this.m_MainSplitContainer);
		this.Controls.Add(this.m_ToolStrip);
		this.Controls.Add(this.m_MainMenu);
		this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MainMenuStrip = this.m_MainMenu;
		this.MinimumSize = new System.Drawing.Size(800, 600);
		this.Name = "MainForm";
		this.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "SQL Multi Script";
		this.Load += new EventHandler(this.MainForm_Load);
		this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
		this.m_MainMenu.ResumeLayout(false);
		this.m_MainMenu.PerformLayout();
		this.m_ToolStrip.ResumeLayout(false);
		this.m_ToolStrip.PerformLayout();
		this.m_ListsSplitContainer.Panel1.ResumeLayout(false);
		this.m_ListsSplitContainer.Panel1.PerformLayout();
		this.m_ListsSplitContainer.Panel2.ResumeLayout(false);
		this.m_ListsSplitContainer.Panel2.PerformLayout();
		this.m_ListsSplitContainer.ResumeLayout(false);
		this.m_WorkSplitContainer.Panel1.ResumeLayout(false);
		this.m_WorkSplitContainer.Panel2.ResumeLayout(false);
		this.m_WorkSplitContainer.Panel2.PerformLayout();
		this.m_WorkSplitContainer.ResumeLayout(false);
		this.m_MainSplitContainer.Panel1.ResumeLayout(false);
		this.m_MainSplitContainer.Panel2.ResumeLayout(false);
		this.m_MainSplitContainer.ResumeLayout(false);
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	#endregion
}

/// <summary>
/// Adds databases to the project: a server from the server list or typed by hand, its login,
/// then the databases chosen from those the server lists.
/// </summary>
internal sealed class AddDatabasesForm : Form
{
	#region Fields

	/// <summary>
	/// The server the database list was read from, with the login it was read with.
	/// </summary>
	private Server m_Server;
	/// <summary>
	/// This list is filled only in OK_Click, so it stays empty unless the form closes through Add.
	/// </summary>
	private List<Database> m_Databases = new List<Database>();

	private IContainer components;
	private ListBox m_ServersListBox;
	private Button m_RefreshButton;
	private ConnectionPropertiesControl m_Authentication;
	private Button m_ListDatabasesButton;
	private CheckedListBox m_DatabasesListBox;
	private Button m_OK;
	private Button m_Cancel;

	#endregion Fields

	#region Constructors

	public AddDatabasesForm()
	{
		this.InitializeComponent();
		this.AcceptButton = this.m_OK;
		this.CancelButton = this.m_Cancel;
	}

	#endregion Constructors

	/// <summary>
	/// The databases chosen, once the form has closed with OK.
	/// </summary>
	public List<Database> Databases
	{
		get { return this.m_Databases; }
	}

	#region Private methods

	/// <summary>
	/// Only the names are listed. FindServer maps a chosen name back to its Server object.
	/// </summary>
	private void FillServers()
	{
		this.m_ServersListBox.BeginUpdate();
		this.m_ServersListBox.Items.Clear();
		foreach (Server server in ServerRegistry.Instance.Servers)
		{
			this.m_ServersListBox.Items.Add(server.ServerName);
		}
		this.m_ServersListBox.EndUpdate();
	}

	/// <summary>
	/// The known server of that name, or null if it is typed by hand.
	/// </summary>
	private static Server FindServer(string serverName)
	{
		foreach (Server server in ServerRegistry.Instance.Servers)
		{
			if (String.Equals(server.ServerName, serverName, StringComparison.OrdinalIgnoreCase))
				return server;
		}
		return null;
	}

	private void AddDatabasesForm_Load(object sender, EventArgs e)
	{
		Cursor.Current = Cursors.WaitCursor;
		this.FillServers();
		Cursor.Current = Cursors.Default;
	}

	private void ServersListBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		// When nothing is selected, SelectedItem is null, and a null name matches no server that
		// has a name set, so the entry is left as it is.
		Server server = FindServer(this.m_ServersListBox.SelectedItem as string);
		if (server != null)
			this.m_Authentication.Server = server;
	}

	private void RefreshButton_Click(object sender, EventArgs e)
	{
		Cursor.Current = Cursors.WaitCursor;
		try
		{
			ServerRegistry.Instance.RefreshServers(false);
			this.FillServers();
		}
		catch (Exception ex)
		{
			AssemblyInfo.ShowMessage(ex.Message, this.Text);
		}
		finally
		{
			Cursor.Current = Cursors.Default;
		}
	}

	private void ListDatabasesButton_Click(object sender, EventArgs e)
	{
		// A fresh Server is filled from the entry. An empty trimmed name returns before the list
		// is cleared.
		Server server = new Server(String.Empty);
		this.m_Authentication.ApplyCredentials(server);
		if (server.ServerName.Length == 0)
			return;

		// The old list and server are dropped before connecting, so a failed attempt leaves no
		// stale names and the Add button disabled.
		this.m_DatabasesListBox.Items.Clear();
		this.m_Server = null;
		this.m_Authentication.ShowError = false;
		Cursor.Current = Cursors.WaitCursor;
		try
		{
			foreach (string name in server.GetDatabases())
			{
				this.m_DatabasesListBox.Items.Add(name);
			}
			// m_Server is set only once every name has been read without an exception.
			this.m_Server = server;
			this.m_Authentication.StatusText = "";
		}
		catch (Exception ex)
		{
			this.m_Authentication.ShowError = true;
			this.m_Authentication.StatusText = ex.Message;
		}
		finally
		{
			Cursor.Current = Cursors.Default;
		}
		this.UpdateOK();
	}

	private void UpdateOK()
	{
		// Add needs both a successful listing and at least one ticked database.
		this.m_OK.Enabled = this.m_Server != null && this.m_DatabasesListBox.CheckedItems.Count > 0;
	}

	private void DatabasesListBox_ItemCheck(object sender, ItemCheckEventArgs e)
	{
		// ItemCheck comes before the change, so the count is updated after it.
		this.BeginInvoke(new MethodInvoker(this.UpdateOK));
	}

	private void OK_Click(object sender, EventArgs e)
	{
		// Every ticked database shares the single m_Server instance, along with the login it was
		// read with.
		foreach (string name in this.m_DatabasesListBox.CheckedItems)
		{
			this.m_Databases.Add(new Database(name, this.m_Server));
		}

		// A server typed by hand is kept in the server list between runs, with its login.
		if (FindServer(this.m_Server.ServerName) == null || ServerRegistry.Instance.ContainsServer(this.m_Server))
		{
			// The server is added and persisted when no known server has its name, or when the
			// registry already holds this object.
			ServerRegistry.Instance.AddServer(this.m_Server);
			ServerRegistry.Instance.PersistAddedServers();
		}

		this.DialogResult = DialogResult.OK;
		this.Close();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#endregion Private methods

	#region Windows Form Designer generated code

	/// <summary>
	/// The icon is read from MainForm's resources.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
		TableLayoutPanel layout = new TableLayoutPanel();
		FlowLayoutPanel buttonsPanel = new FlowLayoutPanel();
		Label serversLabel = new Label();
		Label databasesLabel = new Label();
		this.m_ServersListBox = new ListBox();
		this.m_RefreshButton = new Button();
		this.m_Authentication = new ConnectionPropertiesControl();
		this.m_ListDatabasesButton = new Button();
		this.m_DatabasesListBox = new CheckedListBox();
		this.m_OK = new Button();
		this.m_Cancel = new Button();
		layout.SuspendLayout();
		buttonsPanel.SuspendLayout();
		this.SuspendLayout();
		// 
		// layout
		// 
		layout.ColumnCount = 2;
		layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
		layout.ColumnStyles.Add(new ColumnStyle());
		layout.Controls.Add(serversLabel, 0, 0);
		layout.Controls.Add(this.m_RefreshButton, 1, 0);
		layout.Controls.Add(this.m_ServersListBox, 0, 1);
		layout.SetColumnSpan(this.m_ServersListBox, 2);
		layout.Controls.Add(this.m_Authentication, 0, 2);
		layout.SetColumnSpan(this.m_Authentication, 2);
		layout.Controls.Add(this.m_ListDatabasesButton, 1, 3);
		layout.Controls.Add(databasesLabel, 0, 4);
		layout.SetColumnSpan(databasesLabel, 2);
		layout.Controls.Add(this.m_DatabasesListBox, 0, 5);
		layout.SetColumnSpan(this.m_DatabasesListBox, 2);
		layout.Dock = DockStyle.Fill;
		layout.Name = "layout";
		layout.Padding = new Padding(9);
		layout.RowCount = 6;
		layout.RowStyles.Add(new RowStyle());
		layout.RowStyles.Add(new RowStyle(SizeType.Percent, 40F));
		layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 190F));
		layout.RowStyles.Add(new RowStyle());
		layout.RowStyles.Add(new RowStyle());
		layout.RowStyles.Add(new RowStyle(SizeType.Percent, 60F));
		layout.TabIndex = 0;
		// 
		// serversLabel
		// 
		serversLabel.Anchor = AnchorStyles.Left;
		serversLabel.AutoSize = true;
		serversLabel.Name = "serversLabel";
		serversLabel.Text = "&Known servers (pick one, or type a server name below):";
		// 
		// m_ServersListBox
		// 
		this.m_ServersListBox.Dock = DockStyle.Fill;
		this.m_ServersListBox.IntegralHeight = false;
		this.m_ServersListBox.Name = "m_ServersListBox";
		this.m_ServersListBox.TabIndex = 1;
		this.m_ServersListBox.SelectedIndexChanged += new EventHandler(this.ServersListBox_SelectedIndexChanged);
		// 
		// m_RefreshButton
		// 
		this.m_RefreshButton.AutoSize = true;
		this.m_RefreshButton.Name = "m_RefreshButton";
		this.m_RefreshButton.TabIndex = 2;
		this.m_RefreshButton.Text = "&Refresh";
		this.m_RefreshButton.UseVisualStyleBackColor = true;
		this.m_RefreshButton.Click += new EventHandler(this.RefreshButton_Click);
		// 
		// m_Authentication
		// 
		this.m_Authentication.AllowIntegrated = true;
		this.m_Authentication.Dock = DockStyle.Fill;
		this.m_Authentication.InformativeText = false;
		this.m_Authentication.MaxLoginLength = 512;
		this.m_Authentication.Name = "m_Authentication";
		this.m_Authentication.ReadOnlyServer = false;
		this.m_Authentication.ShowError = false;
		this.m_Authentication.StatusText = "";
		this.m_Authentication.TabIndex = 3;
		this.m_Authentication.Title = "";
		// 
		// m_ListDatabasesButton
		// 
		this.m_ListDatabasesButton.AutoSize = true;
		this.m_ListDatabasesButton.Name = "m_ListDatabasesButton";
		this.m_ListDatabasesButton.TabIndex = 4;
		this.m_ListDatabasesButton.Text = "&Connect";
		this.m_ListDatabasesButton.UseVisualStyleBackColor = true;
		this.m_ListDatabasesButton.Click += new EventHandler(this.ListDatabasesButton_Click);
		// 
		// databasesLabel
		// 
		databasesLabel.AutoSize = true;
		databasesLabel.Name = "databasesLabel";
		databasesLabel.Text = "&Databases to add:";
		// 
		// m_DatabasesListBox
		// 
		this.m_DatabasesListBox.CheckOnClick = true;
		this.m_DatabasesListBox.Dock = DockStyle.Fill;
		this.m_DatabasesListBox.IntegralHeight = false;
		this.m_DatabasesListBox.Name = "m_DatabasesListBox";
		this.m_DatabasesListBox.TabIndex = 5;
		this.m_DatabasesListBox.ItemCheck += new ItemCheckEventHandler(this.DatabasesListBox_ItemCheck);
		// 
		// buttonsPanel
		// 
		buttonsPanel.AutoSize = true;
		buttonsPanel.Controls.Add(this.m_Cancel);
		buttonsPanel.Controls.Add(this.m_OK);
		buttonsPanel.Dock = DockStyle.Bottom;
		buttonsPanel.FlowDirection = FlowDirection.RightToLeft;
		buttonsPanel.Name = "buttonsPanel";
		buttonsPanel.Padding = new Padding(0, 5, 9, 5);
		// 
		// m_Cancel
		// 
		this.m_Cancel.DialogResult = DialogResult.Cancel;
		this.m_Cancel.Name = "m_Cancel";
		this.m_Cancel.Size = new System.Drawing.Size(75, 23);
		this.m_Cancel.TabIndex = 7;
		this.m_Cancel.Text = "Cancel";
		this.m_Cancel.UseVisualStyleBackColor = true;
		// 
		// m_OK
		// 
		this.m_OK.Enabled = false;
		this.m_OK.Name = "m_OK";
		this.m_OK.Size = new System.Drawing.Size(75, 23);
		this.m_OK.TabIndex = 6;
		this.m_OK.Text = "Add";
		this.m_OK.UseVisualStyleBackColor = true;
		this.m_OK.Click += new EventHandler(this.OK_Click);
		// 
		// AddDatabasesForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(430, 600);
		this.Controls.Add(layout);
		this.Controls.Add(buttonsPanel);
		this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.FormBorderStyle = FormBorderStyle.Sizable;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new System.Drawing.Size(380, 520);
		this.Name = "AddDatabasesForm";
		this.ShowInTaskbar = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Add Databases";
		this.Load += new EventHandler(this.AddDatabasesForm_Load);
		layout.ResumeLayout(false);
		layout.PerformLayout();
		buttonsPanel.ResumeLayout(false);
		buttonsPanel.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	#endregion
}
