/*
 * Edits the credentials for one database's server and lets the user choose whether they apply to
 * that database alone or to every database on its server. A caller first passes a Database to
 * SetDatabase, which stores it and fills the connection control and captions. After the dialog
 * closes, BuildDatabase or BuildServer read the entered credentials onto a new Server built from
 * the stored one. OK tests a connection on a thread-pool thread and closes the dialog only if that
 * succeeds; on failure it shows the error and re-enables the inputs.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;

using ZalriLio.SQLMultiScript.Engine;
using SQLMultiScript.Properties;

internal sealed class EditDatabaseForm : Form
{
    #region Nested classes

    /// <summary>
    /// Returns null on success or the caught exception, so a failure crosses back from the worker
    /// thread as a value.
    /// </summary>
    private delegate Exception ConnectionTestDelegate(string connectionString);

    #endregion

    #region Private data members

    /// <summary>
    /// Set by SetDatabase; BuildDatabase, BuildServer and OK_Click all dereference it, so
    /// SetDatabase must run first.
    /// </summary>
    private Database _database = null;

    private IContainer components;
    private Button _cancel;
    private Button _add;
    private ConnectionPropertiesControl _authentication;
    private RadioButton _database_specific;
    private RadioButton _all_dbs_for_server;

    #endregion

    #region Constructors/Destructors
    public EditDatabaseForm()
    {
        InitializeComponent();
        AcceptButton = _add;
        CancelButton = _cancel;

        // Lets the captions that SetDatabase fills with server and database names be trimmed with
        // an ellipsis.
        _all_dbs_for_server.AutoEllipsis = true;
        _database_specific.AutoEllipsis = true;
    }

    #endregion

    #region Public methods

    public bool 
    IsAllDatabasesSelected()
    {
        return _all_dbs_for_server.Checked;
    }

    public void
    SetAllDatabasesSelected(bool value)
    {
        // Both radio buttons sit in the same container, so checking one clears the other.
        if (value) { _all_dbs_for_server.Checked = true; return; }
        _database_specific.Checked = true;
    }

    public Database
    BuildDatabase()
    {
        return new Database(_database.Name, BuildServer());
    }

    public void
    SetDatabase(Database value)
    {
        _database = value;
        Server server = value.ServerObject;

        _authentication.Server = server;
        this.Text = String.Format(SQLMultiScript.Properties.StringResources.EditDBWindowHeading, server.ServerName, value.Name);
        _database_specific.Text = String.Format(SQLMultiScript.Properties.StringResources.DBProps_Scope_DatabaseSpecific, server.ServerName, value.Name); 
        _all_dbs_for_server.Text = String.Format(SQLMultiScript.Properties.StringResources.DBProps_Scope_AllDatabases, server.ServerName);
    }

    public Server
    BuildServer()
    {
        // Credentials are applied to a new Server rather than to the stored database's Server.
        Server ret = new Server(_database.Server);
        _authentication.ApplyCredentials(ret);
        return ret;
    }

    #endregion

    #region Private methods

    private void OK_Click(object sender, EventArgs e)
    {
        Server server = new Server(_database.Server);
        _authentication.ApplyCredentials(server);
        _authentication.StatusText = SQLMultiScript.Properties.StringResources.Connection_Testing;
        _authentication.Working = true;
        // Keeps the credential and scope inputs from changing while the test runs.
        this.SwitchesEnabled = false;

        ConnectionTestDelegate dlg = new ConnectionTestDelegate(TestConnection);
        AsyncCallback callback = new AsyncCallback(TestConnectionCallback);
        // The delegate is passed as the async state so the callback can recover it and call
        // EndInvoke for the result.
        dlg.BeginInvoke(server.ConnectionString, callback, dlg);
    }

    private Exception
    TestConnection(string connectionString)
    {
        // Only SqlException and InvalidOperationException become a returned error; any other
        // exception is not caught here.
        try
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = connectionString;
                conn.Open();
                conn.Close();
                return null;
            }
        }
        catch (SqlException ex)
        {
            return ex;
        }
        catch (InvalidOperationException ex)
        {
            return ex;
        }
    }

    private void
    TestConnectionCallback(IAsyncResult iar)
    {
        ConnectionTestDelegate dlg = iar.AsyncState as ConnectionTestDelegate;
        Exception ex = null;
        if (dlg != null) { ex = dlg.EndInvoke(iar); }

        // The user may have closed the form while the test ran; Invoke on a disposed form would
        // throw.
        if (this.Disposing || this.IsDisposed) { return; }

        // Marshals the UI updates from the worker thread to the form's thread.
        this.Invoke
        (
            new MethodInvoker
            (
                delegate
                {
                    if (ex == null)
                    {
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    else
                    {
                        this.SwitchesEnabled = true;
                        _authentication.Working = false;
                        _authentication.ShowError = true;
                        _authentication.StatusText = ex.Message;
                    }
                }
            )
        );
    }

    private bool SwitchesEnabled
    {
        set
        {
            _authentication.ControlsEnabled = value;
            _all_dbs_for_server.Enabled = _database_specific.Enabled = value;
        }
    }

    private void
    _authentication_AuthenticationMethodChanged(object sender, EventArgs e)
    {
        // OK is enabled for integrated authentication, or for SQL authentication once a login name
        // is entered.
        _add.Enabled = _authentication.Integrated || !String.IsNullOrEmpty(_authentication.SqlLogin);
    }

    #endregion

    #region Dispose Pattern

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) { components.Dispose(); }
        base.Dispose(disposing);
    }

    #endregion

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditDatabaseForm));
        this._cancel = new System.Windows.Forms.Button();
        this._add = new System.Windows.Forms.Button();
        this._authentication = new ConnectionPropertiesControl();
        this._database_specific = new System.Windows.Forms.RadioButton();
        this._all_dbs_for_server = new System.Windows.Forms.RadioButton();
        FlowLayoutPanel bottomPanel = new System.Windows.Forms.FlowLayoutPanel();
        TableLayoutPanel overallTableLayout = new System.Windows.Forms.TableLayoutPanel();
        Label label1 = new System.Windows.Forms.Label();
        bottomPanel.SuspendLayout();
        overallTableLayout.SuspendLayout();
        this.SuspendLayout();
        // 
        // bottomPanel
        // 
        bottomPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        bottomPanel.AutoSize = true;
        bottomPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        bottomPanel.Controls.Add(this._cancel);
        bottomPanel.Controls.Add(this._add);
        bottomPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
        bottomPanel.Location = new System.Drawing.Point(-6, 316);
        bottomPanel.Name = "bottomPanel";
        bottomPanel.Padding = new System.Windows.Forms.Padding(0, 5, 13, 0);
        bottomPanel.Size = new System.Drawing.Size(423, 52);
        bottomPanel.TabIndex = 2;
        // 
        // m_Cancel
        // 
        this._cancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this._cancel.AutoSize = true;
        this._cancel.Location = new System.Drawing.Point(328, 8);
        this._cancel.Name = "m_Cancel";
        this._cancel.Size = new System.Drawing.Size(75, 23);
        this._cancel.TabIndex = 1;
        this._cancel.Text = "Cancel";
        this._cancel.UseVisualStyleBackColor = true;
        // 
        // m_Add
        // 
        this._add.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this._add.AutoSize = true;
        this._add.Location = new System.Drawing.Point(247, 8);
        this._add.Name = "m_Add";
        this._add.Size = new System.Drawing.Size(75, 23);
        this._add.TabIndex = 0;
        this._add.Text = "OK";
        this._add.UseVisualStyleBackColor = true;
        this._add.Click += new EventHandler(this.OK_Click);
        // 
        // overallTableLayout
        // 
        overallTableLayout.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        overallTableLayout.ColumnCount = 1;
        overallTableLayout.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        overallTableLayout.Controls.Add(label1, 0, 0);
        overallTableLayout.Controls.Add(this._authentication, 0, 6);
        overallTableLayout.Controls.Add(this._database_specific, 0, 2);
        overallTableLayout.Controls.Add(this._all_dbs_for_server, 0, 4);
        overallTableLayout.Location = new System.Drawing.Point(12, 12);
        overallTableLayout.Name = "overallTableLayout";
        overallTableLayout.RowCount = 7;
        overallTableLayout.RowStyles.Add(new RowStyle());
        overallTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
        overallTableLayout.RowStyles.Add(new RowStyle());
        overallTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
        overallTableLayout.RowStyles.Add(new RowStyle());
        overallTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
        overallTableLayout.RowStyles.Add(new RowStyle());
        overallTableLayout.Size = new System.Drawing.Size(387, 287);
        overallTableLayout.TabIndex = 3;
        // 
        // label1
        // 
        label1.Anchor = AnchorStyles.Left;
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(3, 0);
        label1.Name = "scopeLabel";
        label1.Size = new System.Drawing.Size(112, 13);
        label1.TabIndex = 0;
        label1.Text = "Authentication scope:";
        // 
        // m_ConnectionProps
        // 
        this._authentication.Dock = System.Windows.Forms.DockStyle.Fill;
        this._authentication.InformativeText = false;
        this._authentication.ShowError = false;
        this._authentication.StatusText = "Failed to authenticate using the supplied credentials";
        this._authentication.AllowIntegrated = true;
        this._authentication.Location = new System.Drawing.Point(3, 98);
        this._authentication.Name = "m_ConnectionProps";
        this._authentication.MaxLoginLength = 512;
        this._authentication.SqlLogin = "";
        this._authentication.Protocol = ZalriLio.SQLMultiScript.Engine.NetworkProtocol.Default;
        this._authentication.ReadOnlyServer = false;
        this._authentication.Size = new System.Drawing.Size(381, 186);
        this._authentication.TabIndex = 1;
        this._authentication.TestButtonIndent = 15;
        this._authentication.Title = "";
        this._authentication.AuthenticationMethodChanged += new System.EventHandler(this._authentication_AuthenticationMethodChanged);
        // 
        // m_DBOnly
        // 
        this._database_specific.AutoSize = true;
        this._database_specific.Checked = true;
        this._database_specific.Dock = System.Windows.Forms.DockStyle.Fill;
        this._database_specific.Location = new System.Drawing.Point(23, 28);
        this._database_specific.Margin = new System.Windows.Forms.Padding(23, 3, 3, 3);
        this._database_specific.Name = "m_DBOnly";
        this._database_specific.Size = new System.Drawing.Size(361, 17);
        this._database_specific.TabIndex = 2;
        this._database_specific.TabStop = true;
        this._database_specific.Text = "FooBar &only";
        this._database_specific.UseVisualStyleBackColor = true;
        // 
        // m_AllDBsOnServer
        // 
        this._all_dbs_for_server.AutoSize = true;
        this._all_dbs_for_server.Dock = System.Windows.Forms.DockStyle.Fill;
        this._all_dbs_for_server.Location = new System.Drawing.Point(23, 63);
        this._all_dbs_for_server.Margin = new System.Windows.Forms.Padding(23, 3, 3, 3);
        this._all_dbs_for_server.Name = "m_AllDBsOnServer";
        this._all_dbs_for_server.Size = new System.Drawing.Size(361, 17);
        this._all_dbs_for_server.TabIndex = 3;
        this._all_dbs_for_server.Text = "&All databases on Maow";
        this._all_dbs_for_server.UseVisualStyleBackColor = true;

        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.ClientSize = new System.Drawing.Size(410, 360);
        this.Controls.Add(overallTableLayout);
        this.Controls.Add(bottomPanel);
        this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "EditDatabaseForm";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Maow.FooBar Authentication";
        bottomPanel.ResumeLayout(false);
        bottomPanel.PerformLayout();
        overallTableLayout.ResumeLayout(false);
        overallTableLayout.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

}
