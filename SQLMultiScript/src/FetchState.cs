using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ZalriLio.SQLMultiScript.Engine;

/// <summary>
/// The state of one fetch (one execute or parse), held in the Tag of its node in the results tree.
/// </summary>
internal sealed class FetchState
{
	private readonly int m_FetchId;
	private readonly int m_NumScripts;
	private readonly bool m_Parse;
	private readonly DateTime m_Timestamp;
	private int m_ScriptsToFetch;
	private FetchResult m_Result = FetchResult.Running;

	public FetchState(int fetchId, int numScripts, bool parse)
	{
		m_FetchId = fetchId;
		m_NumScripts = m_ScriptsToFetch = numScripts;
		m_Parse = parse;
		m_Timestamp = DateTime.Now;
	}

	public int FetchId { get { return m_FetchId; } }

	/// <summary>
	/// The number of scripts the fetch started with
	/// </summary>
	public int NumScripts { get { return m_NumScripts; } }

	/// <summary>
	/// The number of scripts that still have databases left to run on
	/// </summary>
	public int ScriptsToFetch { get { return m_ScriptsToFetch; } }

	/// <summary>
	/// True for a parse, false for an execution
	/// </summary>
	public bool Parse { get { return m_Parse; } }

	/// <summary>
	/// When the fetch started
	/// </summary>
	public DateTime Timestamp { get { return m_Timestamp; } }

	/// <summary>
	/// Running until the results panel sets the worst result of its scripts.
	/// </summary>
	public FetchResult Result
	{
		get { return m_Result; }
		set { m_Result = value; }
	}

	/// <summary>
	/// Called once a script has finished on all its databases
	/// </summary>
	public void ScriptFetched()
	{
		m_ScriptsToFetch--;
	}
}

/// <summary>
/// The state of one script within a fetch, held in the Tag of its node in the results tree. Its
/// database list grows as each database finishes and is the data source of the database grid.
/// </summary>
internal sealed class ScriptFetchState
{
	private readonly int m_FetchId;
	private readonly ScriptRecord m_Script;
	private int m_DatabasesToFetch;
	private FetchResult m_Result = FetchResult.Running;
	private int m_SelectedTab = -1;
	private readonly BindingList<DatabaseFetchState> m_Databases = new BindingList<DatabaseFetchState>();
	private readonly Dictionary<int, MemoryStream> m_GridLayout = new Dictionary<int, MemoryStream>();

	public ScriptFetchState(int fetchId, ScriptRecord script, int numDatabases)
	{
		m_FetchId = fetchId;
		m_Script = script;
		m_DatabasesToFetch = numDatabases;
	}

	public int FetchId { get { return m_FetchId; } }

	public ScriptRecord Script { get { return m_Script; } }

	/// <summary>
	/// The number of databases the script has still to finish on
	/// </summary>
	public int DatabasesToFetch { get { return m_DatabasesToFetch; } }

	/// <summary>
	/// Running until the results panel sets the worst result of its databases.
	/// </summary>
	public FetchResult Result
	{
		get { return m_Result; }
		set { m_Result = value; }
	}

	/// <summary>
	/// The tab last shown for this script, or -1 when none has been
	/// </summary>
	public int SelectedTab
	{
		get { return m_SelectedTab; }
		set { m_SelectedTab = value; }
	}

	/// <summary>
	/// The databases the script has finished on, in the order they finished
	/// </summary>
	public BindingList<DatabaseFetchState> Databases { get { return m_Databases; } }

	/// <summary>
	/// The saved grid layout of each tab, by tab index
	/// </summary>
	public Dictionary<int, MemoryStream> GridLayout { get { return m_GridLayout; } }

	/// <summary>
	/// Adds the database to the list, ticked, with its result
	/// </summary>
	public void DatabaseFetched(Database db, FetchResult result)
	{
		m_Databases.Add(new DatabaseFetchState(db, result));
		m_DatabasesToFetch--;
	}
}

/// <summary>
/// One row of the results panel's database grid: the tick, the status icon and the database.
/// </summary>
internal sealed class DatabaseFetchState
{
	private readonly Database m_Database;
	private readonly FetchResult m_Result;
	private bool m_Checked = true;

	public DatabaseFetchState(Database database, FetchResult result)
	{
		m_Database = database;
		m_Result = result;
	}

	/// <summary>
	/// Whether the database's results and messages are shown
	/// </summary>
	public bool Checked
	{
		get { return m_Checked; }
		set { m_Checked = value; }
	}

	/// <summary>
	/// Drawn as the status icon
	/// </summary>
	public FetchResult Result { get { return m_Result; } }

	/// <summary>
	/// Shown as its name, server.database
	/// </summary>
	public Database Database { get { return m_Database; } }
}
