using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Xml.Serialization;

// ZalriLio Namespace for Serialization
using ZalriLio.SQL.Shared;

namespace ZalriLio.SQLMultiScript.Engine
{
	/// <summary>
	/// Class to hold server configuration
	/// </summary>
	public sealed class Server: IZalriLioSerializable
	{
		#region Public Methods

		/// <summary>
		/// Returns a list of databases on the Server.
		/// </summary>
		/// <returns>A list of database names.</returns>
		public List<string> GetDatabases()
		{
			// Set up the return value
			List<string> returnValue = new List<string>();

			// Open the connection
			using (SqlConnection cnnConnection = new SqlConnection(this.ConnectionString))
			{
				// A failure to connect or log in throws out of GetDatabases. Only the two later
				// lookups swallow errors.
				cnnConnection.Open();

				// Retrieve the list of databases
				using (SqlCommand cmdCommand = new SqlCommand("select name from master..sysdatabases", cnnConnection))
				{
					using (SqlDataReader dtrData = cmdCommand.ExecuteReader())
					{
						while (dtrData.Read())
						{
							returnValue.Add(dtrData.GetString(0));
						}
					}
				}

				// Retrieve the server's default database
				try
				{
					// No Initial Catalog is set in the connection string, so db_name() reports the
					// database the login lands in by default. If this query fails, the error is
					// swallowed and DefaultDatabase keeps its previous value, which is "master" on
					// a new instance.
					using (SqlCommand cmdCommand = new SqlCommand("SELECT db_name()", cnnConnection))
					{
						defaultDatabaseName = cmdCommand.ExecuteScalar().ToString();
					}
				}
				catch
				{
				}

				// Retrieve the server's fixed name
				// The name this function is passed could be a Netbios name or an IP address
				try
				{
					// @@SERVERNAME is the name the instance reports for itself, whatever alias,
					// NetBIOS name or IP address was used to reach it. If the query fails, the
					// error is swallowed and FixedServerName keeps its previous value.
					using (SqlCommand cmdCommand = new SqlCommand("SELECT @@SERVERNAME", cnnConnection))
					{
						this.fixedServerName = cmdCommand.ExecuteScalar().ToString();
					}
				}
				catch
				{
				}

				// Close the connection
				cnnConnection.Close();
			}

			// Sort the list
			returnValue.Sort();

			// The names are sorted with the default string comparer, which is culture-sensitive,
			// not in server order.
			return returnValue;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Name of the server
		/// </summary>
		public string ServerName
		{
			get { return serverName; }
			set { serverName = value; }
		}

		/// <summary>
		/// Get the server fixed name for the purpose of comparison
		/// </summary>
		/// <remarks>Internal accessor</remarks>
		internal string FixedServerName
		{
			// This holds the constructor's server name until GetDatabases succeeds. Deserialize
			// never sets it, so on a parameterless or loaded instance it is null until
			// GetDatabases runs.
			get { return fixedServerName; }
		}

		/// <summary>
		/// Use the current Windows account for authentication
		/// </summary>
		public bool IntegratedSecurity
		{
			get { return integratedSecurity; }
			set { integratedSecurity = value; }
		}

		/// <summary>
		/// Username to connect with
		/// </summary>
		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		/// <summary>
		/// Password to connect with
		/// </summary>
		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// Should we save the password?
		/// </summary>
		public bool RememberPassword
		{
			get { return rememberPassword; }
			set { rememberPassword = value; }
		}

		/// <summary>
		/// TCP/IP or Named Pipes
		/// </summary>
		public NetworkProtocol Protocol
		{
			get { return protocol; }
			set { protocol = value; }
		}

		/// <summary>
		/// How long to wait for a connection
		/// </summary>
		public int Timeout
		{
			get { return timeout; }
			set { timeout = value; }
		}

		/// <summary>
		/// How big a packet to send
		/// </summary>
		/// <remarks>512 - 32767</remarks>
		public int PacketSize
		{
			get { return packetSize;}
			set { packetSize = value; }
		}

		/// <summary>
		/// Should the connection be encrypted?
		/// </summary>
		public bool EncryptConnection
		{
			get { return encrypted;}
			set { encrypted = value; }
		}

		/// <summary>
		/// The server's default database
		/// </summary>
		/// <remarks>Updated by GetDatabases</remarks>
		public string DefaultDatabase
		{
			// The value is "master" until GetDatabases runs and its db_name() query succeeds.
			get { return defaultDatabaseName; }
		}

		/// <summary>
		/// Build a connection string from all of the below properties
		/// </summary>
		public string ConnectionString
		{
			get
			{
				SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();

				connectionStringBuilder.DataSource = this.ServerName;
				connectionStringBuilder.IntegratedSecurity = this.IntegratedSecurity;
				// Pooling is off, so every Open makes a new physical connection and logs in again,
				// and every Close ends that session.
				connectionStringBuilder.Pooling = false;

				// Credentials are added only for SQL logins. With integrated security the current
				// Windows account is used and UserName and Password are ignored.
				if (!this.IntegratedSecurity)
				{
					connectionStringBuilder.UserID = this.UserName;
					connectionStringBuilder.Password = this.Password;
				}

				// NetworkProtocol.Default (-1) and any unknown value cast from a file match no
				// case. NetworkLibrary is then left unset and the driver chooses the protocol.
				switch (this.Protocol)
				{
					case NetworkProtocol.AppleTalk:
						connectionStringBuilder.NetworkLibrary = "dbmsadsn";
						break;
					case NetworkProtocol.IPX:
						connectionStringBuilder.NetworkLibrary = "dbmsspxn";
						break;
					case NetworkProtocol.MultiProtocol:
						connectionStringBuilder.NetworkLibrary = "dbmsrpcn";
						break;
					case NetworkProtocol.NamedPipes:
						connectionStringBuilder.NetworkLibrary = "dbnmpntw";
						break;
					case NetworkProtocol.SharedMemory:
						connectionStringBuilder.NetworkLibrary = "dbmslpcn";
						break;
					case NetworkProtocol.TCPIP:
						connectionStringBuilder.NetworkLibrary = "dbmssocn";
						break;
					case NetworkProtocol.VIA:
						connectionStringBuilder.NetworkLibrary = "dbmsgnet";
						break;
				}

				// The value is in seconds, and 0 means wait without limit. The builder rejects
				// negative values.
				connectionStringBuilder.ConnectTimeout = this.Timeout;
				// SqlConnectionStringBuilder range-checks PacketSize and throws for values outside
				// its allowed range. A bad stored value therefore fails when the connection string
				// is built, not when the connection is opened.
				connectionStringBuilder.PacketSize = this.PacketSize;
				connectionStringBuilder.Encrypt = this.EncryptConnection;
                // ApplicationName identifies this tool's sessions in the server's list of
                // connections.
                connectionStringBuilder.ApplicationName = Strings.GetApplicationName();

				return connectionStringBuilder.ToString();
			}
		}

		#endregion

		#region Constructors/Destructors

		/// <summary>
		/// Required for serialization
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Server()
		{
		}

		/// <summary>
		/// Overloaded constructor
		/// </summary>
		/// <param name="serverName"></param>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		public Server(string serverName, string userName, string password)
		{
			// Both names start as the given name, and GetDatabases may later replace the fixed
			// one.
			this.serverName = this.fixedServerName = serverName;
			this.integratedSecurity = false;
			this.userName = userName;
			this.password = password;
		}

		/// <summary>
		/// Overloaded constructor
		/// </summary>
		/// <param name="serverName"></param>
		public Server(string serverName)
		{
			this.serverName = this.fixedServerName = serverName;
			// This is an integrated-security server, so empty credentials are stored.
			this.integratedSecurity = true;
			this.userName = string.Empty;
			this.password = string.Empty;
		}
		#endregion

		#region Private Members

		/// <summary>
		/// Name by which to identify the server
		/// </summary>
		private string serverName;

		/// <summary>
		/// Fixed name of the server hosting this instance
		/// </summary>
		private string fixedServerName;

		/// <summary>
		/// Name of the default database
		/// </summary>
		private string defaultDatabaseName = "master";

		/// <summary>
		/// Use integrated security
		/// </summary>
		private bool integratedSecurity = true;

		/// <summary>
		/// Username for non-integrated logons
		/// </summary>
		private string userName;

		/// <summary>
		/// SQL password
		/// </summary>
		private string password;

		/// <summary>
		/// Should the password be remembered?
		/// </summary>
		private bool rememberPassword = true;

		/// <summary>
		/// Which protocol to connect with
		/// </summary>
		private NetworkProtocol protocol = NetworkProtocol.Default;

		/// <summary>
		/// The connection timeout
		/// </summary>
		private int timeout = 15;

		/// <summary>
		/// The network packet size
		/// </summary>
		private int packetSize = 4096;

		/// <summary>
		/// Should the connection be encrypted?
		/// </summary>
		private bool encrypted = false;

		#endregion

		#region IZalriLioSerializable Members

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="versionId"></param>
		/// <param name="formatter"></param>
		/// <returns></returns>
		public bool Deserialize(int versionId, ISerializeFormatter formatter)
		{
			// Keys and conditions must mirror Serialize exactly. "username" and "savePassword"
			// exist only when integrated security is off, and "password" only when it was
			// remembered. Otherwise password keeps its current value. versionId is not consulted.
			this.serverName = formatter.ReadString("name");
			this.integratedSecurity = formatter.ReadBool("integratedSecurity");

			if (!this.integratedSecurity)
			{
				this.userName = formatter.ReadString("username");
				this.rememberPassword = formatter.ReadBool("savePassword");

				if (this.rememberPassword)
				{
					this.password = formatter.ReadString("password");
				}
			}

			this.timeout = formatter.ReadInt("connectionTimeout");
			// The int is cast without a range check, so an unknown number becomes an enum value
			// that the ConnectionString switch ignores.
			this.protocol = (NetworkProtocol)formatter.ReadInt("protocol");
			this.packetSize = formatter.ReadInt("packetSize");
			this.encrypted = formatter.ReadBool("encrypted");

			return true;
		}

		/// <summary>
		/// Serialize
		/// </summary>
		/// <param name="formatter"></param>
		public void Serialize(ISerializeFormatter formatter)
		{
			formatter.Write("name", this.serverName);
			formatter.Write("integratedSecurity", this.integratedSecurity);

			if (!this.integratedSecurity)
			{
				formatter.Write("username", this.userName);
				formatter.Write("savePassword", this.rememberPassword);

				if (this.rememberPassword)
				{
					// The password is written only for SQL logins that chose to remember it.
					formatter.WriteEncrypted("password", this.password);
				}
			}

			formatter.Write("connectionTimeout", this.timeout);
			formatter.Write("protocol", (int)this.protocol);
			formatter.Write("packetSize", this.packetSize);
			formatter.Write("encrypted", this.encrypted);
		}

		/// <summary>
		/// Version of this object
		/// </summary>
		public int Version
		{
			get { return 1; }
		}

		#endregion
	}

