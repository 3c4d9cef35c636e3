/*
 * Calls ResultsPanel's engine event handlers directly with made-up fetch events, result sets and
 * message tables, then reads the grids it builds to check what a user sees. Every test starts from
 * fetch 3 of Script1.sql over Sales and Stock, both finished. The refetch test instead stores
 * messages in the engine's private queue and pumps until the engine delivers them to the panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Xunit;
using ZalriLio.SQLMultiScript.Engine;

/// <summary>
/// The results panel's grids as a user sees and uses them: the merged result table, the message
/// list, the database list's ticks, copy and the per-tab column layout.
/// </summary>
public class ResultsPanelGridTests : ResultsPanelFixture
{
	private readonly ScriptRecord m_Script = new ScriptRecord("Script1.sql");
	/// <summary>
	/// Both databases share one server, so only the database name tells their rows apart.
	/// </summary>
	private readonly Database m_Sales = new Database("Sales", new Server("127.0.0.1,14330"));
	private readonly Database m_Stock = new Database("Stock", new Server("127.0.0.1,14330"));

	public ResultsPanelGridTests()
	{
		// Stock finishes first, so the list holds Stock, Sales and the grid shows it sorted by name.
		m_Panel.OnFetching(m_Engine, new FetchingEventArgs { Scripts = new List<ScriptRecord> { m_Script }, FetchID = 3, NumDB = 2 });
		m_Panel.OnFetched(m_Engine, new FetchedEventArgs { FetchID = 3, db = m_Stock, script = m_Script, result = FetchResult.Success });
		m_Panel.OnFetched(m_Engine, new FetchedEventArgs { FetchID = 3, db = m_Sales, script = m_Script, result = FetchResult.Success });
	}

	/// <summary>The grid the user sees inside a grid control.</summary>
	private DataGridView Grid(string control)
	{
		// The grid the user sees is taken to be the grid control's first child.
		return (DataGridView) Field<GridControl>(control).Controls[0];
	}

	private static string[] Headers(DataGridView grid)
	{
		return grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText).ToArray();
	}

	private static void PumpUntil(Func<bool> done)
	{
		Stopwatch watch = Stopwatch.StartNew();
		// The 10 ms sleep gives the engine's threads time between pumps; after 10 seconds the loop
		// gives up and the next assertion fails.
		while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	/// <summary>
	/// Two rows, Sales then Stock, each with the server, the database name and a Total taken from
	/// the arguments in that order.
	/// </summary>
	private static DataTable Totals(params object[] salesAndStock)
	{
		DataTable rows = new DataTable();
		rows.Columns.Add("SERVER_NAME");
		rows.Columns.Add("DATABASE_NAME");
		rows.Columns.Add("Total", typeof(int));
		rows.Rows.Add("127.0.0.1,14330", "Sales", salesAndStock[0]);
		rows.Rows.Add("127.0.0.1,14330", "Stock", salesAndStock[1]);
		return rows;
	}

	private void ShowResultTab(DataTable rows)
	{
		// Two result sets of batch 0 are announced; the layout test later switches between tabs 1
		// and 2 for them.
		m_Panel.OnResultSetsReady(m_Engine, new List<ResultSetInfo> {
			new ResultSetInfo { fetchId = 3, script = m_Script, batchNo = 0, dataSetNo = 0 },
			new ResultSetInfo { fetchId = 3, script = m_Script, batchNo = 0, dataSetNo = 1 } });
		m_Panel.OnDataSetReady(m_Engine, rows);
		Application.DoEvents();
	}

	private void ShowMessages()
	{
		DataTable messages = new DataTable();
		messages.Columns.Add("DB");
		messages.Columns.Add("TYPE");
		messages.Columns.Add("MESSAGE");
		messages.Rows.Add("127.0.0.1,14330.Sales", "info", "(1 row(s) affected)");
		messages.Rows.Add("127.0.0.1,14330.Stock", "error", "Invalid object name 'Orders'.");
		// Tab 0 is selected before the messages arrive.
		Field<TabControl>("resultsTabControl").SelectedIndex = 0;
		m_Panel.OnMessagesReady(m_Engine, messages);
		Application.DoEvents();
	}

	[Fact]
	public void MergedResultTableShowsRowsAndColumnsAndTheDatabaseColumnsHideAndShow()
	{
		ShowResultTab(Totals(42, 7));

		DataGridView grid = Grid("dataGridControl");
		Assert.True(grid.ColumnHeadersVisible && grid.RowHeadersVisible);
		// The underscored column names show as words, for example SERVER_NAME as Server Name.
		Assert.Equal(new[] { "Server Name", "Database Name", "Total" }, Headers(grid));
		Assert.Equal(2, grid.RowCount);
		// Cells are compared by formatted text, so row 1 gives Stock and the int total 7 as "7".
		Assert.Equal(new object[] { "Stock", "7" }, new[] { grid[1, 1].FormattedValue, grid[2, 1].FormattedValue });

		CheckBox includeDatabase = Field<CheckBox>("chkDB");
		// Unticking chkDB hides both the server and database columns, leaving only Total.
		includeDatabase.Checked = false;
		Assert.Equal(new[] { "Total" }, Headers(grid));
		includeDatabase.Checked = true;
		Assert.Equal(new[] { "Server Name", "Database Name", "Total" }, Headers(grid));
	}

	[Fact]
	public void MessagesShowErrorRowsInRedAndCopyPutsTheSelectedCellsOnTheClipboard()
	{
		ShowMessages();

		DataGridView grid = Grid("dataGridControl");
		Assert.False(grid.ColumnHeadersVisible);
		// Reading FormattedValue below raises CellFormatting, which is how the handler records
		// each row's fore colour.
		Assert.Equal(2, grid.ColumnCount); // server and message; the type stays hidden
		var colours = new Dictionary<int, Color>();
		grid.CellFormatting += (sender, e) => colours[e.RowIndex] = e.CellStyle.ForeColor;
		grid.ClearSelection();
		Assert.Equal("(1 row(s) affected)", grid[1, 0].FormattedValue);
		Assert.Equal("Invalid object name 'Orders'.", grid[1, 1].FormattedValue);
		Assert.Equal(Color.Red, colours[1]);
		Assert.NotEqual(Color.Red, colours[0]);

		Field<ToolStripMenuItem>("menuDataSelectAll").PerformClick();
		Field<ToolStripMenuItem>("menuDataCopy").PerformClick();
		// Copy writes cells tab-separated and rows CRLF-separated, leaving out the hidden type
		// column.
		Assert.Equal("127.0.0.1,14330.Sales\t(1 row(s) affected)\r\n127.0.0.1,14330.Stock\tInvalid object name 'Orders'.", Clipboard.GetText());
	}

	/// <summary>Stores a message the way the fetch threads do, through the engine's private queue.</summary>
	private void StoreMessage(Database db, string message)
	{
		// AddMessageQuery is a private nested type; its fields are filled by reflection with fetch
		// 3 and this script.
		object query = Activator.CreateInstance(typeof(Engine).GetNestedType("AddMessageQuery", BindingFlags.NonPublic));
		query.GetType().GetField("fetchId").SetValue(query, 3);
		query.GetType().GetField("script").SetValue(query, m_Script);
		query.GetType().GetField("db").SetValue(query, db);
		query.GetType().GetField("type").SetValue(query, "info");
		query.GetType().GetField("message").SetValue(query, message);
		object queue = typeof(Engine).GetField("storeQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Engine);
		// EnqueuePriority is invoked by reflection on the queue's runtime type.
		queue.GetType().GetMethod("EnqueuePriority").Invoke(queue, new[] { query });
	}

	[Fact]
	public void UntickingADatabaseInTheListRefetchesForTheOthers()
	{
		StoreMessage(m_Sales, "sales done");
		StoreMessage(m_Stock, "stock done");
		// With the panel subscribed, announcing an empty result set list is followed by the stored
		// messages reaching the grid, which PumpUntil waits for.
		m_Engine.MessagesRetrived += m_Panel.OnMessagesReady;
		GridControl dataGrid = Field<GridControl>("dataGridControl");
		m_Panel.OnResultSetsReady(m_Engine, new List<ResultSetInfo>());
		PumpUntil(() => dataGrid.DataSource != null);
		Assert.Equal(new[] { "sales done", "stock done" }, Grid("dataGridControl").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].FormattedValue));

		// Row 0 of the list sorted by name is Sales, the second item of the list. A click on its
		// tick box unticks it and the messages are fetched again for Stock alone.
		DataGridView databases = Grid("databaseGridControl");
		// The click lands 5 pixels inside column 0 of the first displayed row, the tick box.
		Rectangle tick = databases.GetCellDisplayRectangle(0, 0, false);
		// OnMouseClick is protected, so it is invoked by reflection to stand for a user's click.
		typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(databases, new object[] { new MouseEventArgs(MouseButtons.Left, 1, tick.X + 5, tick.Y + 5, 0) });

		BindingList<DatabaseFetchState> list = (BindingList<DatabaseFetchState>) Field<GridControl>("databaseGridControl").DataSource;
		// The bound list keeps finishing order, Stock then Sales, even though the grid shows Sales
		// first.
		Assert.Equal(new[] { "Stock", "Sales" }, list.Select(d => d.Database.Name));
		Assert.Equal(new[] { true, false }, list.Select(d => d.Checked));
		// With one of two databases ticked, the select-all box shows indeterminate.
		Assert.Equal(CheckState.Indeterminate, Field<CheckBox>("selectAllDBCheckBox").CheckState);
		// The refetch runs through the engine, so the test waits until only Stock's row remains.
		PumpUntil(() => Grid("dataGridControl").RowCount == 1);
		Assert.Equal("stock done", Grid("dataGridControl")[1, 0].FormattedValue);
	}

	[Fact]
	public void ColumnWidthsAreCappedAndATabsLayoutComesBackWhenItIsShownAgain()
	{
		ShowResultTab(Totals(42, 7));
		DataGridView grid = Grid("dataGridControl");
		grid.Columns[2].Width = 40000;
		// A width of 40000 is capped at 30000.
		Assert.Equal(30000, grid.Columns[2].Width);
		grid.Columns[2].Width = 180;

		// Left with the database columns hidden, the tab keeps them in place for when they show.
		CheckBox includeDatabase = Field<CheckBox>("chkDB");
		TabControl tabs = Field<TabControl>("resultsTabControl");
		includeDatabase.Checked = false;
		// Tab 2 is filled while the database columns are hidden. Returning to tab 1 with them
		// shown must restore tab 1's own layout, order and 180 width.
		tabs.SelectedIndex = 2;
		m_Panel.OnDataSetReady(m_Engine, Totals(1, 2));
		includeDatabase.Checked = true;
		tabs.SelectedIndex = 1;
		m_Panel.OnDataSetReady(m_Engine, Totals(43, 8));
		Application.DoEvents();

		Assert.Equal(new[] { "Server Name", "Database Name", "Total" }, Headers(grid));
		Assert.Equal(180, grid.Columns[2].Width);
		// The new data, 43, replaces the earlier 42 while the column layout stays.
		Assert.Equal("43", grid[2, 0].FormattedValue);
	}

	[Fact]
	public void TextViewShowsMessagesAsWritten()
	{
		// With the text display format, messages go to the rich text box instead of the grid.
		Program.CurrentProject.Options.DisplayFormat = DisplayFormat.Text;
		DataTable messages = new DataTable();
		messages.Columns.Add("DB");
		messages.Columns.Add("TYPE");
		messages.Columns.Add("MESSAGE");
		messages.Rows.Add("127.0.0.1,14330.Sales", "error", "Msg 208, Level 16, State 1, Line 1\r\nInvalid object name 'my_table' (x-y ~z).");
		m_Panel.OnMessagesReady(m_Engine, messages);
		Application.DoEvents();

		string text = Field<RichTextBox>("resultsTextBox").Text;
		// Both lines of the multi-line message appear in the text as given, punctuation included.
		Assert.Contains("Msg 208, Level 16, State 1, Line 1", text);
		Assert.Contains("Invalid object name 'my_table' (x-y ~z).", text);
	}
}
