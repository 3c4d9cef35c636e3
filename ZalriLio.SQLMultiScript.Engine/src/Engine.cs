/*
 * Runs SQL scripts against many SQL Server databases on background fetch threads and keeps every
 * result set and message in a local SQLite file, which is read back on request and handed out
 * through events. Fetch and Parse queue one FetchEntry per database on fetchQueue. Each fetch
 * thread opens that server connection, splits each script into batches, and turns schemas, row
 * blocks, messages and completions into Query objects on storeQueue. A single store thread owns
 * the SQLite connection, applies those queries and also answers the retrieval and delete requests,
 * which the public methods place with EnqueuePriority. The threads coordinate through the shared
 * volatile flags cancelFetches, retrieveCancelled and currentStoreItemId, and Dispose aborts them
 * all and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using ZalriLio.Licensing.Client;

namespace ZalriLio.SQLMultiScript.Engine
{
    public class Engine : IDisposable
    {
        /// <summary>
        /// The only thread that touches the SQLite connection; every store operation reaches it as
        /// an item on storeQueue.
        /// </summary>
        private readonly Thread storeThread;
        /// <summary>
        /// Live fetch threads. The list also serves as the lock under which the thread count
        /// changes and under which a surplus thread removes itself.
        /// </summary>
        private readonly List<Thread> fetchThreads = new List<Thread>();
        /// <summary>
        /// Target thread count set through FetchThreadCount; a fetch thread leaves its loop when
        /// the list holds more threads than this.
        /// </summary>
        private volatile int wantedFetchThreadCount;

        /// <summary>
        /// Holds one FetchEntry per database per Fetch or Parse call, plus null entries that
        /// FetchThreadCount adds only to wake threads.
        /// </summary>
        private readonly BlockingQueue<FetchEntry> fetchQueue = new BlockingQueue<FetchEntry>();
        /// <summary>
        /// Carries every Query: results, rows, messages and completions from the fetch threads, and
        /// retrieval and delete requests from the public methods.
        /// </summary>
        private readonly BlockingQueue<Query> storeQueue = new BlockingQueue<Query>();
        private int nextFetchId = 1;

        /// <summary>
        /// Maps the queue key of each entry being executed to the thread running it; a key is added
        /// after Dequeue and removed in that iteration's finally.
        /// </summary>
        private readonly Dictionary<int, Thread> runningFetchThreads = new Dictionary<int, Thread>();
        /// <summary>
        /// Queue key of the store item being handled, or -1 between items; CancelRetrive compares
        /// its argument with it.
        /// </summary>
        private volatile int currentStoreItemId = -1;

        /// <summary>
        /// Path of the SQLite file; the store thread recreates it empty at start and Dispose
        /// deletes it.
        /// </summary>
        private readonly string storeFile;

        /// <summary>
        /// Set by CancelRetrive when the item it names is the one in progress; the store thread
        /// reads it around each retrieval.
        /// </summary>
        private volatile bool retrieveCancelled;
        /// <summary>
        /// Only feeds thread names and is never decremented, so names stay unique (Fetch Thread 0,
        /// Fetch Thread 1, ...) even after threads exit.
        /// </summary>
        private int fetchThreadsCreated;

        /// <summary>
        /// Raised synchronously by Fetch and Parse, before scripts in ERROR state are removed, with
        /// the same list objects that are then filtered and queued.
        /// </summary>
        public event BeforeFetchHandler BeforeFetch
        {
            // Synchronized makes add and remove lock on the Engine instance, so subscriptions from
            // different threads cannot overwrite each other; every event below uses the same
            // pattern.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                beforeFetch += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                beforeFetch -= value;
            }
        }
        /// <summary>
        /// Command timeout in seconds, read when each batch command is created, so a change affects
        /// batches started afterwards.
        /// </summary>
        private volatile int cmdTimeout = 60;
        /// <summary>
        /// Chooses whether a failing batch lets the script continue, stops the rest of that
        /// database's scripts, or also cancels every other database.
        /// </summary>
        private ErrorMode errorMode;

        /// <summary>
        /// Polled by fetch threads before each script, before each batch, every 100 ms while a
        /// batch runs, and between result sets; Fetch and Parse clear it.
        /// </summary>
        private volatile bool cancelFetches;
        /// <summary>
        /// Maximum characters kept per XML value: 1024 * 1024 * 2 = 2,097,152. Longer values are
        /// cut in InsertDataRows.
        /// </summary>
        private volatile int xmlLimit = 1024 * 1024 * 2;
        /// <summary>
        /// Maximum characters or bytes kept per string, char or binary value, and also the TEXTSIZE
        /// sent to each server connection.
        /// </summary>
        private volatile int dataLimit = 65535;
        /// <summary>
        /// Set once any ALTER TABLE in AddDataColumns fails and never cleared; from then on SQLite
        /// errors while inserting rows are swallowed instead of rethrown.
        /// </summary>
        private volatile bool outOfSpaceReported;
        /// <summary>
        /// Backing delegates of the public events; each On... method checks for null before
        /// invoking.
        /// </summary>
        private BeforeFetchHandler beforeFetch;
        private FetchingScriptsHandler fetchingScripts;
        private ScriptFetchedHandler fetchedScript;
        private DataSetInfoRetrivedHandler dataSetInfoRetrived;
        private DataTableRetrivedHandler dataSetRetrived;
        private DataTableRetrivedHandler messagesRetrived;
        private EngineErrorHandler outOfSpaceError;
        private EngineErrorHandler resultsOutOfMemError;

        /// <summary>
        /// Only stores the path and starts the store thread; the SQLite file itself is created by
        /// that thread in CreateStoreConnection.
        /// </summary>
        public Engine(string dbFile)
        {
            storeFile = dbFile;

            fetchQueue.SetCapacity(0);
            storeQueue.SetCapacity(32);

            // wantedFetchThreadCount starts at 0, so no fetch thread exists until FetchThreadCount is set, and queued
            // fetches wait until then.
            lock (fetchThreads)
            {
                while (fetchThreads.Count < wantedFetchThreadCount)
                {
                    CreateFetchThread();
                }
            }

            // A background thread does not keep the process alive after the foreground threads
            // finish.
            storeThread = new Thread(StoreThread)
            {
                IsBackground = true,
                Name = "Store Thread"
            };
            // The engine is passed as the thread argument, and StoreThread reads all shared state
            // through that reference.
            storeThread.Start(this);
        }

        public int FetchThreadCount
        {
            // Read without the lock, so it can trail a change made by another thread or by a
            // thread that is exiting.
            get
            {
                return fetchThreads.Count;
            }
            set
            {
                // The lock keeps this in step with CreateFetchThread and with fetch threads that
                // remove themselves from the list.
                lock (fetchThreads)
                {
                    wantedFetchThreadCount = value;
                    // Raising the count starts threads at once. Lowering it starts none; surplus
                    // threads leave on their own at their next check.
                    while (fetchThreads.Count < wantedFetchThreadCount)
                    {
                        CreateFetchThread();
                    }

                    // One null per existing thread gets each thread to dequeue an entry and return
                    // to its exit check. Example: four threads and a new value of 2 give four
                    // nulls; the first two threads to check see 2 < 4 and 2 < 3 and leave, and the
                    // others see 2 < 2 fail and stay. A thread busy with a fetch only checks after
                    // that fetch ends.
                    foreach (Thread thread in fetchThreads)
                    {
                        fetchQueue.EnqueuePriority(null);
                    }
                }
            }
        }

        public int CmdTimeout
        {
            get
            {
                return cmdTimeout;
            }
            // Setting a value has no effect on a batch that is already running.
            set
            {
                cmdTimeout = value;
            }
        }

        public ErrorMode ErrorMode
        {
            get
            {
                return errorMode;
            }
            set
            {
                errorMode = value;
            }
        }

        public int DataLimit
        {
            get
            {
                return dataLimit;
            }
            // The value is sent as TEXTSIZE only when a FetchEntry opens its connection, while
            // truncation in the store thread reads the current value for each row block.
            set
            {
                dataLimit = value;
            }
        }

        public int XmlLimit
        {
            get
            {
                return xmlLimit;
            }
            // Applied by the store thread to each XML value as it is inserted.
            set
            {
                xmlLimit = value;
            }
        }

        public event FetchingScriptsHandler FetchingScripts
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                fetchingScripts += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                fetchingScripts -= value;
            }
        }

        public event ScriptFetchedHandler FetchedScript
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                fetchedScript += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                fetchedScript -= value;
            }
        }

        /// <summary>
        /// Runs on the thread that called Fetch or Parse, after the entries are queued, so a fetch
        /// thread may already be working when handlers run. numDB is the number of databases
        /// queued.
        /// </summary>
        private void OnFetchingScripts(IList<ScriptRecord> scripts, int fetchId, int numDB, bool parse)
        {
            if (fetchingScripts != null)
            {
                var e = new FetchingEventArgs();
                e.Scripts = scripts;
                e.FetchID = fetchId;
                e.NumDB = numDB;
                e.Parse = parse;

                fetchingScripts(this, e);
            }
        }

        /// <summary>
        /// Runs on the store thread when it dequeues a ScriptFetchedQuery, not on the fetch thread
        /// that finished the script.
        /// </summary>
        private void OnFetchedScript(int fetchId, Database db, ScriptRecord script, FetchResult result)
        {
            if (fetchedScript != null)
            {
                var e = new FetchedEventArgs();
                e.db = db;
                e.FetchID = fetchId;
                e.script = script;
                e.result = result;

                fetchedScript(this, e);
            }
        }

        public event DataSetInfoRetrivedHandler DataSetInfoRetrived
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dataSetInfoRetrived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                dataSetInfoRetrived -= value;
            }
        }

        /// <summary>
        /// Runs on the store thread as the answer to a GetDataSetInfo request.
        /// </summary>
        private void OnDataSetInfoRetrived(IList<ResultSetInfo> resultSets)
        {
            if (dataSetInfoRetrived != null)
            {
                dataSetInfoRetrived(this, resultSets);
            }
        }

        public event DataTableRetrivedHandler DataSetRetrived
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dataSetRetrived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                dataSetRetrived -= value;
            }
        }

        /// <summary>
        /// Handlers can receive null when no database was selected or when reading the data ran out
        /// of memory.
        /// </summary>
        private void OnDataSetRetrived(DataTable dataTable)
        {
            if (dataSetRetrived != null)
            {
                dataSetRetrived(this, dataTable);
            }
        }

        public event DataTableRetrivedHandler MessagesRetrived
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                messagesRetrived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                messagesRetrived -= value;
            }
        }

        /// <summary>
        /// Handlers receive null when the selection was empty or matched no message rows.
        /// </summary>
        private void OnMessagesRetrived(DataTable dataTable)
        {
            if (messagesRetrived != null)
            {
                messagesRetrived(this, dataTable);
            }
        }

        public event EngineErrorHandler OutOfSpaceError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                outOfSpaceError += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                outOfSpaceError -= value;
            }
        }

        private void OnOutOfSpaceError(string message)
        {
            // The flag is set before the handler check so it holds even when nobody subscribes.
            outOfSpaceReported = true;
            if (outOfSpaceError != null)
            {
                outOfSpaceError(this, message);
            }
        }

        public event EngineErrorHandler ResultsOutOfMemError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                resultsOutOfMemError += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                resultsOutOfMemError -= value;
            }
        }

        /// <summary>
        /// Raised from the store thread when building a requested result table throws
        /// OutOfMemoryException.
        /// </summary>
        private void OnResultsOutOfMemError(string message)
        {
            if (resultsOutOfMemError != null)
            {
                resultsOutOfMemError(this, message);
            }
        }

        /// <summary>
        /// Queues one FetchEntry per database after the licence check and the BeforeFetch handlers.
        /// All entries share this call's fetch id and the same filtered script list. The returned
        /// list holds one queue key per database, in database order; with two databases it holds
        /// two keys, while results and messages of both are stored under the single fetch id.
        /// </summary>
        public IList<int> Fetch(IList<ScriptRecord> scripts, IList<Database> databases)
        {
            // Unless the licence is activated or its trial is in use, this throws
            // ApplicationException and nothing is queued.
            Licence lic = Licence.GetLicence(16, "SQL Multi Script", 1, 0, "Blob2");
            if (!lic.Activated && lic.TrialStatus != TrialStatus.InUse)
            {
                throw new ApplicationException("No licence found, or trial expired");
            }

            if (beforeFetch != null)
            {
                beforeFetch(scripts, databases);
            }

            // The flag is shared, so clearing it also lets an earlier fetch that is still running
            // go on past its next cancel check.
            cancelFetches = false;

            // Removes ERROR records from the caller's own list in place; i advances only when
            // nothing was removed, so neighbouring ERROR records are all caught. Example: [ok,
            // err, err, ok] removes at i=1 twice and ends with [ok, ok].
            for (int i = 0; i < scripts.Count; )
            {
                if (scripts[i].State == ScriptRecordState.ERROR)
                {
                    scripts.RemoveAt(i);
                    continue;
                }

                ++i;
            }

            // The returned values are the keys the queue gives each entry. All entries of one call
            // share fetch id nextFetchId, which results and messages are stored under.
            List<int> fetchIds = new List<int>();
            foreach (Database db in databases)
            {
                FetchEntry entry = new FetchEntry();
                entry.fetchId = nextFetchId;
                entry.db = db;
                // Every entry refers to the same list object, not a copy.
                entry.scripts = scripts;

                fetchIds.Add(fetchQueue.Enqueue(entry));
            }

            OnFetchingScripts(scripts, nextFetchId, databases.Count, false);

            // nextFetchId is advanced only here, so fetch ids start at 1 and rise by one per call.
            ++nextFetchId;
            return fetchIds;
        }

        /// <summary>
        /// Works like Fetch but marks each entry parseOnly, so each connection turns on SET
        /// PARSEONLY and the server checks the batches without running them. Parse draws on the
        /// same nextFetchId counter as Fetch.
        /// </summary>
        public IList<int> Parse(IList<ScriptRecord> scripts, List<Database> databases)
        {
            Licence lic = Licence.GetLicence(16, "SQL Multi Script", 1, 0, "Blob2");
            if (!lic.Activated && lic.TrialStatus != TrialStatus.InUse)
            {
                throw new ApplicationException("No licence found, or trial expired");
            }

            if (beforeFetch != null)
            {
                beforeFetch(scripts, databases);
            }

            cancelFetches = false;

            for (int i = 0; i < scripts.Count; )
            {
                if (scripts[i].State == ScriptRecordState.ERROR)
                {
                    scripts.RemoveAt(i);
                    continue;
                }

                ++i;
            }

            List<int> fetchIds = new List<int>();
            foreach (Database db in databases)
            {
                FetchEntry entry = new FetchEntry();
                entry.fetchId = nextFetchId;
                entry.db = db;
                entry.scripts = scripts;
                entry.parseOnly = true;

                fetchIds.Add(fetchQueue.Enqueue(entry));
            }

            OnFetchingScripts(scripts, nextFetchId, databases.Count, true);

            ++nextFetchId;
            return fetchIds;
        }

        /// <summary>
        /// Queues a request for the (batch, result set) pairs stored for one script of one fetch.
        /// The answer comes through DataSetInfoRetrived. The returned key can be passed to
        /// CancelRetrive, which only helps while the request is still queued because the store
        /// thread never checks retrieveCancelled for this request type.
        /// </summary>
        public int GetDataSetInfo(int fetchId, ScriptRecord script)
        {
            GetDataSetInfoQuery query = new GetDataSetInfoQuery();
            query.id = fetchId;
            query.script = script;

            return storeQueue.EnqueuePriority(query);
        }

        /// <summary>
        /// The messages come through MessagesRetrived, merged across the given databases and
        /// ordered by server, database and insertion order.
        /// </summary>
        public int GetMessages(int fetchId, ScriptRecord script, IList<Database> dbs)
        {
            GetMessagesQuery query = new GetMessagesQuery();
            query.id = fetchId;
            query.script = script;
            query.dbs = dbs;

            return storeQueue.EnqueuePriority(query);
        }

        /// <summary>
        /// batchNo and dataSetNo are meant to be values taken from a DataSetInfoRetrived answer.
        /// The combined table comes through DataSetRetrived.
        /// </summary>
        public int GetDataset(int fetchId, ScriptRecord script, IList<Database> dbs, int batchNo, int dataSetNo)
        {
            GetDatasetQuery query = new GetDatasetQuery();
            query.id = fetchId;
            query.script = script;
            query.dbs = dbs;
            query.batchNo = batchNo;
            query.dataSetNo = dataSetNo;

            return storeQueue.EnqueuePriority(query);
        }

        /// <summary>
        /// A request still in the queue is removed. A request the store thread is already handling
        /// is marked through retrieveCancelled, so its result event is not raised at all, not even with null. retrieveCancelled
        /// is cleared after every item.
        /// </summary>
        public void CancelRetrive(int id)
        {
            storeQueue.Remove(id);
            if (currentStoreItemId == id)
            {
                retrieveCancelled = true;
            }
        }

        /// <summary>
        /// Builds a temporary DB_SELECTION table of the chosen server/database pairs and joins
        /// MESSAGES against it for one fetch id and script name. The DB column reads
        /// server.database. Returns null when dbs is empty, and otherwise a table that may have no
        /// rows.
        /// </summary>
        private static DataTable GetMessages(SQLiteConnection storeConn, int id, ScriptRecord script, IList<Database> dbs)
        {
            if (dbs.Count < 1)
            {
                return null;
            }

            DataTable result;
            SQLiteTransaction transaction;
            
            using (transaction = storeConn.BeginTransaction(false))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(storeConn))
                {
                    cmd.Transaction = transaction;
                    // The temp table has a fixed name, so it is dropped again below before the
                    // commit; if it were left in place the next CREATE would fail.
                    cmd.CommandText = @"CREATE TEMP TABLE DB_SELECTION (SERVER_NAME TEXT, DATABASE_NAME TEXT)";
                    cmd.ExecuteScalar();
                    cmd.CommandText = @"INSERT INTO DB_SELECTION (SERVER_NAME, DATABASE_NAME) VALUES (@server, @db)";

                    for (int i = 0; i < dbs.Count; ++i)
                    {
                        Database db = dbs[i];

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@db", DbType.String).Value = db.Name;
                        cmd.Parameters.Add("@server", DbType.String).Value = db.Server;

                        cmd.ExecuteScalar();
                    }

                    // ROWID in the ORDER BY keeps messages of one database in the order they were
                    // inserted.
                    cmd.CommandText = @"
SELECT    
  MESSAGES.SERVER_NAME || '.' || 
  MESSAGES.DATABASE_NAME as [DB],
  [TYPE],
  [MESSAGE]
FROM MESSAGES
INNER JOIN DB_SELECTION ON
  MESSAGES.SERVER_NAME = DB_SELECTION.SERVER_NAME AND
  MESSAGES.DATABASE_NAME = DB_SELECTION.DATABASE_NAME
WHERE MESSAGES.FETCH_ID = @fetch AND MESSAGES.SCRIPT_NAME = @script
ORDER BY MESSAGES.SERVER_NAME, MESSAGES.DATABASE_NAME, MESSAGES.ROWID
";
                    cmd.Parameters.Add("@fetch", DbType.Int64).Value = id;
                    cmd.Parameters.Add("@script", DbType.String).Value = script.FullName;

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // Without dbColumns and with existsInDb false, the column types come from
                        // the reader and the captions equal the column names.
                        result = GetDataTableSchema(reader, null, false);
                    }

                    cmd.Parameters.Clear();
                    cmd.CommandText = @"DROP TABLE DB_SELECTION";
                    cmd.ExecuteScalar();
                }

                transaction.Commit();
            }

            return result;
        }

        /// <summary>
        /// Merges one result set of one script and fetch across several databases into one table in
        /// three steps. It finds the matching DATA_SET rows and collects their column id lists from
        /// dsInfo, merges those lists into one ordered list of distinct ids, and then selects those
        /// DATA columns for all matching rows. Databases lacking a column get NULL in it through
        /// the shared DATA table. Returns null when dbs is empty.
        /// </summary>
        private static DataTable GetDataSet(SQLiteConnection storeConn, IDictionary<long, DataTableInfo> dsInfo, IList<DatabaseColumnName> dbColumns, int fetchId, ScriptRecord script, IList<Database> dbs, int batchNo, int dataSetNo)
        {
            if (dbs.Count < 1)
            {
                return null;
            }

            DataTable result;
            List<List<string>> dataSetColumns = new List<List<string>>();
            SQLiteTransaction transaction;
            
            using (transaction = storeConn.BeginTransaction())
            {
                using (SQLiteCommand cmd = new SQLiteCommand(storeConn))
                {
                    cmd.Transaction = transaction;
                    cmd.CommandText = @"CREATE TEMP TABLE DB_SELECTION (SERVER_NAME TEXT, DATABASE_NAME TEXT)";
                    cmd.ExecuteScalar();
                    cmd.CommandText = @"INSERT INTO DB_SELECTION (SERVER_NAME, DATABASE_NAME) VALUES (@server, @db)";

                    for (int i = 0; i < dbs.Count; ++i)
                    {
                        Database db = dbs[i];

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@db", DbType.String).Value = db.Name;
                        cmd.Parameters.Add("@server", DbType.String).Value = db.Server;

                        cmd.ExecuteScalar();
                    }

                    cmd.Parameters.Clear();
                    cmd.CommandText = @"
SELECT    
  DATA_SET.DATA_SET_ID AS DATA_SET_ID
FROM    DATA_SET 
INNER JOIN DB_SELECTION ON
  DATA_SET.SERVER_NAME = DB_SELECTION.SERVER_NAME AND
  DATA_SET.DATABASE_NAME = DB_SELECTION.DATABASE_NAME
WHERE   
  DATA_SET.FETCH_ID = @fetch AND
  DATA_SET.SCRIPT_NAME = @script AND
  DATA_SET.BATCH_NO = @batch AND
  DATA_SET.DATA_SET_NO = @result";

                    cmd.Parameters.Add("@fetch", DbType.Int64).Value = fetchId;
                    cmd.Parameters.Add("@batch", DbType.Int64).Value = batchNo;
                    cmd.Parameters.Add("@result", DbType.Int64).Value = dataSetNo;
                    cmd.Parameters.Add("@script", DbType.String).Value = script.FullName;

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // dsInfo is the store thread's dataSets map, which gets every
                            // DATA_SET_ID when its row is inserted and loses it when the row is
                            // deleted, so the indexer finds each id this query returns.
                            List<string> columns = dsInfo[reader.GetInt64(0)].columnNames;
                            // columnNames is null when the AddDataTableQuery carried no schema
                            // table.
                            if (columns != null)
                            {
                                // A copy is taken so the merge below can remove ids without
                                // touching the stored DataTableInfo.
                                dataSetColumns.Add(new List<string>(columns));
                            }
                        }
                    }

                    cmd.Parameters.Clear();
                    cmd.CommandText = @"DROP TABLE DB_SELECTION";
                    cmd.ExecuteScalar();
                }

                transaction.Commit();
            }

            // Order-preserving union. Example: lists [0.0, 1.0] and [0.0, 2.0, 1.0]. It takes 0.0
            // and removes it everywhere, leaving [1.0] and [2.0, 1.0]. It takes 1.0, leaving []
            // and [2.0]. The first list is dropped, then 2.0 is taken. The result is 0.0, 1.0,
            // 2.0.
            List<string> columnIds = new List<string>();
            while (dataSetColumns.Count > 0)
            {
                while (dataSetColumns[0].Count > 0)
                {
                    string colId = dataSetColumns[0][0];
                    columnIds.Add(colId);
                    foreach (List<string> others in dataSetColumns)
                    {
                        // The foreach includes the first list, so removing colId from every list
                        // is also what ends the inner while.
                        others.Remove(colId);
                    }
                }

                dataSetColumns.RemoveAt(0);
            }

            // DB_SELECTION was dropped with the first transaction, so the second transaction
            // builds it again.
            using (transaction = storeConn.BeginTransaction(false))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(storeConn))
                {
                    cmd.Transaction = transaction;
                    cmd.CommandText = @"CREATE TEMP TABLE DB_SELECTION (SERVER_NAME TEXT, DATABASE_NAME TEXT)";
                    cmd.ExecuteScalar();
                    cmd.CommandText = @"INSERT INTO DB_SELECTION (SERVER_NAME, DATABASE_NAME) VALUES (@server, @db)";

                    for (int i = 0; i < dbs.Count; ++i)
                    {
                        Database db = dbs[i];

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@db", DbType.String).Value = db.Name;
                        cmd.Parameters.Add("@server", DbType.String).Value = db.Server;

                        cmd.ExecuteScalar();
                    }

                    // SERVER_NAME and DATABASE_NAME always lead; each id such as 3.0 is bracketed
                    // because it contains a dot. With no ids only these two columns are selected.
                    StringBuilder fields = new StringBuilder("SELECT SELECTED_DATA_SETS.SERVER_NAME AS SERVER_NAME, SELECTED_DATA_SETS.DATABASE_NAME AS DATABASE_NAME");
                    foreach (string colId in columnIds)
                    {
                        fields.Append(", DATA.[").Append(colId).Append("] AS [").Append(colId).Append(']');
                    }

                    fields.Append(@" FROM DATA
INNER JOIN (SELECT    
  DATA_SET.DATA_SET_ID AS DATA_SET_ID, DATA_SET.SERVER_NAME AS SERVER_NAME, DATA_SET.DATABASE_NAME AS DATABASE_NAME
  
FROM    DATA_SET 
INNER JOIN DB_SELECTION ON
  DATA_SET.SERVER_NAME = DB_SELECTION.SERVER_NAME AND
  DATA_SET.DATABASE_NAME = DB_SELECTION.DATABASE_NAME
WHERE   
  DATA_SET.FETCH_ID = @fetch AND
  DATA_SET.SCRIPT_NAME = @script AND
  DATA_SET.BATCH_NO = @batch AND
  DATA_SET.DATA_SET_NO = @result ) AS SELECTED_DATA_SETS ON
  DATA.DATA_SET_ID = SELECTED_DATA_SETS.DATA_SET_ID
ORDER BY SELECTED_DATA_SETS.SERVER_NAME, SELECTED_DATA_SETS.DATABASE_NAME, DATA.ROWID
");
                    cmd.CommandText = fields.ToString();
                    cmd.Parameters.Add("@fetch", DbType.Int64).Value = fetchId;
                    cmd.Parameters.Add("@batch", DbType.Int64).Value = batchNo;
                    cmd.Parameters.Add("@result", DbType.Int64).Value = dataSetNo;
                    cmd.Parameters.Add("@script", DbType.String).Value = script.FullName;

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // With dbColumns and existsInDb true, every column is typed string and
                        // each caption becomes the source column name mapped from its id.
                        result = GetDataTableSchema(reader, dbColumns, true);
                    }

                    cmd.Parameters.Clear();
                    cmd.CommandText = @"DROP TABLE DB_SELECTION";
                    cmd.ExecuteScalar();
                }

                transaction.Commit();
            }

            return result;
        }

        /// <summary>
        /// Copies a reader into a new DataTable named Results. Columns come from the reader's
        /// schema, with the caption optionally mapped through GetDbColumnName; values are rewritten
        /// so the table holds no DBNull, byte arrays or bools.
        /// </summary>
        private static DataTable GetDataTableSchema(DbDataReader reader, IList<DatabaseColumnName> dbColumns, bool existsInDb)
        {
            DataTable dt = new DataTable("Results");
            DataTable schema = reader.GetSchemaTable();
            foreach (DataRow row in schema.Rows)
            {
                string colName;
                if (dbColumns != null)
                {
                    colName = GetDbColumnName(row["ColumnName"] as string, dbColumns);
                }
                else
                {
                    colName = row["ColumnName"] as string;
                }

                if (existsInDb)
                {
                    DataColumn col =
                        new DataColumn(row["ColumnName"] as string, typeof(string));
                    col.Caption = colName;
                    dt.Columns.Add(col);
                }
                else
                {
                    DataColumn col =
                       new DataColumn(row["ColumnName"] as string,
                       row["DataType"] as Type);
                    col.Caption = colName;
                    dt.Columns.Add(col);
                }
            }

            // Every row of the reader is loaded, so the result's size is bounded only by what was
            // stored.
            while (reader.Read())
            {
                object[] vals = new object[reader.FieldCount];
                reader.GetProviderSpecificValues(vals);
                for (int i = 0; i < vals.Length; ++i)
                {
                    if (vals[i] is DBNull)
                    {
                        // A stored text value NULL and a real null both end up as the string NULL.
                        vals[i] = "NULL";
                    }
                    else if (vals[i] is byte[])
                    {
                        // Bytes become uppercase hex with a 0x prefix: the bytes 1 and 255 become
                        // 0x01FF.
                        StringBuilder sb = new StringBuilder("0x");
                        foreach (byte b in (byte[])vals[i])
                        {
                            sb.AppendFormat("{0:X02}", b);
                        }

                        vals[i] = sb.ToString();
                    }
                    else if (vals[i] is bool)
                    {
                        // Bools are stored as 1 or 0.
                        vals[i] = ((bool)vals[i]) ? 1 : 0;
                    }
                }
                dt.Rows.Add(vals);
            }

            return dt;
        }

        /// <summary>
        /// Maps a DATA column name of the form id.n back to its source name: for 3.1, parts are 3
        /// and 1 and the result is columns[3].Name. A name that doesn't split into exactly two
        /// parts, such as SERVER_NAME, or whose first part isn't an int comes back unchanged. The
        /// index works because each DatabaseColumnName gets as its Id the count of dbColumns when
        /// it is added.
        /// </summary>
        static string GetDbColumnName(string name, IList<DatabaseColumnName> columns)
        {
            string[] parts = name.Split(".".ToCharArray());
            if (parts.Length != 2)
            {
                return name;
            }
            int id;

            try
            {
                id = int.Parse(parts[0]);
            }
            catch (Exception)
            {
                return name;
            }

            return columns[id].Name;
        }
        /// <summary>
        /// Only sets the flag. Fetch threads notice it at their next check, and it stays set until
        /// the next Fetch or Parse call.
        /// </summary>
        public void CancelCurrentFetchs()
        {
            cancelFetches = true;
        }

        /// <summary>
        /// Removes all scripts' data sets and messages of one fetch id.
        /// </summary>
        public void DeleteFetch(int id)
        {
            DeleteQuery dq = new DeleteQuery();
            dq.id = id;
            dq.script = null;

            storeQueue.EnqueuePriority(dq);
        }

        /// <summary>
        /// Removes only the data sets and messages of this script under the fetch id.
        /// </summary>
        public void DeleteFetch(int id, ScriptRecord script)
        {
            DeleteQuery dq = new DeleteQuery();
            dq.id = id;
            dq.script = script;

            storeQueue.EnqueuePriority(dq);
        }

        public void DeleteAll()
        {
            DeleteQuery dq = new DeleteQuery();
            // -1 means everything; fetch ids start at 1, so no real fetch id can match it.
            dq.id = -1;
            dq.script = null;

            storeQueue.EnqueuePriority(dq);
        }

        /// <summary>
        /// Both callers hold the fetchThreads lock, which also guards the List against fetch
        /// threads that remove themselves.
        /// </summary>
        private void CreateFetchThread()
        {
            Thread thread = new Thread(FetchThread)
            {
                IsBackground = true,
                Name = string.Format("Fetch Thread {0}", fetchThreadsCreated++)
            };
            fetchThreads.Add(thread);
            thread.Start(this);
        }

        /// <summary>
        /// Runs FetchEntry items until the thread is surplus or aborted. Each loop checks the
        /// wanted count, takes the next entry, records it in runningFetchThreads for the time it
        /// runs, and then removes it. Dispose's Thread.Abort ends here as a ThreadAbortException,
        /// which is swallowed.
        /// </summary>
        private void FetchThread(object data)
        {
            try
            {
                Engine engine = data as Engine;
                if (engine == null)
                {
                    return;
                }

                int curId = -1;
                while (true)
                {
                    lock (engine.fetchThreads)
                    {
                        // The check runs only between entries, so a thread never stops in the
                        // middle of a fetch because of FetchThreadCount.
                        if (engine.wantedFetchThreadCount < engine.fetchThreads.Count)
                        {
                            engine.fetchThreads.Remove(Thread.CurrentThread);
                            return;
                        }
                    }

                    try
                    {
                        KeyValuePair<int, FetchEntry> item = engine.fetchQueue.Dequeue();
                        curId = item.Key;
                        lock (engine.runningFetchThreads)
                        {
                            engine.runningFetchThreads.Add(curId, Thread.CurrentThread);
                        }
                        // A null value is a wake-up from FetchThreadCount and runs nothing.
                        if (item.Value != null)
                        {
                            item.Value.Execute(this);
                        }

                    }
                    finally
                    {
                        if (curId >= 0)
                        {
                            lock (engine.runningFetchThreads)
                            {
                                engine.runningFetchThreads.Remove(curId);
                            }
                            // Resetting to -1 keeps a later finally from removing the key again
                            // when Dequeue itself throws.
                            curId = -1;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Owns the SQLite connection for the engine's lifetime and applies each store item in
        /// queue order. Inserts share one running transaction that is committed after more than
        /// 16384 rows or before any branch that needs its own transaction; the finally below opens
        /// a new one afterwards. Column and result-set bookkeeping lives only in this thread's
        /// local maps.
        /// </summary>
        private void StoreThread(object data)
        {
            Engine engine = data as Engine;
            if (engine == null)
            {
                return;
            }

            int curId = -1;
            // allColNames maps a source column name to its DatabaseColumnName, and dbColumns lists
            // the same objects by Id.
            Dictionary<string, DatabaseColumnName> allColNames = new Dictionary<string, DatabaseColumnName>();
            List<DatabaseColumnName> dbColumns = new List<DatabaseColumnName>();

            // dataTables is keyed by the Guid a fetch thread gave the result set, which row blocks
            // carry; dataSets is keyed by DATA_SET_ID, which the SQLite rows carry.
            Dictionary<Guid, DataTableInfo> dataTables = new Dictionary<Guid, DataTableInfo>();
            Dictionary<long, DataTableInfo> dataSets = new Dictionary<long, DataTableInfo>();

            // Deletes any existing file at this path, so each engine starts with an empty store.
            SQLiteConnection storeConn = CreateStoreConnection(engine.storeFile);
            SQLiteTransaction transaction = storeConn.BeginTransaction(false);
            int rowsSinceCommit = 0;
            try
            {
                while (true)
                {
                    try
                    {
                        KeyValuePair<int, Query> item = engine.storeQueue.Dequeue();
                        curId = item.Key;
                        engine.currentStoreItemId = curId;

                        // Rows arrive in blocks of at most 64. Example: 257 full blocks make 16448
                        // rows, over 16384, so the commit happens when the next item arrives.
                        if (rowsSinceCommit > 16384)
                        {
                            transaction.Commit();
                            transaction.Dispose();

                            transaction = storeConn.BeginTransaction(false);
                            rowsSinceCommit = 0;
                        }

                        if (item.Value is AddDataTableQuery)
                        {
                            // The running transaction is closed first because InsertDataTableInfo
                            // opens its own transaction and AddDataColumns alters the DATA table.
                            transaction.Commit();
                            transaction.Dispose();

                            AddDataTableQuery adtq = (AddDataTableQuery)item.Value;
                            DataTableInfo info = adtq.dsInfo;

                            // Insert into datasets and get id
                            long dataSetId = InsertDataTableInfo(storeConn, info);
                            info.dataSetId = dataSetId;
                            // The Guid is new for every result set, so Add does not meet a
                            // duplicate key.
                            dataTables.Add(adtq.id, info);
                            dataSets.Add(dataSetId, adtq.dsInfo);

                            // Without a schema table columnNames stays null.
                            if (adtq.dataTable != null)
                            {
                                AddDataColumns(storeConn, adtq.dataTable, info, allColNames, dbColumns);
                            }
                        }
                        else if (item.Value is AddDataRowsQuery)
                        {
                            AddDataRowsQuery adrq = (AddDataRowsQuery)item.Value;
                            // Rows for a Guid that is not in dataTables, such as one removed by a
                            // delete, are dropped without notice.
                            if (dataTables.ContainsKey(adrq.id))
                            {
                                DataTableInfo info = dataTables[adrq.id];
                                // Rows are counted before the insert, so a failed block still
                                // counts toward the next commit.
                                rowsSinceCommit += adrq.data.Count;
                                try
                                {
                                    InsertDataRows(storeConn, transaction, info, adrq.data, xmlLimit, dataLimit);
                                }
                                catch (SQLiteException exc)
                                {
                                    // SQLite caps the number of bound parameters in one statement,
                                    // and the insert binds one per column plus @ID. A very wide
                                    // result set therefore stores one error message instead of its
                                    // rows.
                                    if (exc.Message.Contains("too many SQL variables"))
                                    {
                                        InsertMessageRow(storeConn, transaction, info.fetchId, info.db, info.script, "error", Strings.TooManyColumns());
                                        ++rowsSinceCommit;
                                    }
                                    else if (!engine.outOfSpaceReported)
                                    {
                                        // Before an out-of-space report this rethrows out of the
                                        // store loop, which ends the store thread once its finally
                                        // blocks have run.
                                        throw;
                                    }
                                }
                            }
                        }
                        else if (item.Value is ScriptFetchedQuery)
                        {
                            ScriptFetchedQuery sfq = (ScriptFetchedQuery)item.Value;
                            // The FetchedScript event is raised here, on the store thread.
                            engine.OnFetchedScript(sfq.fetchId, sfq.db, sfq.script, sfq.result);
                        }
                        else if (item.Value is GetDataSetInfoQuery)
                        {
                            // This request type does not look at retrieveCancelled, so once
                            // dequeued its answer is always raised.
                            transaction.Commit();
                            transaction.Dispose();

                            // Get list of result set info
                            GetDataSetInfoQuery cq = (GetDataSetInfoQuery)item.Value;
                            engine.OnDataSetInfoRetrived(GetDataSetInfo(storeConn, cq.id, cq.script));
                        }
                        else if (item.Value is GetDatasetQuery)
                        {
                            transaction.Commit();
                            transaction.Dispose();

                            // Get data from tables and return
                            GetDatasetQuery cq = (GetDatasetQuery)item.Value;
                            // retrieveCancelled is checked both before and after the read, so a cancel that
                            // arrives while GetDataSet runs still suppresses the event.
                            if (engine.retrieveCancelled == false)
                            {
                                try
                                {
                                    DataTable ret = GetDataSet(storeConn, dataSets, dbColumns, cq.id, cq.script, cq.dbs, cq.batchNo, cq.dataSetNo);
                                    if (engine.retrieveCancelled == false)
                                    {
                                        if (ret != null)
                                        {
                                            engine.OnDataSetRetrived(ret);
                                        }
                                        else
                                        {
                                            engine.OnDataSetRetrived(null);
                                        }
                                    }
                                }
                                catch (OutOfMemoryException oe)
                                {
                                    engine.OnResultsOutOfMemError(oe.Message);
                                    engine.OnDataSetRetrived(null);
                                    GC.Collect();
                                }
                            }
                        }
                        else if (item.Value is AddMessageQuery)
                        {
                            AddMessageQuery amq = (AddMessageQuery)item.Value;
                            InsertMessageRow(storeConn, transaction, amq.fetchId, amq.db, amq.script, amq.type, amq.message);
                            ++rowsSinceCommit;
                        }
                        else if (item.Value is GetMessagesQuery)
                        {
                            transaction.Commit();
                            transaction.Dispose();

                            GetMessagesQuery gmq = (GetMessagesQuery)item.Value;
                            if (engine.retrieveCancelled == false)
                            {
                                DataTable dt = GetMessages(storeConn, gmq.id, gmq.script, gmq.dbs);
                                if (engine.retrieveCancelled == false)
                                {
                                    // An empty message table is reported as null, the same as no
                                    // selection.
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        engine.OnMessagesRetrived(dt);
                                    }
                                    else
                                    {
                                        engine.OnMessagesRetrived(null);
                                    }
                                }
                            }
                        }
                        else if (item.Value is DeleteQuery)
                        {
                            transaction.Commit();
                            transaction.Dispose();

                            DeleteQuery dq = (DeleteQuery)item.Value;
                            if (dq.id == -1)
                            {
                                // Only the stored rows and the two result-set maps are reset;
                                // allColNames, dbColumns and the columns already added to DATA
                                // stay, so later ids keep counting from where they were.
                                Delete(storeConn);
                                dataSets.Clear();
                                dataTables.Clear();
                            }
                            else
                            {
                                // The returned DATA_SET_IDs are used to remove the same result
                                // sets from both in-memory maps.
                                IList<int> ids = Delete(storeConn, dq.id, dq.script);

                                foreach (int id in ids)
                                {
                                    DataTableInfo dti = dataSets[id];
                                    dataSets.Remove(id);
                                    dataTables.Remove(dti.id);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // A branch above that committed and disposed the running transaction
                        // leaves the connection with no transaction open. A new one is begun here
                        // so later inserts again share one transaction, and the row counter
                        // restarts.
                        if (storeConn.AutoCommit)
                        {
                            transaction = storeConn.BeginTransaction(false);
                            rowsSinceCommit = 0;
                        }

                        if (curId >= 0)
                        {
                            engine.currentStoreItemId = -1;
                            curId = -1;
                        }
                        engine.retrieveCancelled = false;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                // An abort reaches this finally too, so rows inserted so far are committed before
                // the connection closes.
                transaction.Commit();
                transaction.Dispose();

                if (storeConn.State != ConnectionState.Closed && storeConn.State != ConnectionState.Broken)
                {
                    storeConn.Close();
                }
                storeConn.Dispose();
            }
        }

        /// <summary>
        /// Empties all three tables in one transaction, then runs VACUUM outside it, since SQLite
        /// does not allow VACUUM inside a transaction.
        /// </summary>
        private static void Delete(SQLiteConnection storeConn)
        {
            SQLiteTransaction transaction;
            
            using (transaction = storeConn.BeginTransaction(false))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(storeConn))
                {
                    cmd.Transaction = transaction;
                    cmd.CommandText = @"DELETE FROM DATA;
DELETE FROM DATA_SET;
DELETE FROM MESSAGES;";
                    cmd.ExecuteNonQuery();
                }

                transaction.Commit();
            }

            using (SQLiteCommand cmd = new SQLiteCommand(@"VACUUM;", storeConn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Collects the DATA_SET_IDs for the fetch id (and script name when given) and deletes the
        /// matching messages. It then deletes each listed data set with its DATA rows and compacts
        /// the file. A null script covers every script of that fetch. The ids are returned so the
        /// store thread can clean its maps.
        /// </summary>
        private static IList<int> Delete(SQLiteConnection storeConn, int id, ScriptRecord script)
        {
            List<int> dataSetIds = new List<int>();
            SQLiteTransaction transaction;
            
            using (transaction = storeConn.BeginTransaction(false))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(storeConn))
                {
                    cmd.Transaction = transaction;
                    if (script == null)
                    {
                        cmd.CommandText = @"SELECT [DATA_SET_ID] FROM DATA_SET WHERE [FETCH_ID] = @fetch;
DELETE FROM MESSAGES WHERE [FETCH_ID] = @fetch;";
                    }
                    else
                    {
                        cmd.CommandText = @"SELECT [DATA_SET_ID] FROM DATA_SET WHERE ([FETCH_ID] = @fetch AND [SCRIPT_NAME] = @script);
DELETE FROM MESSAGES WHERE [FETCH_ID] = @fetch AND [SCRIPT_NAME] = @script;";
                        cmd.Parameters.Add("@script", DbType.String).Value = script.FullName;
                    }

                    cmd.Parameters.Add("@fetch", DbType.Int32).Value = id;

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dataSetIds.Add(reader.GetInt32(0));
                        }
                    }
                }

                // One command is reused for every id; both statements run per id so a DATA_SET row
                // and its DATA rows go together.
                using (SQLiteCommand cmd = new SQLiteCommand(@"DELETE FROM DATA_SET WHERE [DATA_SET_ID] = @id;
DELETE FROM DATA WHERE [DATA_SET_ID] = @id;", storeConn))
                {
                    cmd.Transaction = transaction;
                    foreach (int dataSetId in dataSetIds)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@id", DbType.Int32).Value = dataSetId;
                        cmd.ExecuteNonQuery();
                    }
                }

                transaction.Commit();
            }

            // VACUUM runs after the commit for the same reason as in the other Delete overload.
            using (SQLiteCommand cmd = new SQLiteCommand(@"VACUUM;", storeConn))
            {
                cmd.ExecuteNonQuery();
            }

            return dataSetIds;
        }

        /// <summary>
        /// Uses the caller's transaction, so messages are batched with row inserts; later reads
        /// sort messages by ROWID, which follows insertion order.
        /// </summary>
        private static void InsertMessageRow(SQLiteConnection storeConn, SQLiteTransaction transaction, int fetchId, Database db, ScriptRecord script, string type, string message)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(storeConn))
            {
                cmd.Transaction = transaction;
                cmd.CommandText = @"INSERT INTO MESSAGES ([DATABASE_NAME], [SERVER_NAME], [SCRIPT_NAME], [FETCH_ID], [TYPE], [MESSAGE]) VALUES(@db,@server,@script,@fetch,@type,@msg);";

                cmd.Parameters.Add("@db", DbType.String).Value = db.Name;
                cmd.Parameters.Add("@server", DbType.String).Value = db.Server;
                cmd.Parameters.Add("@script", DbType.String).Value = script.FullName;
                cmd.Parameters.Add("@fetch", DbType.Int32).Value = fetchId;
                cmd.Parameters.Add("@type", DbType.String).Value = type;
                cmd.Parameters.Add("@msg", DbType.String).Value = message;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists the distinct (batch, result set) pairs stored for one script of one fetch over all
        /// databases, ordered by batch then result set. Example: database A stored (0,0) and (0,1)
        /// and database B stored (0,0); the result is (0,0), (0,1). No transaction is opened; the
        /// store thread commits its own just before calling.
        /// </summary>
        private static IList<ResultSetInfo> GetDataSetInfo(SQLiteConnection storeConn, int fetchId, ScriptRecord script)
        {
            SQLiteDataReader reader = null;
            try
            {
                //Get list of result sets
                using (SQLiteCommand cmd = new SQLiteCommand(storeConn))
                {
                    cmd.CommandText = @"SELECT DISTINCT [BATCH_NO], [DATA_SET_NO] FROM DATA_SET WHERE FETCH_ID = @fetch AND SCRIPT_NAME = @script ORDER BY BATCH_NO ASC, DATA_SET_NO ASC;";
                    cmd.Parameters.Add("@fetch", DbType.Int32).Value = fetchId;
                    cmd.Parameters.Add("@script", DbType.String).Value = script.FullName;
                    reader = cmd.ExecuteReader();
                }

                List<ResultSetInfo> dataSets = new List<ResultSetInfo>();
                while (reader.Read())
                {
                    ResultSetInfo info = new ResultSetInfo();
                    info.fetchId = fetchId;
                    info.script = script;
                    info.batchNo = reader.GetInt32(0);
                    info.dataSetNo = reader.GetInt32(1);

                    dataSets.Add(info);
                }

                return dataSets;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts one block of rows for one result set, converting SqlTypes values into plain
        /// values SQLite can bind and cutting long strings, chars, binaries and XML. An empty block
        /// does nothing.
        /// </summary>
        private static void InsertDataRows(SQLiteConnection storeConn, SQLiteTransaction transaction, DataTableInfo info, IList<object[]> vals, int xmlLimit, int dataLimit)
        {
            if (vals.Count < 1)
            {
                return;
            }

            // The statement text is built once per result set and cached on info. Example: columns
            // 0.0, 1.0 and 0.1 give INSERT INTO DATA ([DATA_SET_ID],[0.0],[1.0],[0.1])
            // VALUES(@ID,@p0,@p1,@p2);
            if (info.insertCommand == null)
            {
                StringBuilder insert = new StringBuilder("INSERT INTO DATA ([DATA_SET_ID]");
                StringBuilder inputs = new StringBuilder(") VALUES(@ID");
                int i = 0;
                foreach (string col in info.columnNames)
                {
                    insert.Append(string.Format(",[{0}]", col));
                    inputs.Append(",@p" + i);
                    ++i;
                }
                info.insertCommand = insert.Append(inputs.ToString()).Append(");").ToString();
            }

            using (SQLiteCommand cmd = new SQLiteCommand(storeConn))
            {
                cmd.Transaction = transaction;
                cmd.CommandText = info.insertCommand;
                // One parameter per column is created once and its value is reassigned for every
                // row.
                SQLiteParameter[] sqlParms = new SQLiteParameter[info.columnNames.Count];
                for (int i = 0; i < sqlParms.Length; ++i)
                {
                    sqlParms[i] = new SQLiteParameter("@p" + i);
                    cmd.Parameters.Add(sqlParms[i]);
                }
                
                foreach (object[] data in vals)
                {
                    cmd.Parameters.AddWithValue("@ID", info.dataSetId);
                    for (int i = 0; i < info.columnNames.Count; ++i)
                    {
                        object value = data[i];
                        // Any SqlTypes null becomes null, which binds as SQL NULL.
                        if (value is INullable && ((INullable)value).IsNull)
                        {
                            value = null;
                        }
                        else if (value is SqlBinary)
                        {
                            byte[] bytes = ((SqlBinary)value).Value;
                            // Example: 70000 bytes with dataLimit 65535 keep the first 65535
                            // bytes.
                            if (bytes.Length > dataLimit)
                            {
                                Array.Resize(ref bytes, dataLimit);
                            }
                            value = bytes;
                        }
                        else if (value is SqlXml)
                        {
                            string xml = ((SqlXml)value).Value;
                            // XML has its own limit, xmlLimit, counted in characters.
                            if (xml.Length > xmlLimit)
                            {
                                xml = xml.Substring(0, xmlLimit);
                            }
                            value = xml;
                        }
                        else if (value is SqlBoolean)
                        {
                            // The remaining Sql* wrappers are unwrapped to their CLR values; any
                            // type not listed, such as a byte array read as a stream, is bound as
                            // it is.
                            value = ((SqlBoolean)value).Value;
                        }
                        else if (value is SqlByte)
                        {
                            value = ((SqlByte)value).Value;
                        }
                        else if (value is SqlDateTime)
                        {
                            value = ((SqlDateTime)value).Value;
                        }
                        else if (value is SqlDouble)
                        {
                            value = ((SqlDouble)value).Value;
                        }
                        else if (value is SqlGuid)
                        {
                            value = ((SqlGuid)value).Value;
                        }
                        else if (value is SqlInt16)
                        {
                            value = ((SqlInt16)value).Value;
                        }
                        else if (value is SqlInt32)
                        {
                            value = ((SqlInt32)value).Value;
                        }
                        else if (value is SqlInt64)
                        {
                            value = ((SqlInt64)value).Value;
                        }
                        else if (value is SqlSingle)
                        {
                            value = ((SqlSingle)value).Value;
                        }
                        else if (value is SqlString)
                        {
                            string strVal = ((SqlString)value).Value;
                            if (strVal.Length > dataLimit)
                            {
                                strVal = strVal.Substring(0, dataLimit);
                            }
                            value = strVal;
                        }
                        else if (value is SqlChars)
                        {
                            char[] charVal =((SqlChars)value).Value;
                            if (charVal.Length > dataLimit)
                            {
                                Array.Resize(ref charVal, dataLimit);
                            }
                            value = charVal;
                        }

                        // Resetting the type lets it follow this row's value instead of keeping a
                        // type set by the previous row.
                        sqlParms[i].ResetDbType();
                        sqlParms[i].Value = value;
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts the DATA_SET row for one result set in its own transaction and returns its
        /// DATA_SET_ID. last_insert_rowid runs on the same connection inside the same transaction,
        /// and an INTEGER PRIMARY KEY column is the rowid, so the value is the new DATA_SET_ID.
        /// </summary>
        private static long InsertDataTableInfo(SQLiteConnection storeConn, DataTableInfo info)
        {
            SQLiteTransaction transaction;
            long id;

            using (transaction = storeConn.BeginTransaction(false))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(storeConn))
                {
                    cmd.Transaction = transaction;
                    cmd.CommandText = @"INSERT INTO DATA_SET ([DATA_SET_NO], [BATCH_NO], [DATABASE_NAME], [SERVER_NAME], [SCRIPT_NAME], [FETCH_ID]) VALUES(@data,@batch,@db,@server,@script,@fetch);";

                    cmd.Parameters.Add("@data", DbType.Int32).Value = info.dataSetNo;
                    cmd.Parameters.Add("@batch", DbType.Int32).Value = info.batchNo;
                    cmd.Parameters.Add("@db", DbType.String).Value = info.db.Name;
                    cmd.Parameters.Add("@server", DbType.String).Value = info.db.Server;
                    cmd.Parameters.Add("@script", DbType.String).Value = info.script.FullName;
                    cmd.Parameters.Add("@fetch", DbType.Int32).Value = info.fetchId;

                    cmd.ExecuteNonQuery();
                }

                using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT last_insert_rowid()", storeConn))
                {
                    cmd.Transaction = transaction;
                    id = (Int64)cmd.ExecuteScalar();
                }

                transaction.Commit();
            }

            return id;
        }

        /// <summary>
        /// Maps each row of a schema table (one row per result column) to a DATA column id of the
        /// form id.n and stores them in order in info.columnNames. A new source name gets the next
        /// Id and a DATA column Id.0. A name repeated within one result set takes Id.1, Id.2 and so
        /// on, and missing DATA columns are added at the end. Example: columns a, b, a with nothing
        /// known yet give 0.0, 1.0, 0.1, and 0.1 is then added because a's Size is 1.
        /// </summary>
        private void AddDataColumns(SQLiteConnection storeConnection, DataTable dataTable, DataTableInfo info, IDictionary<string, DatabaseColumnName> allColNames, ICollection<DatabaseColumnName> dbColumns)
        {
            var dupCols = new Dictionary<DatabaseColumnName, int>();
            info.columnNames = new List<string>();
            using (SQLiteCommand cmd = new SQLiteCommand(storeConnection))
            {

                foreach (DataRow row in dataTable.Rows)
                {
                    string colName = row["ColumnName"] as string;
                    // An unnamed column becomes the empty string, so all unnamed columns share one
                    // Id.
                    if (colName == null)
                    {
                        colName = string.Empty;
                    }

                    DatabaseColumnName dbColName;
                    if (!allColNames.ContainsKey(colName))
                    {
                        try
                        {
                            dbColName = new DatabaseColumnName(colName, dbColumns.Count);
                            // The new column has no declared type, so SQLite stores each value
                            // with its own type.
                            cmd.CommandText = string.Format("ALTER TABLE DATA ADD COLUMN [{0}.0];", dbColName.Id);
                            cmd.ExecuteNonQuery();
                            // The maps are updated only after the ALTER succeeds, so Id stays
                            // equal to the position in dbColumns.
                            dbColumns.Add(dbColName);
                            allColNames.Add(colName, dbColName);
                        }
                        catch (SQLiteException ex)
                        {
                            // Any failure of ALTER TABLE is reported as out of space and sets outOfSpaceReported,
                            // and columnNames keeps only the columns added so far.
                            OnOutOfSpaceError(ex.Message);
                            return;
                        }
                    }
                    else
                    {
                        dbColName = allColNames[colName];
                    }

                    if (dupCols.ContainsKey(dbColName))
                    {
                        ++dupCols[dbColName];
                    }
                    else
                    {
                        dupCols.Add(dbColName, 1);
                    }

                    // dupCols counts how often this result set has used the name so far, so the
                    // first use gets .0 and the second .1.
                    string colId = string.Format("{0}.{1}", dbColName.Id, dupCols[dbColName] - 1);

                    info.columnNames.Add(colId);
                }

                foreach (KeyValuePair<DatabaseColumnName, int> pair in dupCols)
                {
                    // Size is the number of DATA columns that exist for this name. It only grows
                    // and is shared by all result sets, so a column like 0.1 is added once and
                    // reused later.
                    while (pair.Key.Size < pair.Value)
                    {
                        cmd.CommandText = string.Format("ALTER TABLE DATA ADD COLUMN [{0}.{1}];", pair.Key.Id, pair.Key.Size);
                        cmd.ExecuteNonQuery();
                        pair.Key.Size = pair.Key.Size + 1;
                    }
                }
            }
        }

        private static SQLiteConnection CreateStoreConnection(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));

            if (File.Exists(file))
            {
                File.Delete(file);
            }

            SQLiteConnection.CreateFile(file);

            SQLiteConnectionStringBuilder connBuilder = new SQLiteConnectionStringBuilder();
            connBuilder.DataSource = file;
            SQLiteConnection storeConn = new SQLiteConnection(connBuilder.ConnectionString);
            storeConn.Open();

            using (SQLiteCommand cmd = new SQLiteCommand(@"PRAGMA auto_vacuum = full;
PRAGMA synchronous = OFF;
PRAGMA locking_mode = EXCLUSIVE;", storeConn))
            {
                cmd.ExecuteNonQuery();
            }

            string createTable = @"CREATE TABLE DATA_SET ([DATA_SET_ID] INTEGER PRIMARY KEY, [DATA_SET_NO] INTEGER, [BATCH_NO] INTEGER, [DATABASE_NAME] TEXT, [SERVER_NAME] TEXT, [SCRIPT_NAME] TEXT, [FETCH_ID] INTEGER);
CREATE TABLE DATA ([DATA_SET_ID] INTEGER);
CREATE TABLE MESSAGES ([DATABASE_NAME] TEXT, [SERVER_NAME] TEXT, [SCRIPT_NAME] TEXT, [FETCH_ID] INTEGER, [TYPE] TEXT, [MESSAGE] TEXT)";
            using (SQLiteCommand cmd = new SQLiteCommand(createTable, storeConn))
            {
                cmd.ExecuteNonQuery();
            }
            // return the connection left open as caller still using it.
            return storeConn;
        }

        /// <summary>
        /// Aborts every fetch thread and the store thread, then waits up to 15000 ms for the store
        /// thread so its finally can commit and close before the file is deleted. Fetch threads are
        /// not waited for, and a failed delete is ignored.
        /// </summary>
        public void Dispose()
        {
            foreach (Thread thread in fetchThreads)
            {
                thread.Abort();
            }
            storeThread.Abort();

            storeThread.Join(15000);
            try
            {
                File.Delete(storeFile);
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        /// <summary>
        /// Unlike the other handlers this one gets no sender, only the lists about to be queued.
        /// </summary>
        public delegate void BeforeFetchHandler(IList<ScriptRecord> scripts, IList<Database> databases);

        public delegate void DataSetInfoRetrivedHandler(object sender, IList<ResultSetInfo> e);

        public delegate void DataTableRetrivedHandler(object sender, DataTable e);

        public delegate void EngineErrorHandler(object sender, string message);

        public delegate void FetchingScriptsHandler(object sender, FetchingEventArgs e);

        public delegate void ScriptFetchedHandler(object sender, FetchedEventArgs e);

        /// <summary>
        /// Common base of both queue payloads; it has no members.
        /// </summary>
        private class QueueItem
        {
        }

        /// <summary>
        /// Runs one script list against one database on a fetch thread and turns everything it
        /// reads into Query objects on the store queue. Its private fields carry the state of the
        /// script in progress (current script, current result-set Guid, whether a message was
        /// written) between its methods. An entry is executed by one fetch thread only.
        /// </summary>
        private class FetchEntry : QueueItem
        {
            public Database db;
            public int fetchId;
            public IList<ScriptRecord> scripts;
            private BlockingQueue<Query> backlog;
            private ScriptRecord curScript;
            /// <summary>
            /// Guid of the result set being read; row blocks and the AddDataTableQuery carry it so
            /// the store thread can match them. A new one is made for each script and after each
            /// result set.
            /// </summary>
            private Guid parentId = Guid.Empty;
            public bool parseOnly;
            /// <summary>
            /// True once any message or error has been queued for the current script; if still
            /// false at completion, the success line is written.
            /// </summary>
            private bool printed;
            /// <summary>
            /// Rows per AddDataRowsQuery: 150 rows go out as blocks of 64, 64 and 22.
            /// </summary>
            private readonly int rowIter = 64;

            /// <summary>
            /// Opens the connection, sets TEXTSIZE (and PARSEONLY for Parse), then runs each script
            /// in order. After a cancel or a stopping error every remaining script is reported
            /// Cancelled. A SqlException or InvalidOperationException that escapes reports an error
            /// for every script not yet completed.
            /// </summary>
            public void Execute(Engine engine)
            {
                backlog = engine.storeQueue;
                try
                {
                    using (SqlConnection conn = new SqlConnection(db.ConnectionString))
                    {
                        conn.Open();

                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = conn;
                            if (parseOnly)
                            {
                                cmd.CommandText = string.Format(@"SET PARSEONLY ON;
SET TEXTSIZE {0};", engine.dataLimit);
                            }
                            else
                            {
                                // TEXTSIZE caps how much of large text and binary values the
                                // server returns, matching dataLimit.
                                cmd.CommandText = string.Format(@"SET TEXTSIZE {0};", engine.dataLimit);
                            }
                            cmd.ExecuteScalar();
                        }

                        // The handler is attached after the setup command, so messages from that
                        // command are not recorded.
                        conn.InfoMessage += OnInfoMessage;
                        
                        foreach (ScriptRecord script in scripts)
                        {
                            // When cancelFetches is already set the script is not run and counts
                            // as Cancelled.
                            FetchResult result = FetchResult.Cancelled;
                            if (engine.cancelFetches == false)
                            {
                                result = ExecuteBatchNonQuery(conn, script, engine.cmdTimeout, engine.ErrorMode, engine);
                            }
                            if (result == FetchResult.Cancelled ||
                                (result == FetchResult.Error &&
                                ( engine.ErrorMode == ErrorMode.StopExecutingOnErringDatabase
                                || engine.ErrorMode == ErrorMode.StopExecutingOnAllDatabases)))
                            {

                                // curScript is the script that just completed, so marking starts
                                // after it. Example: cancel noticed before the second script with
                                // the first done: i = 1, and the second and later scripts are
                                // reported Cancelled. If no script ran yet, curScript is null and
                                // all are marked.
                                int i = 0;
                                if (curScript != null)
                                {
                                    i = scripts.IndexOf(curScript) + 1;
                                }

                                for (int j = i; j < scripts.Count; ++j)
                                {
                                    curScript = scripts[j];
                                    OnFetchedScript(FetchResult.Cancelled);
                                }

                                // Setting the shared flag stops other databases at their next
                                // check, and entries still queued then report all their scripts
                                // Cancelled.
                                if (engine.ErrorMode == ErrorMode.StopExecutingOnAllDatabases)
                                {
                                    engine.CancelCurrentFetchs();
                                }

                                return;
                            }
                        }
                    }
                }
                catch (SqlException sqle)
                {
                    // A failure at Open or during setup leaves curScript null, so every script
                    // gets the error and an Error completion.
                    int i = 0;
                    if (curScript != null)
                    {
                        i = scripts.IndexOf(curScript) + 1;
                    }

                    for (int j = i; j < scripts.Count; ++j)
                    {
                        curScript = scripts[j];
                        parentId = Guid.NewGuid();

                        string msg = string.Format("Msg {0}, Level {1}, State {2}, Line {3}\r\n{4}", sqle.Number, sqle.Class, sqle.State, sqle.LineNumber, sqle.Message);
                        OnFetchError(msg);
                        OnFetchedScript(FetchResult.Error);
                    }
                    if (engine.ErrorMode == ErrorMode.StopExecutingOnAllDatabases)
                    {
                        engine.CancelCurrentFetchs();
                    }
                }
                catch (InvalidOperationException ioe)
                {
                    int i = 0;
                    if (curScript != null)
                    {
                        i = scripts.IndexOf(curScript) + 1;
                    }

                    for (int j = i; j < scripts.Count; ++j)
                    {
                        curScript = scripts[j];
                        parentId = Guid.NewGuid();

                        string msg = string.Format("Error: {0}", ioe.Message);
                        OnFetchError(msg);
                        OnFetchedScript(FetchResult.Error);
                    }
                    if (engine.ErrorMode == ErrorMode.StopExecutingOnAllDatabases)
                    {
                        engine.CancelCurrentFetchs();
                    }
                }
            }

            /// <summary>
            /// Runs one script batch by batch, storing up to 100 column-bearing result sets (no cap
            /// for parse-only) and messages, and returns Success, Error or Cancelled. The finally
            /// always queues the script's completion. Example: a script returning 150 result sets
            /// stores 100, adds the too-many-results message and returns Error.
            /// </summary>
            private FetchResult ExecuteBatchNonQuery(SqlConnection conn, ScriptRecord script, int timeout, ErrorMode eMode, Engine engine)
            {
                int batchNo = 0;
                ScriptBatchSplitter batches = new ScriptBatchSplitter(script.Text);
                parentId = Guid.NewGuid();
                curScript = script;
                FetchResult ret = FetchResult.Success;
                int resultRead = 0;
                bool tooManyReturns = false;
                try
                {
                    // batchNo counts only non-empty batches, including ones that failed under
                    // ContinueExecuting.
                    while (batches.MoveNext() && ret != FetchResult.Cancelled)
                    {
                        if (engine.cancelFetches)
                        {
                            ret = FetchResult.Cancelled;
                            break;
                        }

                        // Empty batches are skipped and do not advance batchNo.
                        if (!string.IsNullOrEmpty(batches.Current))
                        {
                            int resultNo = 0;
                            try
                            {
                                // A closed or broken connection ends the script with Error under
                                // every error mode.
                                if (conn.State == ConnectionState.Closed || conn.State == ConnectionState.Broken)
                                {
                                    OnFetchError(Strings.ConnectionLost());
                                    ret = FetchResult.Error;
                                    break;
                                }

                                using (SqlCommand cmd = new SqlCommand())
                                {
                                    // Each completed statement records a (N row(s) affected)
                                    // message.
                                    cmd.StatementCompleted +=  OnStatementCompleted;
                                    cmd.Connection = conn;
                                    cmd.CommandText = batches.Current;
                                    cmd.CommandTimeout = timeout;
                                    // The command runs asynchronously and is polled every 100 ms,
                                    // so a cancel request through cancelFetches is noticed while the server
                                    // is still running the batch.
                                    IAsyncResult iar = cmd.BeginExecuteReader();

                                    while (!iar.IsCompleted && !engine.cancelFetches)
                                    {
                                        // Wait for async execute to complete or abort pressed
                                        iar.AsyncWaitHandle.WaitOne(100, false);
                                    }

                                    // If cancelling throws a SqlException the loop is left without
                                    // changing ret.
                                    if (engine.cancelFetches)
                                    {
                                        // Cancel batch execution after current statment completes and ingore.
                                        try
                                        {
                                            cmd.Cancel();
                                            ret = FetchResult.Cancelled;
                                            cmd.EndExecuteReader(iar).Dispose();
                                            break;
                                        }
                                        catch (SqlException)
                                        {
                                            break;
                                        }
                                    }

                                    using (SqlDataReader reader = cmd.EndExecuteReader(iar))
                                    {

                                        // Every result set, with or without columns, advances
                                        // resultNo, so stored data set numbers can skip values.
                                        do
                                        {
                                            if (engine.cancelFetches)
                                            {
                                                ret = FetchResult.Cancelled;
                                                break;
                                            }

                                            // Insert results if they have columns
                                            if (reader.FieldCount > 0)
                                            {
                                                // resultRead counts across all batches of the
                                                // script, and only its value 100 sets
                                                // tooManyReturns, once.
                                                if (resultRead < 100 || parseOnly)
                                                {
                                                    // Add into result table
                                                    OnDataSetRetrived(batchNo, resultNo, reader.GetSchemaTable());
                                                    OnDataSetRowRetrived(reader, parentId);
                                                }
                                                else if (resultRead == 100 && !parseOnly)
                                                {
                                                    tooManyReturns = true;
                                                }
                                                ++resultRead;
                                            }

                                            ++resultNo;
                                            parentId = Guid.NewGuid();
                                        }
                                        while (reader.NextResult());
                                    }
                                }
                            }
                            catch (SqlException sq)
                            {
                                string msg = string.Format("Msg {0}, Level {1}, State {2}, Line {3}\r\n{4}", sq.Number, sq.Class, sq.State, sq.LineNumber, sq.Message);
                                OnFetchError(msg);
                                ret = FetchResult.Error;
                                // Outside ContinueExecuting, the first failing batch ends the
                                // script and the remaining batches do not run.
                                if (eMode != ErrorMode.ContinueExecuting)
                                {
                                    break;
                                }

                            }
                            catch (Exception e)
                            {
                                OnFetchError(e.Message);
                                ret = FetchResult.Error;
                                if (eMode != ErrorMode.ContinueExecuting)
                                {
                                    break;
                                }
                            }

                            ++batchNo;
                        }
                    }
                }
                catch (ScriptBatchSplittingException exBatch)
                {
                    // A splitting failure ends the script with Error.
                    OnFetchError(exBatch.Message);
                    ret = FetchResult.Error;
                }
                finally
                {
                    if (tooManyReturns)
                    {
                        // This overrides the result even when it was Success or Cancelled.
                        OnFetchError(Strings.TooManyResultSets());
                        ret = FetchResult.Error;
                    }

                    OnFetchedScript(ret);
                }

                return ret;
            }

            private void OnStatementCompleted(object sender, StatementCompletedEventArgs e)
            {
                OnFetchMessage(string.Format("({0} row(s) affected)", e.RecordCount));
            }

            /// <summary>
            /// Writes the cancel note and, if nothing was written for this script yet, the success
            /// line, then clears printed for the next script and queues the completion for
            /// curScript. The cancel note itself sets printed, so a cancelled script never also
            /// gets the success line.
            /// </summary>
            private void OnFetchedScript(FetchResult ret)
            {
                if (ret == FetchResult.Cancelled)
                {
                    OnFetchMessage("Query was cancelled");
                }

                if (printed == false)
                {
                    OnFetchMessage("Command(s) completed successfully.");
                }
                printed = false;

                ScriptFetchedQuery sfq = new ScriptFetchedQuery();
                sfq.script = curScript;
                sfq.db = db;
                sfq.fetchId = fetchId;
                sfq.result = ret;

                backlog.Enqueue(sfq);
            }

            private void OnDataSetRetrived(int batchNo, int dataSetNo, DataTable dataTable)
            {
                AddDataTableQuery adtq = new AddDataTableQuery();
                adtq.dsInfo = new DataTableInfo();
                // The same Guid goes on the query and the info so row blocks and later deletes
                // find this result set.
                adtq.id = adtq.dsInfo.id = parentId;
                adtq.dsInfo.dataSetNo = dataSetNo;
                adtq.dsInfo.fetchId = fetchId;
                adtq.dsInfo.db = db;
                adtq.dsInfo.batchNo = batchNo;
                adtq.dsInfo.script = curScript;
                adtq.dataTable = dataTable;

                backlog.Enqueue(adtq);
            }

            private void OnFetchError(string msg)
            {
                printed = true;
                AddMessageQuery amq = new AddMessageQuery();
                amq.message = msg;
                amq.type = "error";
                amq.db = db;
                amq.script = curScript;
                amq.fetchId = fetchId;

                backlog.Enqueue(amq);
            }

            /// <summary>
            /// Streams the reader's rows to the store queue in blocks of rowIter, all tagged with
            /// the given Guid. A result set with no rows queues no block, though its schema was
            /// already queued.
            /// </summary>
            private void OnDataSetRowRetrived(SqlDataReader reader, Guid parentId)
            {
                AddDataRowsQuery adrq = null;
                int dataRows = 0;
                bool[] readAsStream = null;
                while (reader.Read())
                {
                    if (dataRows == 0)
                    {
                        // dataRows returns to 0 after every full block, so the stream flags are
                        // computed again at the start of each block.
                        readAsStream = GetReadAsStream(reader);
                    }

                    if (adrq == null)
                    {
                        adrq = new AddDataRowsQuery();
                    }

                    object[] vals = new object[reader.FieldCount];
                    GetColValues(reader, vals, readAsStream);

                    adrq.id = parentId;
                    adrq.data.Add(vals);

                    ++dataRows;

                    if (dataRows >= rowIter)
                    {
                        backlog.Enqueue(adrq);
                        dataRows = 0;
                        adrq = null;
                    }
                }

                if (adrq != null)
                {
                    backlog.Enqueue(adrq);
                }
            }

            /// <summary>
            /// A column is read as raw bytes when the reader reports no provider-specific type for
            /// it.
            /// </summary>
            private static bool[] GetReadAsStream(DbDataReader reader)
            {
                bool[] readAsStream = new bool[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; ++i)
                {
                    readAsStream[i] = reader.GetProviderSpecificFieldType(i) == null;
                }
                return readAsStream;
            }

            /// <summary>
            /// Stream columns give a byte array or null; all others give SqlTypes values, which
            /// InsertDataRows unwraps.
            /// </summary>
            private static void GetColValues(SqlDataReader reader, object[] vals, bool[] readAsStream)
            {
                int len = vals.Length;
                for (int i = 0; i < len; ++i)
                {
                    if (readAsStream[i])
                    {
                        if (reader.IsDBNull(i))
                        {
                            vals[i] = null;
                        }
                        else
                        {
                            vals[i] = reader.GetSqlBytes(i).Value;
                        }
                    }
                    else
                    {
                        // Can read as simple object
                        vals[i] = reader.GetSqlValue(i);
                    }
                }
            }

            /// <summary>
            /// Receives server messages such as PRINT output while this connection runs scripts.
            /// </summary>
            private void OnInfoMessage(object sender, SqlInfoMessageEventArgs e)
            {
                OnFetchMessage(e.Message);
            }

            private void OnFetchMessage(string msg)
            {
                printed = true;
                AddMessageQuery amq = new AddMessageQuery();
                amq.message = msg;
                amq.type = "message";
                amq.db = db;
                amq.script = curScript;
                amq.fetchId = fetchId;

                backlog.Enqueue(amq);
            }
        }

        /// <summary>
        /// Base of every item on storeQueue; the store thread picks its branch by the runtime type.
        /// </summary>
        private class Query : QueueItem
        {
        }

        private class ScriptFetchedQuery : Query
        {
            public ScriptRecord script;
            public Database db;
            public int fetchId;
            public FetchResult result;
        }

        private class AddMessageQuery : Query
        {
            public ScriptRecord script;
            public Database db;
            public int fetchId;
            public string message;
            public string type;
        }

        private class AddDataTableQuery : Query
        {
            public Guid id;
            public DataTable dataTable;
            public DataTableInfo dsInfo;
        }

        /// <summary>
        /// Store-side record of one result set from one database. columnNames holds its DATA column
        /// ids in result order; dataSetId is its DATA_SET row, id the Guid from the fetch side, and
        /// insertCommand the cached insert text.
        /// </summary>
        private class DataTableInfo
        {
            public ScriptRecord script;
            public Database db;
            public int fetchId;
            public long dataSetId;
            public int batchNo;
            public int dataSetNo;
            public Guid id;
            public List<string> columnNames;
            public string insertCommand;
        }

        private class AddDataRowsQuery : Query
        {
            public Guid id;
            /// <summary>
            /// Each array holds one row's raw values in column order.
            /// </summary>
            public readonly IList<object[]> data = new List<object[]>();
        }

        private class GetDataSetInfoQuery : Query
        {
            public int id;
            public ScriptRecord script;
        }

        private class GetDatasetQuery : Query
        {
            public int id;
            public ScriptRecord script;
            public IList<Database> dbs;
            public int batchNo;
            public int dataSetNo;
        }

        private class GetMessagesQuery : Query
        {
            public int id;
            public ScriptRecord script;
            public IList<Database> dbs;
        }

        private class DeleteQuery : Query
        {
            /// <summary>
            /// id -1 means every fetch; a null script means all scripts of that fetch.
            /// </summary>
            public int id;
            public ScriptRecord script;
        }

        /// <summary>
        /// Links one source column name to a numeric Id and to the DATA columns Id.0 through
        /// Id.(Size-1). Instances live in the store thread's maps and are changed only there.
        /// </summary>
        private class DatabaseColumnName
        {
            private readonly string name;
            private readonly int id;
            private int size;

            public DatabaseColumnName(string name, int id)
            {
                this.name = name;
                this.id = id;
                // Size starts at 1 because the code that creates an instance adds column Id.0 at
                // the same time.
                size = 1;
            }

            public string Name
            {
                get
                {
                    return name;
                }
            }

            public int Id
            {
                get
                {
                    return id;
                }
            }

            public int Size
            {
                get
                {
                    return size;
                }
                set
                {
                    size = value;
                }
            }
        }
    }
}