	/// <summary>
	/// Class to represent settings for the application
	/// </summary>
	public sealed class ApplicationOptions: IZalriLioSerializable
	{
		#region Public Methods

		/// <summary>
		/// Return an instance of the object with default values
		/// </summary>
		public static ApplicationOptions Default
		{
			get
			{
				// A new instance is built on every access, so changes a caller makes never affect
				// later defaults or other projects.
				ApplicationOptions returnValue = new ApplicationOptions();

				returnValue.ExecutionTimeout = 0;
				returnValue.BatchSeparator = "GO";
				returnValue.DisplayFormat = DisplayFormat.Grid;
				returnValue.MaximumCharactersPerColumn = 256;
				// 65535 = 2^16 - 1.
				returnValue.MaximumNonXMLDataRetrieved = 65535;
				// 2097152 = 2 * 1024 * 1024, that is 2 MB.
				returnValue.MaximumXMLDataRetrieved = 2097152;
				returnValue.UseParallelExecution = true;
				returnValue.MaximumParallelServers = 5;

				return returnValue;
			}
		}

		#endregion

		#region Private Members

		/// <summary>
		/// The execution timeout for scripts
		/// </summary>
		private int executionTimeout;

		/// <summary>
		/// The batch separator when executing a script
		/// </summary>
		private string batchSeparator;

