/*
 * Checks that a project written by Project.Save reads back through Project.Load with its options,
 * scripts, databases and error mode. It also checks that hand-written XML using older record
 * versions loads with defaults for the fields those versions lack. Each test instance gets its own
 * temp folder holding a.sql and b.sql, made in the constructor and deleted in Dispose, so the
 * assertions can build expected paths from that folder. The round-trip test also reads the saved
 * file as plain text to check that no password text appears in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using ZalriLio.SQL.Shared;
using ZalriLio.SQLMultiScript.Engine;

/// <summary>The project file (Project.Save and Project.Load) and the record versions it reads.</summary>
public sealed class ProjectFileTests : IDisposable
{
    /// <summary>
    /// The GUID in the name keeps test instances from sharing, or deleting, each other's folder.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "ProjectFileTests-" + Guid.NewGuid());

    public ProjectFileTests()
    {
        Directory.CreateDirectory(folder);
        // Both files are real so ScriptRecord can open them: a.sql is opened and saved as b.sql in
        // the round-trip test, and the old-format XML points both script records at this folder.
        File.WriteAllText(Path.Combine(folder, "a.sql"), "select 1");
        File.WriteAllText(Path.Combine(folder, "b.sql"), "select 2");
    }

    public void Dispose()
    {
        // The recursive delete also removes the sub folder the project was saved into, which the
        // test itself never creates.
        Directory.Delete(folder, true);
    }

    [Fact]
    public void SaveThenLoadGivesBackOptionsSavedScriptsDatabasesAndErrorMode()
    {
        ApplicationOptions options = ApplicationOptions.Default;
        options.ExecutionTimeout = 42;
        options.BatchSeparator = "GOGO";
        options.DisplayFormat = DisplayFormat.Text;
        options.MaximumNonXMLDataRetrieved = 111;
        options.MaximumXMLDataRetrieved = 222;
        options.MaximumCharactersPerColumn = 333;
        options.MaximumParallelServers = 3;
        // Flipping whatever the default is, rather than setting a fixed value, makes the round
        // trip prove that the stored value is read back.
        options.UseParallelExecution = !options.UseParallelExecution;

        // The record opens a.sql, is unticked, and is then saved as b.sql in UTF-16. The loaded
        // record is therefore expected to point at b.sql, with a.sql's text and that encoding.
        ScriptRecord saved = new ScriptRecord("a.sql", folder);
        saved.Selected = false;
        saved.Save("b.sql", folder, EncodingType.UTF16);

        // One server remembers its password and one does not, and neither password may appear in
        // the file text checked below.
        Server remembered = new Server("srv1", "sa", "Secret-Remembered-1") { RememberPassword = true, Timeout = 7, PacketSize = 8192, EncryptConnection = true };
        Server forgotten = new Server("srv2", "bob", "Secret-Forgotten-2") { RememberPassword = false };

        Project project = new Project();
        project.Filename = Path.Combine(folder, "sub", "Project.sms");
        project.Options = options;
        project.ErrorMode = ErrorMode.StopExecutingOnAllDatabases;
        project.Scripts.Add(saved);
        // This record was never saved, and the single loaded script asserted below shows that the
        // project file leaves it out.
        project.Scripts.Add(new ScriptRecord("never saved.sql"));
        // srv3 is given only a name, and after loading its database reports integrated security
        // and needs no login.
        project.DatabaseList = new DatabaseList { new Database("Sales", remembered), new Database("Stock", forgotten), new Database("Hr", new Server("srv3")) };
        project.Save();

        string file = File.ReadAllText(project.Filename);
        Assert.DoesNotContain("Secret-Remembered-1", file);
        Assert.DoesNotContain("Secret-Forgotten-2", file);

        Project loaded = Project.Load(project.Filename);

        Assert.Equal(project.Filename, loaded.Filename);
        Assert.Equal(ErrorMode.StopExecutingOnAllDatabases, loaded.ErrorMode);
        ApplicationOptions o = loaded.Options;
        // All options are compared as one array, so a failing run shows every value side by side.
        Assert.Equal(new object[] { 42, "GOGO", DisplayFormat.Text, 111, 222, 333, 3, options.UseParallelExecution },
            new object[] { o.ExecutionTimeout, o.BatchSeparator, o.DisplayFormat, o.MaximumNonXMLDataRetrieved, o.MaximumXMLDataRetrieved, o.MaximumCharactersPerColumn, o.MaximumParallelServers, o.UseParallelExecution });

        ScriptRecord script = Assert.Single(loaded.Scripts);
        Assert.Equal(Path.Combine(folder, "b.sql"), script.FullName);
        Assert.Equal(ScriptRecordState.SAVED, script.State);
        Assert.Equal("select 1", script.Text);
        Assert.False(script.Selected);
        Assert.Equal(EncodingType.UTF16, script.EncodingType);

        Assert.Equal(new[] { "Sales", "Stock", "Hr" }, loaded.DatabaseList.Select(d => d.Name));
        Database sales = loaded.DatabaseList[0], stock = loaded.DatabaseList[1], hr = loaded.DatabaseList[2];
        // The remembered password comes back after loading even though its text is absent from the
        // file.
        Assert.Equal(new object[] { "srv1", "sa", "Secret-Remembered-1", true, 7, 8192, true },
            new object[] { sales.Server, sales.Username, sales.Password, sales.RememberPassword, sales.Timeout, sales.PacketSize, sales.EncryptConnection });
        Assert.Equal("bob", stock.Username);
        // The forgotten password comes back null while the login stays, so the database still asks
        // for a login.
        Assert.Null(stock.Password);
        Assert.True(stock.RequiresLogin);
        Assert.True(hr.IntegratedSecurity);
        Assert.False(hr.RequiresLogin);
    }

    [Fact]
    public void OlderRecordVersionsLoadWithDefaultsForWhatTheyLack()
    {
        // The format string puts the temp folder into each script's dir as {0}, and a shared block
        // of connection settings as {1} into the version 3 and 4 database records.
        string file = Path.Combine(folder, "Old.sms");
        File.WriteAllText(file, string.Format(
@"<project type='project' version='1'>
  <applicationOptions type='applicationOptions' version='2'>
    <executionTimeout>5</executionTimeout><batchSeparator>GO</batchSeparator><displayFormat>1</displayFormat>
    <maximumNonXMLDataRetrieved>100</maximumNonXMLDataRetrieved><maximumXMLDataRetrieved>200</maximumXMLDataRetrieved><maximumCharactersPerColumn>300</maximumCharactersPerColumn>
  </applicationOptions>
  <scripts type='List_scriptRecord'>
    <scriptRecord version='1'><name>a.sql</name><dir>{0}</dir></scriptRecord>
    <scriptRecord version='2'><name>b.sql</name><dir>{0}</dir><selected>false</selected></scriptRecord>
  </scripts>
  <databaseList type='databaseList' version='1'><databases type='List_database'>
    <database version='1'><name>D1</name><server>s1</server><integratedSecurity>false</integratedSecurity><username>u1</username></database>
    <database version='2'><name>D2</name><server>s2</server><integratedSecurity>true</integratedSecurity></database>
    <database version='3'><name>D3</name><server>s3</server><integratedSecurity>true</integratedSecurity>{1}</database>
    <database version='4'><name>D4</name><server>s4</server><integratedSecurity>true</integratedSecurity>{1}<selected>false</selected></database>
  </databases></databaseList>
</project>", folder, "<connectionTimeout>30</connectionTimeout><protocol>2</protocol><packetSize>8192</packetSize><encrypted>true</encrypted>"));

        Project loaded = Project.Load(file);

        // The XML has no error mode element, so StopExecutingOnErringDatabase is what loading
        // gives.
        Assert.Equal(ErrorMode.StopExecutingOnErringDatabase, loaded.ErrorMode);
        // Version 2 options carry no parallel settings, so those two must equal
        // ApplicationOptions.Default, while displayFormat 1 is expected to load as
        // DisplayFormat.Text.
        Assert.Equal(new object[] { 5, DisplayFormat.Text, 300, ApplicationOptions.Default.MaximumParallelServers, ApplicationOptions.Default.UseParallelExecution },
            new object[] { loaded.Options.ExecutionTimeout, loaded.Options.DisplayFormat, loaded.Options.MaximumCharactersPerColumn, loaded.Options.MaximumParallelServers, loaded.Options.UseParallelExecution });

        Assert.Equal(new[] { "select 1", "select 2" }, loaded.Scripts.Select(s => s.Text));
        // The version 1 script has no selected element and loads ticked, while version 2 keeps its
        // stored false.
        Assert.Equal(new[] { true, false }, loaded.Scripts.Select(s => s.Selected));
        // The old records store no encoding, and the first script loads as UTF8.
        Assert.Equal(EncodingType.UTF8, loaded.Scripts[0].EncodingType);

        Database d1 = loaded.DatabaseList[0], d2 = loaded.DatabaseList[1], d3 = loaded.DatabaseList[2], d4 = loaded.DatabaseList[3];
        Assert.True(d1.RequiresLogin);
        // Databases of versions 1 and 2 have no timeout or packet size, so they get 10 and 4096.
        // Versions 3 and 4 take the 30 and 8192 written through {1}.
        Assert.Equal(new[] { 10, 10, 30, 30 }, loaded.DatabaseList.Select(d => d.Timeout));
        Assert.Equal(new[] { 4096, 4096, 8192, 8192 }, loaded.DatabaseList.Select(d => d.PacketSize));
        // Only the version 4 record stores selected, so version 3 falls back to selected.
        Assert.True(d3.Selected);
        Assert.False(d4.Selected);
        // ActualServerName is non-public, so it is read by reflection; for the version 4 record it
        // equals the server element s4.
        PropertyInfo actualServer = typeof(Database).GetProperty("ActualServerName", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal("s4", actualServer.GetValue(d4));
    }
}
