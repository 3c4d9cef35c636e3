/*
 * Edits one server's connection details and writes them to a Server. The Server setter fills the
 * inputs and ApplyCredentials copies them back. UpdateInputs keeps the inputs' enabled state in
 * step with three things: ControlsEnabled, AllowIntegrated and the chosen authentication method.
 * UpdateStatus decides what the status line shows from three flags: Working, ShowError and
 * InformativeText. The network protocol has no input of its own; it is carried unchanged from the
 * Server setter or the Protocol property through to ApplyCredentials.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZalriLio.SQLMultiScript.Engine;

/// <summary>
/// Entry of a server's connection details: the server name, Windows or SQL Server authentication,
/// the login and password, and a status line that shows a connection test working or its error.
/// </summary>
internal sealed class ConnectionPropertiesControl : UserControl
{
	#region Private data members

	private System.ComponentModel.IContainer components = null;
	private TableLayoutPanel layoutPanel;
	private Label titleLabel;
	private Label serverLabel;
	private TextBox serverTextBox;
	private Label authenticationLabel;
	private RadioButton windowsRadioButton;
	private RadioButton sqlRadioButton;
	private Label loginLabel;
	private TextBox loginTextBox;
	private Label passwordLabel;
	private TextBox passwordTextBox;
	private FlowLayoutPanel statusPanel;
	private ProgressBar workingProgressBar;
	private PictureBox errorPictureBox;
	private Label statusLabel;

	/// <summary>
	/// No input changes this value; it is only passed through from what was loaded or set.
	/// </summary>
	private NetworkProtocol m_Protocol = NetworkProtocol.Default;
	private bool m_AllowIntegrated = true;
	private bool m_ControlsEnabled = true;
	/// <summary>
	/// These three flags are read together by UpdateStatus, and each setter calls it again, so the
	/// order in which they are set does not matter.
	/// </summary>
	private bool m_Working;
	private bool m_ShowError;
	private bool m_InformativeText;

	#endregion

	/// <summary>
	/// Raised when the authentication method or the login changes, so the owner can tell whether
	/// enough has been entered to connect.
	/// </summary>
	public event EventHandler AuthenticationMethodChanged;

	public ConnectionPropertiesControl()
	{
		InitializeComponent();

		errorPictureBox.Image = SystemIcons.Error.ToBitmap();
		// Both updates run once, so the first display matches the designer defaults. Windows
		// authentication is checked, so the login and password start disabled, and with no status
		// flag set the status line starts hidden.
		UpdateInputs();
		UpdateStatus();
	}

	#region Public properties

	/// <summary>
	/// Fills the entry with a server's name, authentication, login, password and protocol.
	/// </summary>
	public Server Server
	{
		set
		{
			serverTextBox.Text = value.ServerName;
			// A server that asks for integrated security is shown with SQL Server authentication
			// when AllowIntegrated is false. Its login and password are still loaded below.
			if (value.IntegratedSecurity && m_AllowIntegrated)
				windowsRadioButton.Checked = true;
			else
				sqlRadioButton.Checked = true;
			// Setting the login text raises TextChanged, so loading a server raises
			// AuthenticationMethodChanged as well.
			loginTextBox.Text = value.UserName;
			passwordTextBox.Text = value.Password;
			m_Protocol = value.Protocol;
		}
	}

	/// <summary>
	/// The heading above the entry; none is shown when empty.
	/// </summary>
	public string Title
	{
		get { return titleLabel.Text; }
		set
		{
			titleLabel.Text = value;
			// A null or empty title hides the label instead of showing a blank line.
			titleLabel.Visible = !String.IsNullOrEmpty(value);
		}
	}

	/// <summary>
	/// When true the server name can be read but not changed.
	/// </summary>
	public bool ReadOnlyServer
	{
		get { return serverTextBox.ReadOnly; }
		set { serverTextBox.ReadOnly = value; }
	}

	/// <summary>
	/// Whether Windows authentication may be chosen. When it may not, SQL Server authentication is
	/// used.
	/// </summary>
	public bool AllowIntegrated
	{
		get { return m_AllowIntegrated; }
		set
		{
			m_AllowIntegrated = value;
			// Checking the SQL button unchecks the Windows one, because they share a parent.
			// UpdateInputs then disables the Windows button.
			if (!value)
				sqlRadioButton.Checked = true;
			UpdateInputs();
		}
	}

	/// <summary>
	/// True when Windows authentication is chosen
	/// </summary>
	public bool Integrated
	{
		get { return windowsRadioButton.Checked; }
	}

	public string SqlLogin
	{
		get { return loginTextBox.Text; }
		set { loginTextBox.Text = value; }
	}

	public int MaxLoginLength
	{
		get { return loginTextBox.MaxLength; }
		set { loginTextBox.MaxLength = value; }
	}

	/// <summary>
	/// The network protocol handed on to the server by ApplyCredentials
	/// </summary>
	public NetworkProtocol Protocol
	{
		get { return m_Protocol; }
		set { m_Protocol = value; }
	}

	/// <summary>
	/// Enables or disables every input together, for example while a connection test runs.
	/// </summary>
	public bool ControlsEnabled
	{
		get { return m_ControlsEnabled; }
		set
		{
			m_ControlsEnabled = value;
			UpdateInputs();
		}
	}

	/// <summary>
	/// The text of the status line
	/// </summary>
	public string StatusText
	{
		get { return statusLabel.Text; }
		set { statusLabel.Text = value; }
	}

	/// <summary>
	/// Shows the status line with a progress bar, as work such as a connection test runs. It takes
	/// precedence over the error state.
	/// </summary>
	public bool Working
	{
		get { return m_Working; }
		set
		{
			m_Working = value;
			UpdateStatus();
		}
	}

	/// <summary>
	/// Shows the status line as an error, in red with an error icon
	/// </summary>
	public bool ShowError
	{
		get { return m_ShowError; }
		set
		{
			m_ShowError = value;
			UpdateStatus();
		}
	}

	/// <summary>
	/// Shows the status text as plain information when neither working nor in error
	/// </summary>
	public bool InformativeText
	{
		get { return m_InformativeText; }
		set
		{
			m_InformativeText = value;
			UpdateStatus();
		}
	}

	/// <summary>
	/// How far the status line, where a connection test shows its progress, is indented
	/// </summary>
	public int TestButtonIndent
	{
		get { return statusPanel.Padding.Left; }
		// The whole padding is replaced, so any top, right or bottom padding becomes zero.
		set { statusPanel.Padding = new Padding(value, 0, 0, 0); }
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Copies what was entered onto the server: its name, authentication, login, password and
	/// protocol. Windows authentication stores an empty login and password.
	/// </summary>
	public void ApplyCredentials(Server server)
	{
		// Surrounding spaces are dropped from the name. A name that is only spaces becomes empty,
		// and callers such as ListDatabasesButton_Click test for that.
		server.ServerName = serverTextBox.Text.Trim();
		server.IntegratedSecurity = Integrated;
		if (Integrated)
		{
			server.UserName = String.Empty;
			server.Password = String.Empty;
		}
		else
		{
			server.UserName = loginTextBox.Text;
			server.Password = passwordTextBox.Text;
		}
		server.Protocol = m_Protocol;
	}

	#endregion

	#region Private methods

	private void UpdateInputs()
	{
		serverTextBox.Enabled = m_ControlsEnabled;
		windowsRadioButton.Enabled = m_ControlsEnabled && m_AllowIntegrated;
		sqlRadioButton.Enabled = m_ControlsEnabled;
		// The login and password belong to SQL Server authentication only.
		loginTextBox.Enabled = passwordTextBox.Enabled = m_ControlsEnabled && !Integrated;
		// The labels follow only the method and not ControlsEnabled. Disabling the whole control
		// leaves them looking as they did before.
		loginLabel.Enabled = passwordLabel.Enabled = !Integrated;
	}

	private void UpdateStatus()
	{
		// The line is shown if any flag is set. With Working and ShowError both true, it shows the
		// progress bar, no icon and the normal text colour, because Working wins.
		statusPanel.Visible = m_Working || m_ShowError || m_InformativeText;
		workingProgressBar.Visible = m_Working;
		errorPictureBox.Visible = m_ShowError && !m_Working;
		statusLabel.ForeColor = (m_ShowError && !m_Working) ? Color.Red : SystemColors.ControlText;
	}

	private void OnAuthenticationMethodChanged()
	{
		if (AuthenticationMethodChanged != null)
			AuthenticationMethodChanged(this, EventArgs.Empty);
	}

	private void sqlRadioButton_CheckedChanged(object sender, EventArgs e)
	{
		// Both buttons change together, so only this one reports the change.
		UpdateInputs();
		// CheckedChanged fires both when this button is checked and when it is unchecked, so one
		// handler covers both directions.
		OnAuthenticationMethodChanged();
	}

	private void loginTextBox_TextChanged(object sender, EventArgs e)
	{
		// This runs on every keystroke in the login box, not only when the box loses focus.
		OnAuthenticationMethodChanged();
	}

	#endregion

	#region Dispose Pattern

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null)) { components.Dispose(); }
		base.Dispose(disposing);
	}

	#endregion

	#region Component Designer generated code

	private void InitializeComponent()
	{
		this.layoutPanel = new System.Windows.Forms.TableLayoutPanel();
		this.titleLabel = new System.Windows.Forms.Label();
		this.serverLabel = new System.Windows.Forms.Label();
		this.serverTextBox = new System.Windows.Forms.TextBox();
		this.authenticationLabel = new System.Windows.Forms.Label();
		this.windowsRadioButton = new System.Windows.Forms.RadioButton();
		this.sqlRadioButton = new System.Windows.Forms.RadioButton();
		this.loginLabel = new System.Windows.Forms.Label();
		this.loginTextBox = new System.Windows.Forms.TextBox();
		this.passwordLabel = new System.Windows.Forms.Label();
		this.passwordTextBox = new System.Windows.Forms.TextBox();
		this.statusPanel = new System.Windows.Forms.FlowLayoutPanel();
		this.workingProgressBar = new System.Windows.Forms.ProgressBar();
		this.errorPictureBox = new System.Windows.Forms.PictureBox();
		this.statusLabel = new System.Windows.Forms.Label();
		this.layoutPanel.SuspendLayout();
		this.statusPanel.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.errorPictureBox)).BeginInit();
		this.SuspendLayout();
		// 
		// layoutPanel
		// 
		this.layoutPanel.ColumnCount = 2;
		this.layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.layoutPanel.Controls.Add(this.titleLabel, 0, 0);
		this.layoutPanel.Controls.Add(this.serverLabel, 0, 1);
		this.layoutPanel.Controls.Add(this.serverTextBox, 1, 1);
		this.layoutPanel.Controls.Add(this.authenticationLabel, 0, 2);
		this.layoutPanel.Controls.Add(this.windowsRadioButton, 1, 2);
		this.layoutPanel.Controls.Add(this.sqlRadioButton, 1, 3);
		this.layoutPanel.Controls.Add(this.loginLabel, 0, 4);
		this.layoutPanel.Controls.Add(this.loginTextBox, 1, 4);
		this.layoutPanel.Controls.Add(this.passwordLabel, 0, 5);
		this.layoutPanel.Controls.Add(this.passwordTextBox, 1, 5);
		this.layoutPanel.Controls.Add(this.statusPanel, 0, 6);
		this.layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.layoutPanel.Location = new System.Drawing.Point(0, 0);
		this.layoutPanel.Name = "layoutPanel";
		this.layoutPanel.RowCount = 7;
		this.layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.layoutPanel.Size = new System.Drawing.Size(381, 186);
		this.layoutPanel.TabIndex = 0;
		// 
		// titleLabel
		// 
		this.titleLabel.AutoSize = true;
		this.layoutPanel.SetColumnSpan(this.titleLabel, 2);
		this.titleLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.titleLabel.Location = new System.Drawing.Point(3, 0);
		this.titleLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 6);
		this.titleLabel.Name = "titleLabel";
		this.titleLabel.Size = new System.Drawing.Size(0, 13);
		this.titleLabel.TabIndex = 0;
		this.titleLabel.Visible = false;
		// 
		// serverLabel
		// 
		this.serverLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.serverLabel.AutoSize = true;
		this.serverLabel.Location = new System.Drawing.Point(3, 7);
		this.serverLabel.Name = "serverLabel";
		this.serverLabel.Size = new System.Drawing.Size(41, 13);
		this.serverLabel.TabIndex = 1;
		this.serverLabel.Text = "&Server:";
		// 
		// serverTextBox
		// 
		this.serverTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.serverTextBox.Location = new System.Drawing.Point(97, 3);
		this.serverTextBox.Name = "serverTextBox";
		this.serverTextBox.Size = new System.Drawing.Size(281, 21);
		this.serverTextBox.TabIndex = 2;
		// 
		// authenticationLabel
		// 
		this.authenticationLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.authenticationLabel.AutoSize = true;
		this.authenticationLabel.Location = new System.Drawing.Point(3, 32);
		this.authenticationLabel.Name = "authenticationLabel";
		this.authenticationLabel.Size = new System.Drawing.Size(80, 13);
		this.authenticationLabel.TabIndex = 3;
		this.authenticationLabel.Text = "Authentication:";
		// 
		// windowsRadioButton
		// 
		this.windowsRadioButton.AutoSize = true;
		this.windowsRadioButton.Checked = true;
		this.windowsRadioButton.Location = new System.Drawing.Point(97, 30);
		this.windowsRadioButton.Name = "windowsRadioButton";
		this.windowsRadioButton.Size = new System.Drawing.Size(140, 17);
		this.windowsRadioButton.TabIndex = 4;
		this.windowsRadioButton.TabStop = true;
		this.windowsRadioButton.Text = "&Windows authentication";
		this.windowsRadioButton.UseVisualStyleBackColor = true;
		// 
		// sqlRadioButton
		// 
		this.sqlRadioButton.AutoSize = true;
		this.sqlRadioButton.Location = new System.Drawing.Point(97, 53);
		this.sqlRadioButton.Name = "sqlRadioButton";
		this.sqlRadioButton.Size = new System.Drawing.Size(153, 17);
		this.sqlRadioButton.TabIndex = 5;
		this.sqlRadioButton.Text = "S&QL Server authentication";
		this.sqlRadioButton.UseVisualStyleBackColor = true;
		this.sqlRadioButton.CheckedChanged += new System.EventHandler(this.sqlRadioButton_CheckedChanged);
		// 
		// loginLabel
		// 
		this.loginLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.loginLabel.AutoSize = true;
		this.loginLabel.Location = new System.Drawing.Point(3, 80);
		this.loginLabel.Name = "loginLabel";
		this.loginLabel.Size = new System.Drawing.Size(36, 13);
		this.loginLabel.TabIndex = 6;
		this.loginLabel.Text = "&Login:";
		// 
		// loginTextBox
		// 
		this.loginTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.loginTextBox.Location = new System.Drawing.Point(97, 76);
		this.loginTextBox.Name = "loginTextBox";
		this.loginTextBox.Size = new System.Drawing.Size(281, 21);
		this.loginTextBox.TabIndex = 7;
		this.loginTextBox.TextChanged += new System.EventHandler(this.loginTextBox_TextChanged);
		// 
		// passwordLabel
		// 
		this.passwordLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.passwordLabel.AutoSize = true;
		this.passwordLabel.Location = new System.Drawing.Point(3, 107);
		this.passwordLabel.Name = "passwordLabel";
		this.passwordLabel.Size = new System.Drawing.Size(57, 13);
		this.passwordLabel.TabIndex = 8;
		this.passwordLabel.Text = "&Password:";
		// 
		// passwordTextBox
		// 
		this.passwordTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.passwordTextBox.Location = new System.Drawing.Point(97, 103);
		this.passwordTextBox.Name = "passwordTextBox";
		this.passwordTextBox.Size = new System.Drawing.Size(281, 21);
		this.passwordTextBox.TabIndex = 9;
		this.passwordTextBox.UseSystemPasswordChar = true;
		// 
		// statusPanel
		// 
		this.layoutPanel.SetColumnSpan(this.statusPanel, 2);
		this.statusPanel.Controls.Add(this.workingProgressBar);
		this.statusPanel.Controls.Add(this.errorPictureBox);
		this.statusPanel.Controls.Add(this.statusLabel);
		this.statusPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.statusPanel.Location = new System.Drawing.Point(3, 130);
		this.statusPanel.Name = "statusPanel";
		this.statusPanel.Size = new System.Drawing.Size(375, 53);
		this.statusPanel.TabIndex = 10;
		this.statusPanel.WrapContents = false;
		// 
		// workingProgressBar
		// 
		this.workingProgressBar.Location = new System.Drawing.Point(3, 3);
		this.workingProgressBar.MarqueeAnimationSpeed = 50;
		this.workingProgressBar.Name = "workingProgressBar";
		this.workingProgressBar.Size = new System.Drawing.Size(60, 16);
		this.workingProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
		this.workingProgressBar.TabIndex = 0;
		// 
		// errorPictureBox
		// 
		this.errorPictureBox.Location = new System.Drawing.Point(69, 3);
		this.errorPictureBox.Name = "errorPictureBox";
		this.errorPictureBox.Size = new System.Drawing.Size(16, 16);
		this.errorPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
		this.errorPictureBox.TabIndex = 1;
		this.errorPictureBox.TabStop = false;
		// 
		// statusLabel
		// 
		this.statusLabel.AutoSize = true;
		this.statusLabel.Location = new System.Drawing.Point(91, 3);
		this.statusLabel.Margin = new System.Windows.Forms.Padding(3);
		this.statusLabel.MaximumSize = new System.Drawing.Size(280, 0);
		this.statusLabel.Name = "statusLabel";
		this.statusLabel.Size = new System.Drawing.Size(0, 13);
		this.statusLabel.TabIndex = 2;
		// 
		// ConnectionPropertiesControl
		// 
		this.Controls.Add(this.layoutPanel);
		this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.Name = "ConnectionPropertiesControl";
		this.Size = new System.Drawing.Size(381, 186);
		this.layoutPanel.ResumeLayout(false);
		this.layoutPanel.PerformLayout();
		this.statusPanel.ResumeLayout(false);
		this.statusPanel.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.errorPictureBox)).EndInit();
		this.ResumeLayout(false);

	}

	#endregion
}