		/// <summary>
		/// Should the output be in grid or text format
		/// </summary>
		private DisplayFormat displayFormat;

		/// <summary>
		/// The maximum amount of data with which non-XML data will be fetched
		/// </summary>
		private int maximumNonXMLDataRetrieved;

		/// <summary>
		/// The maximum amount of data with which XML data will be fetched
		/// </summary>
		private int maximumXMLDataRetrieved;

		/// <summary>
		/// The maximum number of characters to display per column
		/// </summary>
		private int maximumCharactersPerColumn;

		/// <summary>
		/// Use Parallel Execution by default
		/// </summary>
		private bool useParallelExecution;
		/// <summary>
		/// The maximum number of parallel servers to execute with
		/// </summary>
		private int maximumParallelServers;
		#endregion

		#region Public Properties

		/// <summary>
		/// The execution timeout for scripts
		/// </summary>
		public int ExecutionTimeout
		{
			get { return executionTimeout; }
			set { executionTimeout = value; }
		}

		/// <summary>
		/// The batch separator when executing a script
		/// </summary>
		public string BatchSeparator
		{
			get { return batchSeparator; }
			set { batchSeparator = value; }
		}

		/// <summary>
		/// Should the output be in grid or text format
		/// </summary>
		public DisplayFormat DisplayFormat
		{
			get { return displayFormat; }
			set { displayFormat = value; }
		}

