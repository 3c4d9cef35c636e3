using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using SqlServerStandIn;
using Xunit;
using ZalriLio.SQLMultiScript.Engine;

namespace Engine.Tests
{
    /// <summary>
    /// A SQL Server stand-in on a free port with the given (empty) databases, and an engine on a
    /// temporary store. Work is queued the way Engine.Fetch queues it after its licence check;
    /// results are read back through the engine's public requests and events.
    /// </summary>
    internal sealed class EngineHarness : IDisposable
    {
        private const string Login = "tester";
        private const string Password = "Secret-1";
        /// <summary>
        /// Bounds every blocking wait for an engine event, so a hung engine fails the test instead
        /// of stalling it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A fresh folder per harness keeps tests that run in parallel from sharing database or
        /// store files; Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer server;
        private readonly BlockingCollection<FetchedEventArgs> fetched = new BlockingCollection<FetchedEventArgs>();
        /// <summary>
        /// Replies to GetDataSetInfo, GetDataset and GetMessages, in arrival order. A null argument
        /// is stored as DBNull.Value, which Messages reads back as null through its as-cast, while
        /// Data's direct cast would throw on it.
        /// </summary>
        private readonly BlockingCollection<object> answers = new BlockingCollection<object>();

        public readonly ZalriLio.SQLMultiScript.Engine.Engine Engine;

        public EngineHarness(params string[] databases)
        {
            string data = Path.Combine(folder, "data");
            Directory.CreateDirectory(data);
            foreach (string name in databases)
            {
                File.WriteAllBytes(Path.Combine(data, name + ".db"), new byte[0]);
            }
            server = new StandInServer(data, Login, Password);
            server.Start();

            // The engine's result store sits in the same temporary folder, so it starts empty and
            // is removed with it.
            Engine = new ZalriLio.SQLMultiScript.Engine.Engine(Path.Combine(folder, "store", "results.db"));
            Engine.FetchedScript += (sender, e) => fetched.Add(e);
            Engine.DataSetInfoRetrived += (sender, e) => answers.Add(e);
            Engine.DataSetRetrived += (sender, e) => answers.Add((object)e ?? DBNull.Value);
            Engine.MessagesRetrived += (sender, e) => answers.Add((object)e ?? DBNull.Value);
        }

        public Server NewServer()
        {
            // "host,port" is the SQL Server form of a data source with an explicit port; a new
            // Server is built on each call.
            return new Server("127.0.0.1," + server.Port, Login, Password);
        }

        public Database Db(string name)
        {
            return new Database(name, NewServer());
        }

        public static ScriptRecord Script(string name, string text)
        {
            ScriptRecord script = new ScriptRecord(name);
            script.Text = text;
            return script;
        }

