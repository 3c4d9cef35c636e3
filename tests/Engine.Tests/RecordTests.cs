/*
 * Checks that a Server over an EngineHarness lists the harness's databases, and that ScriptRecord
 * writes a two-character text in each encoding and keeps every character when reopened and saved
 * again. The encoding test works in its own temp folder, removed in finally so a failing assertion
 * still cleans up.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;
using ZalriLio.SQL.Shared;
using ZalriLio.SQLMultiScript.Engine;

namespace Engine.Tests
{
    public class RecordTests
    {
        [Fact]
        public void A_server_lists_its_databases_and_they_carry_the_name_it_reports()
        {
            using (EngineHarness h = new EngineHarness("beta", "alpha"))
            {
                Server server = h.NewServer();
                // The harness was given beta and alpha; they come back sorted by name with master
                // added, and master is the default database.
                Assert.Equal(new[] { "alpha", "beta", "master" }, server.GetDatabases());
                Assert.Equal("master", server.DefaultDatabase);

                Database db = new Database("alpha", server);
                // ActualServerName is non-public. Its value is the machine name with the
                // SQLEXPRESS instance, not the alpha or server object passed to the constructor.
                PropertyInfo actual = typeof(Database).GetProperty("ActualServerName", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal(Environment.MachineName + "\\SQLEXPRESS", actual.GetValue(db));
            }
        }

        [Theory]
        [InlineData(EncodingType.ASCII, "68-3F")]
        [InlineData(EncodingType.UTF8, "68-C3-A9")]
        [InlineData(EncodingType.UTF8WithBom, "EF-BB-BF-68-C3-A9")]
        [InlineData(EncodingType.UTF16, "FF-FE-68-00-E9-00")]
        public void A_script_is_saved_in_its_encoding_with_a_byte_order_mark_only_where_named(EncodingType encoding, string bytes)
        {
            string folder = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The record starts from a name alone and gets its file and encoding only from the
                // Save call.
                ScriptRecord script = new ScriptRecord("new.sql");
                script.Text = "h\u00e9";
                script.Save("saved.sql", folder, encoding);

                // BitConverter.ToString writes bytes as dash-separated hex pairs, the form the
                // InlineData strings use.
                Assert.Equal(bytes, BitConverter.ToString(File.ReadAllBytes(Path.Combine(folder, "saved.sql"))));
                Assert.Equal(ScriptRecordState.SAVED, script.State);
                Assert.False(script.Modified);

                // A script opened from that file and saved again keeps every character.
                ScriptRecord opened = new ScriptRecord("saved.sql", folder);
                Assert.Equal(ScriptRecordState.SAVED, opened.State);
                // The euro sign is appended before the argument-free Save, so the file read back
                // must hold it after the reopened text.
                string text = opened.Text + "\u20ac";
                opened.Text = text;
                opened.Save();
                Assert.Equal(text, File.ReadAllText(Path.Combine(folder, "saved.sql")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
