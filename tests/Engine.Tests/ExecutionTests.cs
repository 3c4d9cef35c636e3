using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using ZalriLio.SQLMultiScript.Engine;

namespace Engine.Tests
{
    public class ExecutionTests
    {
        [Fact]
        public void Fetch_is_refused_without_a_licence()
        {
            using (EngineHarness h = new EngineHarness("alpha"))
            {
                List<ScriptRecord> scripts = new List<ScriptRecord> { EngineHarness.Script("s1.sql", "SELECT 1 AS a") };
                ApplicationException e = Assert.Throws<ApplicationException>(() => h.Engine.Fetch(scripts, new[] { h.Db("alpha") }));
                Assert.Equal("No licence found, or trial expired", e.Message);
            }
        }

        [Fact]
        public void Two_scripts_on_two_databases_merge_results_and_keep_messages()
        {
            using (EngineHarness h = new EngineHarness("alpha", "beta"))
            {
                Database alpha = h.Db("alpha"), beta = h.Db("beta");
                // The two tables share only the id column, so merged results must combine
                // differing column sets.
                h.Exec(alpha, "CREATE TABLE t (id int, name text); INSERT INTO t VALUES (1, 'one'); INSERT INTO t VALUES (2, 'two')");
                h.Exec(beta, "CREATE TABLE t (id int, size int); INSERT INTO t VALUES (3, 30)");
                ScriptRecord s1 = EngineHarness.Script("s1.sql", "SELECT * FROM t");
                ScriptRecord s2 = EngineHarness.Script("s2.sql", "CREATE TABLE made (a int)");
                Database[] both = { alpha, beta };
                h.Engine.FetchThreadCount = 1;

                Assert.Equal("alpha/s1.sql=Success alpha/s2.sql=Success beta/s1.sql=Success beta/s2.sql=Success",
                    h.Run(1, new List<ScriptRecord> { s1, s2 }, both));

                Assert.Equal("0.0", h.Info(1, s1));
                // The merged columns are the union over the chosen databases, with a database's
                // missing columns shown as NULL; s1 has one batch and one result set, hence batch
                // 0, dataset 0.
                Assert.Equal(new[] { "DATABASE_NAME|id|name|size", "alpha|1|one|NULL", "alpha|2|two|NULL", "beta|3|NULL|30" },
                    h.Data(1, s1, both, 0, 0));
                // Asked for beta alone, only beta's columns appear, so the column set depends on
                // the databases chosen.
                Assert.Equal(new[] { "DATABASE_NAME|id|size", "beta|3|30" }, h.Data(1, s1, new[] { beta }, 0, 0));
                Assert.Equal(new[] { "alpha message (2 row(s) affected)", "beta message (1 row(s) affected)" }, h.Messages(1, s1, both));
                Assert.Equal(new[] { "alpha message Command(s) completed successfully.", "beta message Command(s) completed successfully." },
                    h.Messages(1, s2, both));
                // A script that returns no rows stores no result set, so its info list is empty.
                Assert.Equal("", h.Info(1, s2));
            }
        }

        [Theory]
        [InlineData(ErrorMode.ContinueExecuting, "alpha/s1=Error alpha/s2=Success beta/s1=Success beta/s2=Success", 1)]
        [InlineData(ErrorMode.SkipScriptOnErringDatabase, "alpha/s1=Error alpha/s2=Success beta/s1=Success beta/s2=Success", 0)]
        [InlineData(ErrorMode.StopExecutingOnErringDatabase, "alpha/s1=Error alpha/s2=Cancelled beta/s1=Success beta/s2=Success", 0)]
        [InlineData(ErrorMode.StopExecutingOnAllDatabases, "alpha/s1=Error alpha/s2=Cancelled beta/s1=Cancelled beta/s2=Cancelled", 0)]
        public void Error_modes_decide_what_runs_after_an_error_on_one_database(ErrorMode mode, string expected, int rowsAfterError)
        {
            using (EngineHarness h = new EngineHarness("alpha", "beta"))
            {
                Database alpha = h.Db("alpha"), beta = h.Db("beta");
                h.Exec(beta, "CREATE TABLE only_beta (x int); INSERT INTO only_beta VALUES (7)");
                ScriptRecord s1 = EngineHarness.Script("s1", "SELECT 1 AS a\nGO\nSELECT x FROM only_beta\nGO\nSELECT 2 AS b");
                ScriptRecord s2 = EngineHarness.Script("s2", "SELECT 3 AS c");
                h.Engine.ErrorMode = mode;
                h.Engine.FetchThreadCount = 1;

                Assert.Equal(expected, h.Run(1, new List<ScriptRecord> { s1, s2 }, new[] { alpha, beta }));

                string[] messages = h.Messages(1, s1, new[] { alpha });
                // messages[0] comes from batch 0 and messages[1] is batch 1's error; Msg 208 is
                // SQL Server's "invalid object name" error.
                Assert.Contains("alpha error Msg 208, Level 16, State", messages[1]);
                Assert.EndsWith("Invalid object name 'only_beta'.", messages[1]);
                // Length - 1 removes the caption line, leaving the number of data rows.
                Assert.Equal(rowsAfterError, h.Data(1, s1, new[] { alpha }, 2, 0).Length - 1);
            }
        }