        /// <summary>Runs SQL on a database directly, outside the engine.</summary>
        public object Exec(Database db, string sql)
        {
            // ExecuteScalar returns the first column of the first row, or null when there is none;
            // tests that only create or fill tables ignore it.
            using (SqlConnection conn = new SqlConnection(db.ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Queues one fetch entry per database, as Engine.Fetch does, then waits for every
        /// script's completion. Returns "db/script=Result" for each, sorted.
        /// </summary>
        public string Run(int fetchId, IList<ScriptRecord> scripts, IList<Database> dbs, bool parseOnly = false, Action whileRunning = null)
        {
            // Fetch clears a cancel requested for the run before.
            typeof(ZalriLio.SQLMultiScript.Engine.Engine).GetField("cancelFetches", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Engine, false);
            // These lookups name private members of Engine by string, so renaming FetchEntry or
            // its fields makes them fail at run time, not at compile time.
            FieldInfo queueField = typeof(ZalriLio.SQLMultiScript.Engine.Engine).GetField("fetchQueue", BindingFlags.NonPublic | BindingFlags.Instance);
            object queue = queueField.GetValue(Engine);
            Type entryType = typeof(ZalriLio.SQLMultiScript.Engine.Engine).GetNestedType("FetchEntry", BindingFlags.NonPublic);
            foreach (Database db in dbs)
            {
                object entry = Activator.CreateInstance(entryType, true);
                entryType.GetField("fetchId").SetValue(entry, fetchId);
                entryType.GetField("db").SetValue(entry, db);
                entryType.GetField("scripts").SetValue(entry, scripts);
                entryType.GetField("parseOnly").SetValue(entry, parseOnly);
                // One entry per database, each sharing the same scripts list; databases are queued
                // in the order given.
                queue.GetType().GetMethod("Enqueue").Invoke(queue, new[] { entry });
            }

            if (whileRunning != null)
            {
                // Runs on the test thread after queueing, while the engine works, which is where a
                // test can cancel.
                whileRunning();
            }

            List<string> results = new List<string>();
            // One FetchedScript event is expected per script and database; for example, 2 scripts
            // on 2 databases gives 4 takes, each waiting up to 30 seconds.
            for (int i = 0; i < scripts.Count * dbs.Count; ++i)
            {
                FetchedEventArgs e;
                if (!fetched.TryTake(out e, Wait))
                {
                    throw new TimeoutException("The fetch did not complete: " + string.Join(" ", results));
                }
                Assert.Equal(fetchId, e.FetchID);
                results.Add(string.Format("{0}/{1}={2}", e.db.Name, e.script.Name, e.result));
            }
            // Ordinal sorting makes the string independent of which thread finished first, e.g.
            // "alpha/s1=… beta/s1=…".
            results.Sort(StringComparer.Ordinal);
            return string.Join(" ", results);
        }

        /// <summary>"batch.dataset" of each result set of a script, over all databases.</summary>
        public string Info(int fetchId, ScriptRecord script)
        {
            Engine.GetDataSetInfo(fetchId, script);
            IList<ResultSetInfo> info = (IList<ResultSetInfo>)Answer();
            // An empty list joins to "", which tests use for "no result sets".
            return string.Join(" ", info.Select(r => r.batchNo + "." + r.dataSetNo));
        }

        /// <summary>Column captions, then one line per row; the server name column is left out.</summary>
        public string[] Data(int fetchId, ScriptRecord script, IList<Database> dbs, int batchNo, int dataSetNo)
        {
            Engine.GetDataset(fetchId, script, dbs, batchNo, dataSetNo);
            DataTable table = (DataTable)Answer();
            List<string> lines = new List<string>();
            // Skip(1) drops the first column from both the captions and the values, so the header
            // and its rows stay aligned.
            lines.Add(string.Join("|", table.Columns.Cast<DataColumn>().Skip(1).Select(c => c.Caption)));
            foreach (DataRow row in table.Rows)
            {
                lines.Add(string.Join("|", row.ItemArray.Skip(1)));
            }
            return lines.ToArray();
        }

        /// <summary>"db type message" per stored message; null when there are none.</summary>
        public string[] Messages(int fetchId, ScriptRecord script, IList<Database> dbs)
        {
            Engine.GetMessages(fetchId, script, dbs);
            DataTable table = Answer() as DataTable;
            if (table == null)
            {
                return null;
            }
            // Only the text after the last '.' of DB is kept: "x.alpha" gives "alpha", and a value
            // with no dot is kept whole, since LastIndexOf gives -1.
            return table.Rows.Cast<DataRow>()
                .Select(r => string.Format("{0} {1} {2}", ((string)r["DB"]).Substring(((string)r["DB"]).LastIndexOf('.') + 1), r["TYPE"], r["MESSAGE"]))
                .ToArray();
        }

        private object Answer()
        {
            object answer;
            if (!answers.TryTake(out answer, Wait))
            {
                throw new TimeoutException("The engine did not answer.");
            }
            return answer;
        }

        public void Dispose()
        {
            Engine.Dispose();
            server.Dispose();
            // Deletion can fail while a file is still open; the leftover temporary folder is then
            // left behind rather than failing the test.
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
