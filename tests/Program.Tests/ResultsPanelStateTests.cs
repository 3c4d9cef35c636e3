using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZalriLio.SQLMultiScript.Engine;

/// <summary>
/// The results panel driven through its engine handlers, the way the engine raises them.
/// </summary>
public class ResultsPanelStateTests : ResultsPanelFixture
{
	[Fact]
	public void ExecutionFillsTreeDatabaseListAndTabs()
	{
		ScriptRecord script = new ScriptRecord("Script1.sql");
		Database sales = new Database("Sales", new Server("127.0.0.1,14330"));
		Database stock = new Database("Stock", new Server("127.0.0.1,14330"));
		int completedFetch = -1;
		m_Panel.AddFetchHandler(delegate(object sender, int fetchId) { completedFetch = fetchId; });
		TreeView tree = Field<TreeView>("scriptTreeView");

		m_Panel.OnFetching(m_Engine, new FetchingEventArgs { Scripts = new List<ScriptRecord> { script }, FetchID = 7, NumDB = 2 });

		TreeNode fetchNode = tree.Nodes[0];
		Assert.Equal("Script execution in progress...", fetchNode.Text);
		Assert.Equal("Hourglass", fetchNode.ImageKey);
		Assert.Equal("Hourglass", fetchNode.Nodes[0].ImageKey);

		// The first database finishes: the script is still waiting for the second.
		m_Panel.OnFetched(m_Engine, new FetchedEventArgs { FetchID = 7, db = sales, script = script, result = FetchResult.Success });
		Assert.Equal("Hourglass", fetchNode.Nodes[0].ImageKey);
		Assert.Equal(-1, completedFetch);

		m_Panel.OnFetched(m_Engine, new FetchedEventArgs { FetchID = 7, db = stock, script = script, result = FetchResult.Error });

		// The worst result marks the script and the fetch; the finished script is selected and
		// its databases listed, ticked, in the order they finished.
		Assert.Equal("Error", fetchNode.Nodes[0].ImageKey);
		Assert.Equal("Error", fetchNode.ImageKey);
		Assert.StartsWith("1 script executed at ", fetchNode.Text);
		Assert.Equal(7, completedFetch);
		Assert.Same(fetchNode.Nodes[0], tree.SelectedNode);
		BindingList<DatabaseFetchState> databases = (BindingList<DatabaseFetchState>) Field<DevExpress.XtraGrid.GridControl>("databaseGridControl").DataSource;
		Assert.Equal(new[] { "127.0.0.1,14330.Sales", "127.0.0.1,14330.Stock" }, new[] { databases[0].Database.ToString(), databases[1].Database.ToString() });
		Assert.Equal(new[] { FetchResult.Success, FetchResult.Error }, new[] { databases[0].Result, databases[1].Result });
		Assert.True(databases[0].Checked && databases[1].Checked);

		// Two result sets: a messages tab and one tab each. The messages tab shows the messages.
		m_Panel.OnResultSetsReady(m_Engine, new List<ResultSetInfo> {
			new ResultSetInfo { fetchId = 7, script = script, batchNo = 0, dataSetNo = 0 },
			new ResultSetInfo { fetchId = 7, script = script, batchNo = 0, dataSetNo = 1 } });
		TabControl tabs = Field<TabControl>("resultsTabControl");
		Assert.Equal(new[] { "Messages", "Results 1", "Results 2" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text, tabs.TabPages[2].Text });
		Assert.Equal(0, tabs.SelectedIndex);

		DataTable messages = new DataTable();
		messages.Columns.Add("DB");
		messages.Columns.Add("TYPE");
		messages.Columns.Add("MESSAGE");
		messages.Rows.Add("127.0.0.1,14330.Stock", "error", "Invalid object name 'Orders'.");
		m_Panel.OnMessagesReady(m_Engine, messages);
		DevExpress.XtraGrid.GridControl dataGrid = Field<DevExpress.XtraGrid.GridControl>("dataGridControl");
		Assert.Same(dataGrid, tabs.TabPages[0].Controls[0]);
		Assert.Same(messages, dataGrid.DataSource);

		// A result set shown on its own tab, server and database columns first.
		tabs.SelectedIndex = 1;
		DataTable rows = new DataTable();
		rows.Columns.Add("SERVER_NAME");
		rows.Columns.Add("DATABASE_NAME");
		rows.Columns.Add("Total", typeof(int));
		rows.Rows.Add("127.0.0.1,14330", "Sales", 42);
		m_Panel.OnDataSetReady(m_Engine, rows);
		Assert.Same(dataGrid, tabs.TabPages[1].Controls[0]);
		Assert.Same(rows, dataGrid.DataSource);
		Assert.Equal(1, ((ScriptFetchState) tree.SelectedNode.Tag).SelectedTab);
	}
}