		/// <summary>
		/// The maximum amount of data to be returned for non-XML columns
		/// </summary>
		public int MaximumNonXMLDataRetrieved
		{
			get { return maximumNonXMLDataRetrieved; }
			set { maximumNonXMLDataRetrieved = value; }
		}

		/// <summary>
		/// The maximum amount of data to be returned for XML columns
		/// </summary>
		public int MaximumXMLDataRetrieved
		{
			get { return maximumXMLDataRetrieved; }
			set { maximumXMLDataRetrieved = value; }
		}

		/// <summary>
		/// The maximum number of characters to display per column
		/// </summary>
		public int MaximumCharactersPerColumn
		{
			get { return maximumCharactersPerColumn; }
			set { maximumCharactersPerColumn = value; }
		}

		/// <summary>
		/// Use Parallel Execution if possible
		/// </summary>
		public bool UseParallelExecution
		{
			get { return useParallelExecution; }
			set { useParallelExecution = value; }
		}

		/// <summary>
		/// The maximum number of parallel servers to execute on for "Parallel" queries
		/// </summary>
		public int MaximumParallelServers
		{
			get { return maximumParallelServers; }
			set { maximumParallelServers = value; }
		}

		#endregion

		#region IZalriLioSerializable Members

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="versionId"></param>
		/// <param name="formatter"></param>
		/// <returns></returns>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool Deserialize(int versionId, ISerializeFormatter formatter)
		{
			this.ExecutionTimeout = formatter.ReadInt("executionTimeout");
			this.BatchSeparator = formatter.ReadString("batchSeparator");
			this.DisplayFormat = (DisplayFormat)formatter.ReadInt("displayFormat");
			this.MaximumNonXMLDataRetrieved = formatter.ReadInt("maximumNonXMLDataRetrieved");
			this.MaximumXMLDataRetrieved = formatter.ReadInt("maximumXMLDataRetrieved");
			this.MaximumCharactersPerColumn = formatter.ReadInt("maximumCharactersPerColumn");
			// Files written at versions 1 and 2 lack the parallel settings, so those values come
			// from Default. Serialize always writes them, so any file it saves has them.
			if (versionId > 2)
			{
				this.MaximumParallelServers = formatter.ReadInt("maximumParallelServers");
				this.UseParallelExecution = formatter.ReadBool("useParallelExecution");
			}
			else
			{
				this.MaximumParallelServers = Default.MaximumParallelServers;
				this.UseParallelExecution = Default.UseParallelExecution;
			}

			return true;
		}

