/*
 * Models the scripts and target databases of a multi-script run and the data passed with fetch
 * events. ScriptRecord reads a script file from disk, tracks whether it is unsaved, saved,
 * read-only or in error, and writes it back with a chosen encoding and byte-order mark. Database
 * holds server, credentials and connection settings copied from a Server, and builds a non-pooled
 * asynchronous SQL Server connection string from them. Both types serialize through
 * IZalriLioSerializable: Serialize writes every current field, and Deserialize uses the stored
 * version number to decide which fields exist, falling back to defaults for older records.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using ZalriLio.SQL.Shared;

using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.Common;

namespace ZalriLio.SQLMultiScript.Engine
{
    // Holds information about each individual script
    [Serializable()]
    public sealed class ScriptRecord : IZalriLioSerializable
    {
        string name;
        string dir;    // Stored as Win32 path, e.g., "C:\xyz", excluding filename
        /// <summary>
        /// Picks the encoding Save writes with; the save-as overload restores the previous value if
        /// the write fails.
        /// </summary>
        EncodingType encoding;
        /// <summary>
        /// Starts as UNSAVED or SAVED in the constructors, and becomes READONLY or ERROR from file
        /// checks or SetError.
        /// </summary>
        ScriptRecordState state;

        volatile string contents; // Volatile so worker thread sees null immediately

        /// <summary>
        /// Set by SetModified or the Text setter, and cleared by Save, Deserialize and
        /// RevertToSaved.
        /// </summary>
        bool modified;

        /// <summary>
        /// Holds the exception message of the last failed load, or the text given to SetError.
        /// </summary>
        string errorText;

        
        bool selected = true; // always selected by default
        /// <summary>
        /// Kept only in memory; Serialize does not write it, so it resets to 0 after a reload.
        /// </summary>
        int firstVisibleDisplayLine = 0;
        
        /// <summary>
        /// Leaves every field at its default, with selected true and all strings null, until
        /// something fills them in.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public ScriptRecord()
        { }


        // added new script that is not saved to file yet
        public ScriptRecord(string name)
        {
            // Dir stays null, so FullName returns just the name, and Save has no directory to
            // combine with.
            this.name = name;
            this.modified = false;
            this.state = ScriptRecordState.UNSAVED;
        }

        // added new script for existing file
        public ScriptRecord(string name, string path)
        {
            this.name = name;
            // GetFullPath turns a relative path into an absolute one against the current directory
            // before it is combined with name.
            this.dir = System.IO.Path.GetFullPath(path);
            this.modified = false;
            // Set before the try so that a PlatformNotSupportedException from the ACL read leaves
            // SAVED, or READONLY if the attribute check already matched.
            this.state = ScriptRecordState.SAVED;
            
            // load file content
            try
            {
                // Contents load eagerly here, so later Text reads use the cached string and do not
                // touch the file.
                using (StreamReader sr = File.OpenText(System.IO.Path.Combine(this.dir, name)))
                {
                    this.contents = sr.ReadToEnd();
                }

                // Is file readonly?
                if ((File.GetAttributes(Path.Combine(this.dir, name)) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    this.state = ScriptRecordState.READONLY;
                }
                // It could also have an ACL that gives read-only access
                FileSecurity fSecurity = File.GetAccessControl(Path.Combine(this.dir, name));
                AuthorizationRuleCollection collection = fSecurity.GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule rule in collection)
                {
                    // Only rules whose identity string equals the current Windows user name are
                    // checked; rules for groups or other accounts are skipped.
                    if (rule.IdentityReference.Value == System.Security.Principal.WindowsIdentity.GetCurrent().Name)
                    {
                        // Equality, not a flag test: a rule whose rights are exactly Write marks
                        // the file read-only, and a rule that combines Write with other rights
                        // does not.
                        if (rule.FileSystemRights == FileSystemRights.Write)
                        {
                            this.state = ScriptRecordState.READONLY;
                        }
                    }
                }
            }
            catch (PlatformNotSupportedException)
            {
                // The platform has no file ACLs to read; the read-only attribute above still counts.
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing file or denied access, puts the record in
                // ERROR with the message; contents may stay null.
                this.state = ScriptRecordState.ERROR;
                this.errorText = ex.Message;
            }
        }

        public bool Modified
        {
            get { return this.modified; }
        }
        public void SetModified() { this.modified = true; }
        public void SetError(string errorText) {
            // Storing the message in contents makes Text show it; because state is now ERROR, the
            // Text setter ignores edits and Selected reports false.
            this.state = ScriptRecordState.ERROR;
            this.contents = this.errorText = errorText; 
        }
        public string Name { get { return this.name; } }
        public ScriptRecordState State { get { return this.state; } }
        public string Text { get {
            // Lazy load: when nothing is cached yet, only a SAVED record goes to disk.
            if (this.contents == null)
            {
                // READONLY, UNSAVED and ERROR records with no cached contents all yield an empty
                // string.
                if (this.state != ScriptRecordState.SAVED)
                    return ""; // Don't try to load file
                else
                {
                    try
                    {
                        using (StreamReader sr = File.OpenText(System.IO.Path.Combine(this.dir, this.name)))
                        {
                            // The text is cached only on success; an I/O or access failure returns
                            // "" without caching, so the next read tries the file again.
                            this.contents = sr.ReadToEnd();
                        }
                    }
                    catch (IOException)
                    {
                        return "";
                    }
                    catch (UnauthorizedAccessException) // E.g., access denied
                    {
                        return "";
                    }
                }
            }
            return contents; } 
            set {
                // Edits are dropped for ERROR records; in any other state the record is marked
                // modified, even if the text is unchanged.
                if (this.state != ScriptRecordState.ERROR)
                {
                    this.modified = true;
                    contents = value;
                }
            } // Call this to update contents
        } 
        public EncodingType EncodingType { get { return encoding; } }
        /// <summary>
        /// False for READONLY records, even though their file exists on disk.
        /// </summary>
        public bool SavedToDisk { get { return this.state == ScriptRecordState.SAVED; } }

        public string Dir { get { return this.dir;} } // Win32 style path without filename
        public string ErrorText { get { return this.errorText; } }
        /// <summary>
        /// An ERROR record is never selected, whatever the stored flag says.
        /// </summary>
        public bool Selected { get { return this.selected && this.State != ScriptRecordState.ERROR; } set { this.selected = value; } }

        public void Save()
        {
            Encoding encoding;
            // ASCII and UTF16 map directly; every other value, including plain UTF-8, uses
            // Encoding.UTF8.
            switch (this.encoding)
            {
                // ASCII encoding replaces every character above 127 with '?', so such text does
                // not survive a save as ASCII.
                case EncodingType.ASCII:
                    encoding = System.Text.Encoding.ASCII;
                    break;

                case EncodingType.UTF16:
                    encoding = System.Text.Encoding.Unicode;
                    break;

                default:
                case EncodingType.UTF8WithBom:
                    encoding = System.Text.Encoding.UTF8;
                    break;
            }
                
            // FileMode.Create replaces any existing file; with a null dir, Path.Combine throws
            // before anything is written.
            using (FileStream fs = new FileStream(System.IO.Path.Combine(this.dir, this.name), FileMode.Create, FileAccess.Write))
            {
                byte[] preamble = encoding.GetPreamble();
                // The byte-order mark is written only for UTF-8 with BOM and UTF-16. ASCII and
                // plain UTF-8 (the default case) are written without one.
                switch (this.encoding)
                {
                    case EncodingType.UTF8WithBom:
                    case EncodingType.UTF16:
                        fs.Write(preamble, 0, preamble.Length);
                        break;
                }
                // A record whose contents were never set is written as an empty body.
                byte[] bytes = encoding.GetBytes(this.contents ?? string.Empty);

                fs.Write(bytes, 0, bytes.Length);
                // Cleared only after both writes succeed; an exception leaves modified and state
                // as they were.
                this.modified = false;
            }
            
            this.state = ScriptRecordState.SAVED;
        }
             
        public void Save(string fileName, string directory, EncodingType encoding)
        {
            // The old location and encoding are kept so that a failed save-as leaves the record
            // pointing at its previous file.
            string oldFileName = this.name;
            string oldPath = this.dir;
            EncodingType oldEncoding = this.encoding;

            this.name = fileName;
            this.dir = directory;
            this.encoding = encoding;

            try
            {
                this.Save();
            }
            catch (Exception)
            {
                // Restores the old values before rethrowing, so the caller sees the exception and
                // the record still names the old file.
                this.name = oldFileName;
                this.dir = oldPath;
                this.encoding = oldEncoding;
                throw;
            }
              
            this.state = ScriptRecordState.SAVED;
        }

        public int FirstVisibleDisplayLine { get { return this.firstVisibleDisplayLine; } 
                                          set { this.firstVisibleDisplayLine = value;   }  }

        #region IZalriLioSerializable Members

        public bool Deserialize(int versionId, ISerializeFormatter formatter)
        {
            // Keys match those written by Serialize; selected exists from version 2 and encoding
            // from version 3, and older records keep the defaults.
            this.name = formatter.ReadString("name");
            this.dir = formatter.ReadString("dir");
            if ( versionId > 1 )
                this.selected = formatter.ReadBool("selected");
            if (versionId > 2)
                this.encoding = (EncodingType)formatter.ReadInt("encoding");

            // Contents, state and the read-only check all come from the file on disk now; a
            // missing file leaves the record in ERROR.
            this.RevertToSaved();
            this.modified = false;

            return true; // return true to signal we updated our own version
        }

        public void RevertToSaved()
        {
            try
            {
                
                using (StreamReader sr = File.OpenText(System.IO.Path.Combine(this.dir, this.name)))
                {
                    this.contents = sr.ReadToEnd();
                }

                // Reset to SAVED first, so an earlier READONLY or ERROR is cleared when the file
                // is now readable and writable.
                this.state = ScriptRecordState.SAVED;

                // Is file readonly?
                if ((File.GetAttributes(Path.Combine(this.dir, this.name)) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    this.state = ScriptRecordState.READONLY;
                }
                // It could also have an ACL that gives read-only access
                FileSecurity fSecurity = File.GetAccessControl(Path.Combine(this.dir, this.name));
                AuthorizationRuleCollection collection = fSecurity.GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule rule in collection)
                {
                    if (rule.IdentityReference.Value == System.Security.Principal.WindowsIdentity.GetCurrent().Name)
                    {
                        if (rule.FileSystemRights == FileSystemRights.Write)
                        {
                            this.state = ScriptRecordState.READONLY;
                        }
                    }
                }
            }
            catch (PlatformNotSupportedException)
            {
                // The platform has no file ACLs to read; the read-only attribute above still counts.
            }
            catch (Exception ex)
            {
                this.state = ScriptRecordState.ERROR;
                this.errorText = ex.Message;
            }

            // Cleared even when loading failed, so an ERROR record never reports unsaved edits.
            this.modified = false;
        }

        public void Serialize(ISerializeFormatter formatter)
        {
            // Only location, selection and encoding are persisted; each key must match the one
            // Deserialize reads.
            formatter.Write("name", this.name);
            formatter.Write("dir", this.dir); // Stored as Win32 path, e.g., "C:\xyz", excluding filename
            formatter.Write("selected", this.selected);
            formatter.Write("encoding", (int)this.encoding);
            
            // ignore contents and errorText; these are set when file is loaded or when error occurs
        }

        /// <summary>
        /// Deserialize reads selected when versionId &gt; 1 and encoding when versionId &gt; 2, so
        /// this number must rise with any new field.
        /// </summary>
        public int Version { get { return 3; } } // Added encoding

        public string FullName
        {
            get
            {
                // Example: dir "C:\xyz" and name "a.sql" give "C:\xyz\a.sql"; a record with no
                // directory returns "a.sql".
                if (this.dir != null)
                    return Path.Combine(this.dir, this.name);
                else
                    return this.name;
            }
        }
        #endregion
    }

    // A fully-qualified database with server/databasename.
    public sealed class Database : IZalriLioSerializable, IComparable
    {
        // Store the most-fully-qualified name that we know.
        string server;
        /// <summary>
        /// Filled from Server.FixedServerName, or copied from server when a record older than
        /// version 5 is loaded.
        /// </summary>
        string actualServerName;
        string name;


        // selected by default
        bool selected = true;

        /// <summary>
        /// Null for integrated security, and also when a SQL-login password was not remembered.
        /// </summary>
        private string username;
        private string password;
        private bool integratedSecurity;
        private NetworkProtocol protocol;
        /// <summary>
        /// The default used when no settings come from a Server or a version 3+ record;
        /// ConnectionString passes it on as ConnectTimeout.
        /// </summary>
        private int timeout = 10;
        private int packetSize = 4096;
        private bool encryptConnection = false;
        private bool rememberPassword = true;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Database()
        {
        }

        public Database(string database, Server server)
        {
            // With integrated security, username and password stay null and rememberPassword is
            // forced to true.
            this.name = database;
            this.server = server.ServerName;
            this.integratedSecurity = server.IntegratedSecurity;
            if (!this.integratedSecurity)
            {
                this.username = server.UserName;
                this.password = server.Password;
                this.rememberPassword = server.RememberPassword;
            }
            else
                rememberPassword = true;  // Integrated security...

            this.protocol = server.Protocol;
            this.timeout = server.Timeout;
            this.packetSize = server.PacketSize;
            this.encryptConnection = server.EncryptConnection;
            // FixedServerName is kept apart from server, which stays as the name typed by the user
            // and is used for the connection.
            this.actualServerName = server.FixedServerName;
        }

        public Database(Database database)
        {
            // Every field is copied, selected included, so the copy connects and selects exactly
            // as the source does.
            this.name = database.Name;
            this.server = database.Server;
            this.integratedSecurity = database.IntegratedSecurity;
            this.username = database.Username;
            this.password = database.Password;
            this.rememberPassword = database.rememberPassword;
            this.packetSize = database.packetSize;
            this.encryptConnection = database.encryptConnection;
            this.timeout = database.timeout;
            this.protocol = database.protocol;
            this.selected = database.selected;
            this.actualServerName = database.actualServerName;
        }

        public string Server { get { return this.server; } }

        public string Name { get { return this.name; } }

        internal string ActualServerName { get { return this.actualServerName; } set { this.actualServerName = value; } }


        public string DisplayName
        {
            get
            {
                // Example: server "SRV1" and name "Sales" give "SRV1.Sales", the same text
                // ToString returns.
                return string.Format("{0}.{1}", this.Server, Name);
            }
        }

        /// <summary>
        /// A database that needs a password it does not have is never selected, whatever the stored
        /// flag says.
        /// </summary>
        public bool Selected { get { return this.selected && !this.RequiresLogin; } set { this.selected = value; } }

        public string Username
        {
            get { return this.username; }
        }

        public string Password
        {
            get { return this.password; }
        }

        public bool RememberPassword
        {
            get { return this.rememberPassword; }
        }
        public bool RequiresLogin
        {
            // Example: a SQL login loaded with savePassword false has a null password, so this
            // returns true until ServerObject is set with one.
            get { return !this.IntegratedSecurity && Password == null; }
        }

        public bool IntegratedSecurity
        {
            get { return this.integratedSecurity; }
        }

        public NetworkProtocol Protocol
        {
            get { return this.protocol; }
            set { this.protocol = value; }
        }


        public int Timeout
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }

        public int PacketSize
        {
            get { return this.packetSize; }
            set { this.packetSize = value; }
        }

        public bool EncryptConnection
        {
            get { return this.encryptConnection; }
            set { this.encryptConnection = value; }
        }

        public string ConnectionString
        {
            get
            {
                // A new builder is made on each read, so changes to the settings show up the next
                // time the string is built.
                SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
             

                connectionString.DataSource = this.Server;
                connectionString.IntegratedSecurity = IntegratedSecurity;
                connectionString.Pooling = false; // Ensure the connection gets dropped after execution
                if (!IntegratedSecurity)
                {
                    connectionString.UserID = Username;
                    connectionString.Password = Password;
                }
                // Each named protocol sets its network library value; any other value leaves
                // NetworkLibrary unset and the client default applies.
                switch (Protocol)
                {
                    case NetworkProtocol.AppleTalk: connectionString.NetworkLibrary = "dbmsadsn"; break;
                    case NetworkProtocol.IPX: connectionString.NetworkLibrary = "dbmsspxn"; break;
                    case NetworkProtocol.MultiProtocol: connectionString.NetworkLibrary = "dbmsrpcn"; break;
                    case NetworkProtocol.NamedPipes: connectionString.NetworkLibrary = "dbnmpntw"; break;
                    case NetworkProtocol.SharedMemory: connectionString.NetworkLibrary = "dbmslpcn"; break;
                    case NetworkProtocol.TCPIP: connectionString.NetworkLibrary = "dbmssocn"; break;
                    case NetworkProtocol.VIA: connectionString.NetworkLibrary = "dbmsgnet"; break;
                }
                // SqlConnectionStringBuilder reads ConnectTimeout in seconds, so the default
                // timeout means 10 seconds.
                connectionString.ConnectTimeout = Timeout;
                connectionString.PacketSize = PacketSize;
                connectionString.Encrypt = EncryptConnection;
                connectionString.ApplicationName = Strings.GetApplicationName();
                // Must be asynchronous to support BeginExecute since we want to thread our own work and support cancellation
                connectionString.AsynchronousProcessing = true;
                // The database name becomes the initial catalog, so scripts run in this database
                // without a USE statement.
                connectionString.InitialCatalog = Name;
                return connectionString.ToString();
            }
        }

        public Server ServerObject
        {
            get
            {
                // A new Server is built on each read from the stored settings; actualServerName is
                // not carried over.
                Server srv = new Server(Server);
                srv.UserName = Username;
                srv.Password = Password;
                srv.IntegratedSecurity = IntegratedSecurity;
                srv.PacketSize = packetSize;
                srv.EncryptConnection = encryptConnection;
                srv.Protocol = protocol;
                srv.Timeout = timeout;
                srv.RememberPassword = rememberPassword;
                return srv;
            }
            set
            {
                // Takes credentials and connection settings, but not the server name, the database
                // name or actualServerName.
                this.username = value.UserName;
                this.password = value.Password;
                this.integratedSecurity = value.IntegratedSecurity;
                this.PacketSize = value.PacketSize;
                this.EncryptConnection = value.EncryptConnection;
                this.Protocol = value.Protocol;
                this.Timeout = value.Timeout;
                this.rememberPassword = value.RememberPassword;
            }
        }

        /// <summary>
        /// Version 1 SQL-login records carry no password, so they load with a null password and
        /// report RequiresLogin. Records before version 3 keep the field defaults of 10, 4096, no
        /// encryption and the first protocol value. Records before version 5 take actualServerName from
        /// server.
        /// </summary>
        public bool Deserialize(int versionId, ISerializeFormatter formatter)
        {
            // The integratedSecurity flag decides whether the username and password keys exist in
            // the record.
            this.name = formatter.ReadString("name");
            this.server = formatter.ReadString("server");
            this.integratedSecurity = formatter.ReadBool("integratedSecurity");
            if (!this.integratedSecurity)
            {
                this.username = formatter.ReadString("username");
                if (versionId > 1)
                {
                    // A password is stored only when it was remembered; otherwise it stays null
                    // and RequiresLogin becomes true.
                    this.rememberPassword = formatter.ReadBool("savePassword");
                    if (this.rememberPassword)
                        this.password = formatter.ReadString("password");
                }
            }
            if (versionId > 2)
            {
                // Records from version 3 onward carry the connection settings.
                this.timeout = formatter.ReadInt("connectionTimeout");
                this.protocol = (NetworkProtocol)formatter.ReadInt("protocol");
                this.packetSize = formatter.ReadInt("packetSize");
                this.encryptConnection = formatter.ReadBool("encrypted");
            }

            if ( versionId > 3)
                this.selected = formatter.ReadBool("selected");

            // Older records had no separate fixed name, so the server name stands in for it.
            if (versionId > 4)
                this.actualServerName = formatter.ReadString("cserver");
            else
                this.actualServerName = this.server;

            return true; // return true to signal we updated our own version
        }

        public void Serialize(ISerializeFormatter formatter)
        {
            formatter.Write("name", this.name);
            formatter.Write("server", this.server);
            // Fields go out in the same order and under the same keys that Deserialize reads them.
            formatter.Write("integratedSecurity", this.integratedSecurity);
            if (!this.integratedSecurity)
            {
                formatter.Write("username", this.username);
                // The password goes through WriteEncrypted and only when remembered; otherwise
                // neither the key nor the value is written.
                formatter.Write("savePassword", this.rememberPassword);
                if (this.rememberPassword)
                    formatter.WriteEncrypted("password", this.password);
            }
            // The connection settings are written for integrated security too, because Deserialize
            // reads them for any version above 2.
            formatter.Write("connectionTimeout", this.timeout);
            formatter.Write("protocol", (int)this.protocol);
            formatter.Write("packetSize", this.packetSize);
            formatter.Write("encrypted", this.encryptConnection);
            formatter.Write("selected", this.selected);
            formatter.Write("cserver", this.actualServerName);

            // Don't forget to increment our version in Version after adding new serialized item!
        }

        /// <summary>
        /// Deserialize gates selected at &gt; 3 and cserver at &gt; 4, so raise this number along
        /// with any new field.
        /// </summary>
        public int Version { get { return 5;  } }  // Added cserver

        #region IComparable Members
        public override string ToString()
        {
            return string.Format("{0}.{1}", this.Server, this.Name);
        }

        public int CompareTo(object other)
        {
            if (other is Database)
            {
                // Orders by server first, then by database name, both with string.CompareTo; for
                // example "A.x" sorts before "B.a".
                int serverCompare = this.Server.CompareTo(((Database)other).Server);
                if (serverCompare != 0)
                    return serverCompare;
                return this.Name.CompareTo(((Database)other).Name);
            }
            // Null or any non-Database argument throws, because the type test fails.
            throw new ArgumentException("object is not a Database");
        }
        #endregion
    }


    /// <summary>
    /// Carries the scripts, fetch id, database count and parse flag that go with a fetching event.
    /// </summary>
    public class FetchingEventArgs : EventArgs
    {
        public IList<ScriptRecord> Scripts;
        public int FetchID;
        public int NumDB;
        public bool Parse;
    }

    /// <summary>
    /// Pairs one database and one script with their FetchResult under the fetch id they belong to.
    /// </summary>
    public class FetchedEventArgs : EventArgs
    {
        public int FetchID;
        public Database db;
        public ScriptRecord script;
        public FetchResult result;     
    }

    /// <summary>
    /// Names a result set by its batch number and data set number within a script and a fetch.
    /// </summary>
    public class ResultSetInfo
    {
        public int batchNo;
        public int dataSetNo;
        public ScriptRecord script;
        public int fetchId;
    }

}
