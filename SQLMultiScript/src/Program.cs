/*
 * Starts the application and holds its process-wide state as static members. The static
 * constructor wires the licence-change reset and the unhandled-exception reporters before Main
 * runs. Main shows a splash screen, picks a folder for a per-run database file, and keeps an
 * Engine over that file alive for as long as the main form's message loop runs. Project, settings,
 * skin manager and licence are created lazily on first read. The server limit derived from the
 * licence is cached until SetLicence raises LicenceChanged. Form layouts, splitter positions and
 * the last folder are kept under one per-user registry key.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using ZalriLio.SQLMultiScript.Engine;
using ZalriLio.SQL.Controls.Help;
using ZalriLio.Licensing.Client;

internal static class Program
{
	//string to store the path to our temporary files
	private static string m_BaseDataPath;

	//application wide objects
	private static ZalriLio.SQLMultiScript.Engine.Engine m_Engine;
	private static Project m_CurrentProject;
	private static Licence m_Licence;
	/// <summary>
	/// Holds the cached result of ServerLimit: -2 means not yet computed, -1 means unlimited, 0
	/// means no servers, and a positive value is the server count.
	/// </summary>
	private static int serverLimit = -2;
	private static bool isStandardSerial = false;

	/// <summary>
	/// SetLicence raises this event. Its first subscriber is OnLicenceChanged, added in the static
	/// constructor, so every licence change clears the cached server limit.
	/// </summary>
	private static EventHandler LicenceChanged;

	[System.Runtime.InteropServices.DllImport("user32.dll")]
	private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

	///<summary>
	/// In <see cref="Program"/> we need to hook up the event handlers
	///</summary>
	static Program()
	{
		// The static constructor runs before Main executes, so both exception hooks are in place
		// before any form is created.
		LicenceChanged += new EventHandler(OnLicenceChanged);
		AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(
			CurrentDomain_UnhandledException);
		// ThreadException covers exceptions escaping UI event handlers on the message loop, and
		// UnhandledException covers other threads. Both route to ShowExceptionMessage.
		System.Windows.Forms.Application.ThreadException += new 
			System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
	}

	private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
	{
		ShowExceptionMessage(e.Exception);
	}

	private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		ShowExceptionMessage(e.ExceptionObject as Exception);
	}

	private static void ShowExceptionMessage(Exception e) {
		try {
			// The event-log write has its own try so that a failure there still lets the error
			// dialog show. The outer catch keeps this handler from throwing again while it
			// reports.
			try {
				string eventLogMessage = 
					String.Format("SQL Multi Script has encountered a problem. Details are as follows:\n\n{0}\n\n{1}", 
					e.Message, 
					e.StackTrace);

				System.Diagnostics.EventLog.WriteEntry("SQL Multi Script", eventLogMessage, EventLogEntryType.Error);
			} catch {}

			SQLMultiScript.BadJujuForm.ShowDialog(e);
		} catch {}
	}

	private static void OnLicenceChanged(object sender, EventArgs e)
	{
		// Clear the server limit so it'll be re-read
		serverLimit = -2;
	}

	// Run the application
	[STAThread]
	private static void Main()
	{
		System.Windows.Forms.Application.EnableVisualStyles();
		System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
		ToolStripManager.RenderMode = ToolStripManagerRenderMode.System;

		SplashForm loadForm = new SplashForm();
		loadForm.Show();
		loadForm.WaitUntilDone();

		// A new GUID per run gives each running instance its own database file, for example
		// SqlMultiScript-<guid>.db3.
		string tempFilename = String.Format("SqlMultiScript-{0}.db3", Guid.NewGuid());

		// When the RGTEMP environment variable is set, it chooses the data folder. If it is not
		// set, or that folder cannot be created or written, a subfolder of the user temp path is
		// used instead.
		string multiscriptTempFolder = Environment.GetEnvironmentVariable("RGTEMP");

		if (!String.IsNullOrEmpty(multiscriptTempFolder)) {
			try {
				Directory.CreateDirectory(multiscriptTempFolder);
				//quickly check that we can write to this file
				using (File.Create(Path.Combine(multiscriptTempFolder, tempFilename))) {}
				m_BaseDataPath = multiscriptTempFolder;
			} catch (Exception) {
				m_BaseDataPath = Path.Combine(Path.GetTempPath(), "Fabrikam");
			}
		} else {
			m_BaseDataPath = Path.Combine(Path.GetTempPath(), "Fabrikam");
		}

		//run the application
		using (m_Engine = new ZalriLio.SQLMultiScript.Engine.Engine(Path.Combine(m_BaseDataPath, tempFilename))) {
			MainForm theFrm;
			
			// m_Engine is already assigned when MainForm is constructed. The using disposes the
			// Engine only after Application.Run returns, once the main form has closed.
			theFrm = new MainForm();

			// The splash screen stays visible while MainForm is constructed and is disposed just
			// before the message loop starts.
			loadForm.Hide();
			loadForm.Dispose();

			System.Windows.Forms.Application.AddMessageFilter(new MouseWheelFilter());

			System.Windows.Forms.Application.Run(theFrm);
		}
	}

	// Static Methods

	/// <summary>
	/// Gets the current project. If there is no open project one is created, opened and returned.
	/// </summary>
	/// <returns>The open project</returns>
	public static Project CurrentProject
	{
		get
		{
			// On first read the project is loaded from Project.sms in the data file folder. A
			// missing file, or any exception while loading, yields an empty Project instead.
			if (m_CurrentProject == null)
			{
				// Get the project file location
				string projectFile = System.IO.Path.Combine(MultiScriptApplication.DataFilePath, "Project.sms");
				try
				{
					if(System.IO.File.Exists(projectFile))
					{
						m_CurrentProject = Project.Load(projectFile);
					}
					else
					{
						m_CurrentProject = new Project();
					}
				}
				catch
				{
					m_CurrentProject = new Project();
				}
				// Filename is set in every case, so a new or fallback project still carries the
				// Project.sms path.
				m_CurrentProject.Filename = projectFile;
			}
			return m_CurrentProject;
		}
	}


	/// <summary>
	/// Gets the application settings object
	/// </summary>
	public static AppState ApplicationSettings
	{
		get
		{
			if(m_applicationSettings == null)
			{
				m_applicationSettings = new AppState();
			}
			return m_applicationSettings;
		}
	}

	/// <summary>
	/// Gets the skin manager shared by the spinner panels
	/// </summary>
	internal static ZalriLio.SQL.Controls.SkinManager SharedSkinManager
	{
		get
		{
			if(m_SharedSkinManager == null)
			{
				m_SharedSkinManager = new ZalriLio.SQL.Controls.SkinManager();
			}
			return m_SharedSkinManager;
		}
	}

	/// <summary>
	/// Gets the Engine
	/// </summary>
	public static ZalriLio.SQLMultiScript.Engine.Engine Engine
	{
		get
		{
			return m_Engine;
		}
	}

	/// <summary>
	/// Restores the location of a form from the registry
	/// </summary>
	internal static void RestoreFormLayout(System.Windows.Forms.Form form)
	{
		// Each form's layout is stored under its own key built from form.Name, so two forms with
		// the same Name share one saved layout.
		ZalriLio.SQL.Controls.FormLayout layout = 
			ZalriLio.SQL.Controls.FormLayout.LoadFromRegistry("Software\\ZalriLio\\SQL Multi Script 1\\UI\\" + form.Name, 
			true, 
			null);
		layout.RestoreLayout(form);
	}

	internal static bool FirstTime
	{
		get
		{
			try
			{
				// Check to see if the app has been used before for this user
				using (RegistryKey settings = Registry.CurrentUser.OpenSubKey("Software\\ZalriLio\\SQL Multi Script 1", 
					false))
				{
					// A missing key means the user has not run the application before. Any error
					// while reading the registry is also treated as a first run.
					return settings == null;
				}
			}
			catch
			{
				return true;
			}
		}
	}

	internal static void RestoreFormLayoutFromOwner(System.Windows.Forms.Form form, System.Windows.Forms.Form masterForm)
	{
		ZalriLio.SQL.Controls.FormLayout layout = ZalriLio.SQL.Controls.FormLayout.LoadFromRegistry(
			"Software\\ZalriLio\\SQL Multi Script 1\\UI\\" + form.Name, false, masterForm);
		layout.RestoreLayout(form);
	}

	internal static void SaveFormLayout(System.Windows.Forms.Form form, bool forceToFront)
	{
		// With forceToFront, a minimized form is maximized first, so its layout is not captured
		// and written in the minimized state.
		if (forceToFront) {
			if (form.WindowState == FormWindowState.Minimized) {
				form.WindowState = FormWindowState.Maximized;
			}
		}
		ZalriLio.SQL.Controls.FormLayout layout = new ZalriLio.SQL.Controls.FormLayout(form);
		layout.PersistToRegistry("Software\\ZalriLio\\SQL Multi Script 1\\UI\\" + form.Name, true);
	}

	/// <summary>
	/// Saves the location of a splitter control
	/// </summary>
	/// <param name="splitter"></param>
	/// <param name="name"></param>
	internal static void SaveSplitterDistance(System.Windows.Forms.SplitContainer splitter, string name)
	{
		RegistryKey settings = null;
		try
		{
			// The key is opened writable and created if missing, and the distance is stored as a
			// DWORD. Any error is swallowed, and the finally block closes whichever key was
			// obtained.
			settings = 
			Registry.CurrentUser.OpenSubKey("Software\\ZalriLio\\SQL Multi Script 1\\UI\\Splitters\\" + name, true);
			if(settings == null) 
				settings = 
					Registry.CurrentUser.CreateSubKey("Software\\ZalriLio\\SQL Multi Script 1\\UI\\Splitters\\" + name);

			settings.SetValue("SplitDistance", splitter.SplitterDistance, RegistryValueKind.DWord);
		}
		catch
		{
		}
		finally
		{
			if(settings != null)
				settings.Close();
		}
	}

	/// <summary>
	/// Restores the position of a splitter
	/// </summary>
	/// <param name="splitter"></param>
	/// <param name="name"></param>
	internal static void RestoreSplitterDistance(System.Windows.Forms.SplitContainer splitter, string name)
	{
		try
		{
			using (RegistryKey settings = 
				   Registry.CurrentUser.OpenSubKey("Software\\ZalriLio\\SQL Multi Script 1\\UI\\Splitters\\" + name, 
				   false))
			{
				if(settings != null)
				{
					object value = settings.GetValue("SplitDistance");
					int position = 0;
					// The value goes through ToString and TryParse, so a missing or non-integer
					// value leaves the splitter where it is. An exception from setting the
					// distance is swallowed by the catch below.
					if(value != null && int.TryParse(value.ToString(), out position))
					{
						splitter.SplitterDistance = position;
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Returns the first other process whose name matches this one, or null when this is the only
	/// one.
	/// </summary>
	private static Process getRunningInstance()
	{
		Process currentProcess = Process.GetCurrentProcess();
		Process[] sameNameProcesses = Process.GetProcessesByName(currentProcess.ProcessName);

		foreach (Process processItem in sameNameProcesses) 
		{
			if (processItem.Id != currentProcess.Id) 
			{
				return processItem;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the assembly title with spaces removed, for example "My Tool" becomes "MyTool". The
	/// result is an empty string when the assembly has no title attribute.
	/// </summary>
	private static string getProductTitle(Assembly assembly)
	{
		string productTitle = string.Empty;

		// Find an 'AssemblyTitle' attribute on assembly.
		object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
		if (attributes.Length > 0) 
		{
			AssemblyTitleAttribute assemblyTitleAttribute = attributes[0] as AssemblyTitleAttribute;
            
			if (assemblyTitleAttribute !=  null) 
			{
				productTitle = assemblyTitleAttribute.Title;

				if (productTitle != null)
				{
					// Remove any space characters from the product title
					productTitle = productTitle.Replace(" ", "");
				}
			}
		}
		return productTitle;
	}

	/// <summary>
	/// Returns the release associated with the parameter assembly.
	/// </summary>
	/// <param name="assembly">The assembly from which the assembly version will be obtained.</param>
	/// <returns></returns>
	private static string getProductVersion(Assembly assembly)
	{
		return assembly.GetName().Version.Minor.ToString();
	}

	/// <summary>
	/// Gets the current licence
	/// </summary>
	internal static Licence Licence
	{
		get
		{
			// The first read loads the licence through LoadLicence, which calls SetLicence. That
			// fires LicenceChanged, which resets the cached server limit.
			if(m_Licence == null)
				LoadLicence();

			return m_Licence;
		}
	}

	internal static void SetLicence(Licence licence)
	{
		m_Licence = licence;
		// Handlers receive a null sender and null event args.
		if(LicenceChanged != null)
			LicenceChanged(null, null);
	}

	/// <summary>
	/// Synchronized on a static method locks on the Program type, so adding and removing handlers
	/// are serialized with one another.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	internal static void AddLicenceChangedHandler(EventHandler handler)
	{
		LicenceChanged += handler;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	internal static void RemoveLicenceChangedHandler(EventHandler handler)
	{
		LicenceChanged -= handler;
	}

	internal static void LoadLicence()
	{
		m_Licence = null;
		SetLicence(Licence.GetLicence(16, "SQL Multi Script", 1, 0, "Blob2"));
	}

	/// <summary>
	/// Gets the number of servers licenced
	/// -1 will mean unlimited
	/// 0 will mean invlid licence
	/// </summary>
	internal static int ServerLimit
	{
		get
		{
			// Any value at or below -2 means the limit has not been computed yet. An unactivated
			// licence gets -1 while the trial has not expired and 0 otherwise. An activated
			// licence is decoded from its edition below.
			if(serverLimit <= -2)
			{
				Licence licence = Licence;
				if(!licence.Activated)
				{
					if(licence.TrialStatus == TrialStatus.NotExpired)
						serverLimit = -1;
					else
						serverLimit = 0;
				}
				else
				{
					string edition = licence.Edition;
					int editionLimit;
					// For the standard edition the limit is the second dash-separated digit group
					// of the serial. For example, serial 12-5-34-AB is replaced by 5, giving 5
					// servers, while a group of 0 means unlimited.
					if(edition.Equals("standard", StringComparison.InvariantCultureIgnoreCase))
					{
						System.Text.RegularExpressions.Regex sn = 
							new System.Text.RegularExpressions.Regex(@"[0-9]*-([0-9]*)-[0-9]*-.*");
						string replacement = sn.Replace(licence.SerialNumber, "$1");
						int limit = int.Parse(replacement);

						if (limit == 0) 
						{
							serverLimit = -1;
						} 
						else 
						{
							serverLimit = limit;
						}
						isStandardSerial = true;
					}
					else if(edition.StartsWith("L", StringComparison.InvariantCultureIgnoreCase))
					{
						// An edition such as L25 (letter case ignored) gives 25 servers. If the
						// text after L is not an integer, serverLimit stays -2 and is computed
						// again on the next read.
						int limit = 0;
						if(int.TryParse(edition.Substring("L".Length),out limit))
						{
							serverLimit = limit;
						}
					}
					else if(edition.Equals("Unlimited", StringComparison.InvariantCultureIgnoreCase))
					{
						serverLimit = -1;
					}
					else if(int.TryParse(edition, out editionLimit))
					{
						// For numeric editions, 999999 means unlimited. Values from 10000 to 10999
						// hold the count as an offset, so 10025 gives 25. Any other number gives
						// 0. An edition that matches none of the branches leaves serverLimit at
						// -2.
						if(editionLimit == 999999)
						{
							serverLimit = -1;
						}
						else if(editionLimit >= 10000 && editionLimit < 11000)
						{
							serverLimit = editionLimit - 10000;
						}
						else
						{
							serverLimit = 0;
						}
					}
				}
			}
			return serverLimit;
		}
	}

	public static bool IsStandardSerial
	{
		get
		{
			// isStandardSerial is only set while ServerLimit is being computed, so the computation
			// is forced here when the limit is still -2.
			if (serverLimit == -2)
			{
				int limit = ServerLimit;
			}
			return isStandardSerial;
		}
	}

	/// <summary>
	/// Gets the last folder path used for loading/saving files
	/// </summary>
	internal static string LastFolderPath
	{
		get
		{
			try
			{
				// Registry key names ignore case, so this is the same key that FirstTime checks. A
				// missing key or value, or any error, falls back to the user's Personal folder.
				using (RegistryKey settings = 
					Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ZalriLio\SQL Multi Script 1", false))
				{
					if(settings == null) 
						return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
					else return settings.GetValue("LastFolderPath", 
							 Environment.GetFolderPath(Environment.SpecialFolder.Personal)).ToString();
				}
			}
			catch
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
		}
	}

	internal static void SetLastFolderPath(string path)
	{
		// A null path is ignored. Only errors while closing the key are swallowed; an error while
		// opening, creating or writing the key reaches the caller.
		if(path == null)
			return;

		RegistryKey settings = null;
		try
		{
			settings = 
				Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ZalriLio\SQL Multi Script 1", true);
			if(settings == null) 
				settings = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ZalriLio\SQL Multi Script 1");

			settings.SetValue("LastFolderPath", path);
		}

		finally
		{
			try
			{
				if(settings != null)
					settings.Close();
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// These are the backing fields for ApplicationSettings and SharedSkinManager, each created on
	/// its first read.
	/// </summary>
	private static AppState m_applicationSettings;
	private static ZalriLio.SQL.Controls.SkinManager m_SharedSkinManager;
}