		/// <summary>
		/// Serialize
		/// </summary>
		/// <param name="formatter"></param>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void Serialize(ISerializeFormatter formatter)
		{
			formatter.Write("executionTimeout", this.ExecutionTimeout);
			formatter.Write("batchSeparator", this.BatchSeparator);
			formatter.Write("displayFormat", (int)this.DisplayFormat);
			formatter.Write("maximumNonXMLDataRetrieved", this.MaximumNonXMLDataRetrieved);
			formatter.Write("maximumXMLDataRetrieved", this.MaximumXMLDataRetrieved);
			formatter.Write("maximumCharactersPerColumn", this.MaximumCharactersPerColumn);
			formatter.Write("maximumParallelServers", this.MaximumParallelServers);
			formatter.Write("useParallelExecution", this.UseParallelExecution);
		}

		/// <summary>
		/// Version of this object
		/// </summary>
		public int Version
		{
			// When adding a field, raise this number and gate its read in Deserialize on
			// versionId. Files at older versions must still load.
			get { return 3; }
		}

		#endregion
	}

	/// <summary>
	/// Serializable object that represents a MultiScript project
	/// </summary>
	public sealed class Project: IZalriLioSerializable
	{
		#region Private Members

		/// <summary>
		/// Our application's options
		/// </summary>
		private ApplicationOptions options = ApplicationOptions.Default;

		/// <summary>
		/// The scripts
		/// </summary>
		private List<ScriptRecord> scripts = new List<ScriptRecord>();

		/// <summary>
		/// The database list
		/// </summary>
		private DatabaseList databaseList;

		/// <summary>
		/// The filename from which we loaded or saved ourselves
		/// </summary>
		private string filename;

		/// <summary>
		/// What to do when an error is encountered
		/// </summary>
		private ErrorMode errorMode = ErrorMode.StopExecutingOnErringDatabase;
		#endregion

		#region Public Properties

		/// <summary>
		/// Our application's options
		/// </summary>
		public ApplicationOptions Options
		{
			get { return options; }
			set { options = value; }
		}

		/// <summary>
		/// The list of scripts
		/// </summary>
		public List<ScriptRecord> Scripts
		{
			get { return scripts; }
			set { scripts = value; }
		}

		/// <summary>
		/// The selected ScriptRecords
		/// </summary>
		public List<ScriptRecord> SelectedScripts
		{
			get
			{
				// A new list is built on every access. Adding or removing items does not change
				// Scripts, but the records themselves are shared.
				List<ScriptRecord> selectedList = new List<ScriptRecord>();

				foreach (ScriptRecord thisRecord in this.Scripts)
				{
					if (thisRecord.Selected)
					{
						selectedList.Add(thisRecord);
					}
				}

				return selectedList;
			}
		}

		/// <summary>
		/// The database list
		/// </summary>
		public DatabaseList DatabaseList
		{
			get { return databaseList; }
			set { databaseList = value; }
		}

		/// <summary>
		/// What to do when error was encountered
		/// </summary>
		public ErrorMode ErrorMode
		{
			get { return errorMode; }
			set { errorMode = value; }
		}