        [Fact]
        public void Cancel_stops_the_running_batch_and_the_scripts_after_it()
        {
            using (EngineHarness h = new EngineHarness("alpha"))
            {
                Database alpha = h.Db("alpha");
                // The recursive count to two billion keeps the batch running well past the
                // one-second wait before the cancel.
                ScriptRecord s1 = EngineHarness.Script("s1", "WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 2000000000) SELECT count(*) FROM c");
                ScriptRecord s2 = EngineHarness.Script("s2", "SELECT 1 AS a");
                h.Engine.FetchThreadCount = 1;

                Assert.Equal("alpha/s1=Cancelled alpha/s2=Cancelled",
                    h.Run(1, new List<ScriptRecord> { s1, s2 }, new[] { alpha }, false, () =>
                    {
                        Thread.Sleep(1000);
                        h.Engine.CancelCurrentFetchs();
                    }));
                // s2 never started, so it stores no result set; both scripts are nonetheless
                // reported Cancelled.
                Assert.Contains("alpha message Query was cancelled", h.Messages(1, s1, new[] { alpha }));
                Assert.Equal("", h.Info(1, s2));

                // A batch that has a result set ready when the cancel lands.
                ScriptRecord s3 = EngineHarness.Script("s3", "SELECT 1 AS a; " + s1.Text);
                Assert.Equal("alpha/s3=Cancelled",
                    h.Run(2, new List<ScriptRecord> { s3 }, new[] { alpha }, false, () =>
                    {
                        Thread.Sleep(1000);
                        h.Engine.CancelCurrentFetchs();
                    }));
            }
        }

        [Fact]
        public void Parse_only_checks_syntax_without_running()
        {
            using (EngineHarness h = new EngineHarness("alpha"))
            {
                Database alpha = h.Db("alpha");
                // s1 is valid but would create table p; s2 misspells SELECT; s3 leaves a string
                // open, so two different kinds of syntax error are covered.
                ScriptRecord s1 = EngineHarness.Script("s1", "CREATE TABLE p (a int)\nGO\nSELECT 1 AS a");
                ScriptRecord s2 = EngineHarness.Script("s2", "SELEC 1");
                ScriptRecord s3 = EngineHarness.Script("s3", "SELECT 'open");
                // ContinueExecuting lets s3 be checked after s2 fails.
                h.Engine.ErrorMode = ErrorMode.ContinueExecuting;
                h.Engine.FetchThreadCount = 1;

                Assert.Equal("alpha/s1=Success alpha/s2=Error alpha/s3=Error",
                    h.Run(1, new List<ScriptRecord> { s1, s2, s3 }, new[] { alpha }, true));

                Assert.Equal("", h.Info(1, s1));
                Assert.Equal(0L, Convert.ToInt64(h.Exec(alpha, "SELECT count(*) FROM sqlite_master WHERE name = 'p'")));
                Assert.EndsWith("Incorrect syntax near 'SELEC'.", h.Messages(1, s2, new[] { alpha })[0]);
                Assert.Equal(new[] { "alpha error Unclosed string (' without closing ') starting on line 1." }, h.Messages(1, s3, new[] { alpha }));
            }
        }

        [Fact]
        public void Delete_removes_one_fetch_then_all()
        {
            using (EngineHarness h = new EngineHarness("alpha"))
            {
                Database[] alpha = { h.Db("alpha") };
                ScriptRecord s1 = EngineHarness.Script("s1", "SELECT 1 AS a");
                h.Engine.FetchThreadCount = 1;
                // The same script runs under fetch ids 1 and 2, so deleting one fetch can be
                // checked against the other.
                h.Run(1, new List<ScriptRecord> { s1 }, alpha);
                h.Run(2, new List<ScriptRecord> { s1 }, alpha);

                h.Engine.DeleteFetch(1);
                Assert.Equal("", h.Info(1, s1));
                // A null result means the engine answered with no message table (stored as
                // DBNull.Value by the harness).
                Assert.Null(h.Messages(1, s1, alpha));
                Assert.Equal("0.0", h.Info(2, s1));
                Assert.Equal(new[] { "DATABASE_NAME|a", "alpha|1" }, h.Data(2, s1, alpha, 0, 0));

                // DeleteAll removes the remaining fetch 2, so its info and messages are gone as
                // well.
                h.Engine.DeleteAll();
                Assert.Equal("", h.Info(2, s1));
                Assert.Null(h.Messages(2, s1, alpha));
            }
        }
    }
}