		/// <summary>
		/// The filename from which we loaded or saved ourselves
		/// </summary>
		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Saves this object to our project file
		/// </summary>
		public void Save()
		{
			// Make sure the directory exists
			if (!Directory.Exists(Path.GetDirectoryName(this.Filename)))
			{
                // Filename must be set before Save is called, because the directory is taken from
                // it.
                Directory.CreateDirectory(Path.GetDirectoryName(this.Filename));
			}

			// Serialize
			XMLSerializeFormatter formatter = new XMLSerializeFormatter();
			formatter.AddType("project", typeof(Project));
			// The root element is written with Project.Version, currently 2.
			formatter.SerializeRootObject(this.Filename, "project", this, this.Version);
		}

		/// <summary>
		/// Load our object from a project file
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static Project Load(string filename)
		{
			// Deserialize
			XMLSerializeFormatter formatter = new XMLSerializeFormatter();
			formatter.AddType("project", typeof(Project));
			// The filename is not stored in the project file, so it is assigned after loading.
			Project returnValue = formatter.DeserializeRootObject(filename, "project", "project") as Project;

			// Save our new filename
			returnValue.Filename = filename;

			return returnValue;
		}

		#endregion

		#region IZalriLioSerializable Members

		/// <summary>
		/// Deserialize data from an ISerializeFormatter
		/// </summary>
		/// <param name="versionId"></param>
		/// <param name="formatter"></param>
		/// <returns></returns>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool Deserialize(int versionId, ISerializeFormatter formatter)
		{
			// Map types
			formatter.AddType("applicationOptions", typeof(ApplicationOptions));
			// These type names must match the ones registered in Serialize, or saved elements
			// cannot be mapped back to types on load.
			formatter.AddType("List_scriptRecord", typeof(List<ScriptRecord>));
			formatter.AddType("scriptRecord", typeof(ScriptRecord));
			formatter.AddType("databaseList", typeof(DatabaseList));

			// Get application settings
			this.options = formatter.ReadObject("applicationOptions") as ApplicationOptions;

			// Get scripts
			this.scripts = formatter.ReadList("scripts") as List<ScriptRecord>;

			// Get database list
			this.databaseList = formatter.ReadObject("databaseList") as DatabaseList;

			// Get the error mode
			if (versionId > 1)
			{
                // Version 1 files have no "errorMode". The field then keeps its initializer,
                // StopExecutingOnErringDatabase.
                this.errorMode = (ErrorMode)formatter.ReadInt("errorMode");
			}

			return true;
		}

		/// <summary>
		/// Serializes data to an ISerializeFormatter
		/// </summary>
		/// <param name="formatter"></param>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void Serialize(ISerializeFormatter formatter)
		{
			// Map types
			formatter.AddType("applicationOptions", typeof(ApplicationOptions));
			formatter.AddType("List_scriptRecord", typeof(List<ScriptRecord>));
			formatter.AddType("scriptRecord", typeof(ScriptRecord));
			formatter.AddType("databaseList", typeof(DatabaseList));

			// Save application settings
			formatter.Write("applicationOptions", typeof(ApplicationOptions), this.options, this.options.Version);

			// Remove any records that aren't saved from being saved to the XML file
			List<ScriptRecord> CleanedScriptList = new List<ScriptRecord>(this.scripts.Count);
			// Records in the UNSAVED state are left out of the file, so they are absent after
			// reload. Only the written copy is filtered; this.scripts is not changed.
			foreach (ScriptRecord sciScript in this.scripts)
			{
				if (sciScript.State != ScriptRecordState.UNSAVED)
				{
					CleanedScriptList.Add(sciScript);
				}
			}

			// Save scriptlist
			formatter.Write("scripts", CleanedScriptList);

			// Save database list
			formatter.Write("databaseList", typeof(DatabaseList), this.databaseList, this.databaseList == null ? 0 : this.databaseList.Version);

			// Save error mode
			formatter.Write("errorMode", (int)this.errorMode);
		}

		/// <summary>
		/// Version of this object
		/// </summary>
		public int Version
		{
			// Version 2 added "errorMode". Deserialize reads it only when versionId > 1.
			get { return 2; }
		}

		#endregion
	}

	/// <summary>
	/// Specifies how results of queries should be displayed.
	/// </summary>
	public enum DisplayFormat
	{
		/// <summary>
		/// Grid display format.
		/// </summary>
		Grid,
		/// <summary>
		/// Text display format.
		/// </summary>
		Text
	}

	/// <summary>
	/// Specifies the network protocol to use when making a connection to SQL Server.
	/// </summary>
	public enum NetworkProtocol
	{
		/// <summary>
		/// The network protocol will be specified by the driver.
		/// </summary>
		Default                 = -1,
		/// <summary>
		/// The Shared Memory protocol will be used.
		/// </summary>
		SharedMemory    = 0,
		/// <summary>
		/// The Named Pipes protocol will be used.
		/// </summary>
		NamedPipes          = 1,
		/// <summary>
		/// The TCP/IP protocol will be used.
		/// </summary>
		TCPIP                   = 2,
		/// <summary>
		/// The IPX protocol will be used.
		/// </summary>
		IPX                         = 3,
		/// <summary>
		/// The Multi-Protocol protocol will be used.
		/// </summary>
		MultiProtocol   = 4,
		/// <summary>
		/// The Apple Talk protocol will be used.
		/// </summary>
		AppleTalk           = 5,
		/// <summary>
		/// The VIA protocol will be used.
		/// </summary>
		VIA                         = 6
	}

	/// <summary>
	/// Fetch result progress enumeration
	/// </summary>
	public enum FetchResult
	{
		/// <summary>
		/// Server Error
		/// </summary>
		Error,
		/// <summary>
		/// User Cancelled
		/// </summary>
		Cancelled,
		/// <summary>
		/// Fetch succeeded
		/// </summary>
		Success,
		/// <summary>
		/// Fetch Running
		/// </summary>
		Running
	}

	/// <summary>
	/// Script Record State
	/// </summary>
	public enum ScriptRecordState
	{
		/// <summary>
		/// Unsaved
		/// </summary>
		UNSAVED,
		/// <summary>
		/// Saved
		/// </summary>
		SAVED,
		/// <summary>
		/// Error in database - cannot write back to database
		/// </summary>
		ERROR,
		/// <summary>
		/// Script is read only because of insufficient permissions
		/// </summary>
		READONLY
	}

	/// <summary>
	/// Error Mode
	/// </summary>
	public enum ErrorMode
	{
		/// <summary>
		/// Continue executing on destination
		/// </summary>
		ContinueExecuting,
		/// <summary>
		/// Skip to next script on destination
		/// </summary>
		SkipScriptOnErringDatabase,
		/// <summary>
		/// Stop executing scripts on erring destination
		/// </summary>
		StopExecutingOnErringDatabase,
		/// <summary>
		/// Stop executing scripts on ALL destinations
		/// </summary>
		StopExecutingOnAllDatabases
	}

	/// <summary>
	/// Script Batch Splitter
	/// </summary>
	public sealed partial class ScriptBatchSplitter: System.Collections.Generic.IEnumerator<string>
	{
		#region struct pair

		private partial struct pair
		{
			public pair(StateType type, int startPos, int length)
			{
				this.type = type;
				startIndex = startPos;
				this.length = length;
			}

			public override string ToString()
			{
				// The end is exclusive. For example, startIndex 10 and length 15 print as "<type>:
				// 10 -> 25".
				return String.Format("{0}: {1} -> {2}", this.type, startIndex, startIndex + this.length);
			}
		}
		#endregion
	}
}
