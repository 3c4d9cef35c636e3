/*
 * Shows the outcome of running or parsing scripts against many databases: a tree of fetches with
 * one child node per script, a check list of the databases the selected script ran against, and
 * tabs holding the messages and each result set, drawn either as a grid or as text. Engine
 * callbacks (OnFetching, OnFetched, OnResultSetsReady, OnMessagesReady, OnDataSetReady) are
 * marshalled onto the UI thread with Invoke before they touch any control. Selecting a script node
 * binds its databases, which makes databaseGridView_RowCountChanged ask the engine for result-set
 * info. The answer builds the tabs, and selecting a tab requests messages or a dataset for the
 * ticked databases. One info request and one data request are tracked at a time through the
 * InProgress flags and fetch ids, and the tracked one is cancelled on selection changes. The last
 * shown tables and text are cached for redraws and saving, and each script keeps a grid layout per
 * tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using ZalriLio.SQL.Controls;
using ZalriLio.SQL.Controls.InteractiveHelp;
using ZalriLio.SQL.Shared;
using ZalriLio.SQLMultiScript.Engine;
using SQLMultiScript;
using SQLMultiScript.Properties;
using Timer = System.Windows.Forms.Timer;

/// <summary>
/// Displays the results tree and outputs
/// </summary>
internal sealed class ResultsPanel : UserControl
{
    /// <summary>
    /// Images are registered under the keys "Hourglass", "Check", "Error", "Database" and "Cancel"
    /// in ResultsPanel_Load; tree nodes pick their icon by these keys, so the strings used for
    /// ImageKey must match them.
    /// </summary>
    ImageList imageList = new ImageList();
    /// <summary>
    /// Placeholder put into a tab while a messages or dataset request is running; the Display
    /// methods clear the tab's controls and put the grid or text box in its place when the data
    /// arrives.
    /// </summary>
    SpinnerPanel databaseSpinnerPanel = new SpinnerPanel();

    /// <summary>
    /// Bold version of the panel font, applied to the top-level fetch nodes.
    /// </summary>
    Font headerFont;
    /// <summary>
    /// Monospaced font used for the rows and the MESSAGE cells of the messages grid.
    /// </summary>
    Font monoFont;
    /// <summary>
    /// True from StartScripts until OnExecutionComplete; the methods that enable the save and
    /// delete buttons check this flag and keep them disabled while it is set.
    /// </summary>
    bool scriptRunning;

    /// <summary>
    /// Last tables passed to ProcessMessagesResult and ProcessDataResult. Text mode re-renders from
    /// them when chkDB changes, and the CSV export reads them; tab changes and deletes set both to
    /// null.
    /// </summary>
    DataTable messagesData;
    DataTable resultSetData;
    /// <summary>
    /// Set after the first cancellation warning, so CancelFetches shows that message box at most
    /// once for the life of this panel.
    /// </summary>
    bool cancelWarningShown;
    /// <summary>
    /// True while a GetMessages or GetDataset request is outstanding; paired with currentDBFetchId
    /// so the request can be cancelled when the tab, script or database selection changes.
    /// </summary>
    bool dbFetchInProgress;
    /// <summary>
    /// True while a GetDataSetInfo request for the selected script is outstanding;
    /// CreateResultTabPages clears it when the answer arrives, and selection changes cancel it.
    /// </summary>
    bool resultFetchInProgress;
    /// <summary>
    /// Layout stream for the script and tab currently bound to dataGridView, taken from
    /// ScriptFetchState.GridLayout by dataGridControl_DataSourceChanged. SaveViewLayout writes the
    /// grid's layout into it and then drops the reference, so each binding is saved at most once,
    /// into the stream it was restored from.
    /// </summary>
    MemoryStream viewLayoutStream;
    /// <summary>
    /// Plain text of what the text box shows in text mode, kept apart from the RTF so
    /// SaveButton_Click writes text without RTF codes.
    /// </summary>
    string textOutput;

    /// <summary>
    /// Engine ids of the outstanding result-set-info request and the outstanding dataset or
    /// messages request; -1 means none is tracked.
    /// </summary>
    int currentResultFetchId = -1;
    int currentDBFetchId = -1;

    /// <summary>
    /// Row count of the database grid when databaseGridView_RowCountChanged last acted; -1 means
    /// the next row-count change is acted on at once. scriptTreeView_AfterSelect and
    /// refreshTimer_Tick reset it to -1.
    /// </summary>
    int handledRowCount = -1;

    /// <summary>
    /// Subscribers told when every script of a fetch has finished; changed only through
    /// AddFetchHandler and RemoveFetchHandler, and raised by OnExecutionComplete with the fetch id.
    /// </summary>
    FetchStateHandler executionComplete;

    IContainer components;
    SplitContainer databaseSplitContainer;
    SplitContainer resultSplitContainer;
    DevExpress.XtraGrid.GridControl dataGridControl;
    GridView dataGridView;
    TreeView scriptTreeView;
    RedrawSuppressingTabControl resultsTabControl;
    TabPage resultsTabPage;
    TabPage messagesTabPage;
    BorderedPanel scriptsPanel;
    RichTextBox resultsTextBox;
    BorderedPanel databasesPanel;
    DevExpress.XtraGrid.GridControl databaseGridControl;
    GridView databaseGridView;
    GridColumn checkedColumn;
    GridColumn iconColumn;
    GridColumn databaseNameColumn;
    CheckBox selectAllDBCheckBox;
    Panel headerPanel;
    FlowLayoutPanel titleFlowLayout;
    Label executionInProgressLabel;
    InteractiveHelpAnchor ihaResultFormat;
    Button deleteAllButton;
    Button deleteButton;
    CheckBox chkDB;
    Button saveButton;
    SpinnerPanel scriptSpinnerPanel;
    ComboBox comboDisplayMode;
    TableLayoutPanel toolbarLayoutPanel;
    Label displayLabel;
    ToolTip toolTip;
    ContextMenuStrip resultsMenu;
    ToolStripMenuItem menuDataCopy;
    ToolStripMenuItem menuDataSelectAll;
    ContextMenuStrip resultsTextBoxMenu;
    ToolStripMenuItem menuTextCopy;
    ToolStripMenuItem menuTextSelectAll;
    Label selectScriptLabel;
    Label noResultsLabel;
    Timer refreshTimer;

    #region Constructor
    public ResultsPanel()
    {
        // InitializeComponent sets HelpText to null, so the help text has to be assigned after it.
        InitializeComponent();

        this.ihaResultFormat.HelpText = StringResources.ResultsTooltip;
    }
    #endregion

    /// <summary>
    /// Finishes the setup that needs a live control: splitter limits, the tab set, icons, fonts,
    /// the word-wrap editor for messages, and the saved display mode and splitter positions. The
    /// display mode is restored by setting the combo's index, which raises
    /// DisplayMode_SelectedIndexChanged and writes the same format back to the project options.
    /// </summary>
    private void ResultsPanel_Load(object sender, EventArgs e)
    {
        // Panel1 holds the script tree and database list, Panel2 the toolbar and tabs; these
        // minimums keep both usable when the splitter is dragged.
        this.resultSplitContainer.Panel2MinSize = 380;
        this.resultSplitContainer.Panel1MinSize = 220;

        if (!DesignMode) //Error in interface designer if this executed
        {
            // The designer puts both a Messages and a Results page in the control; at run time
            // only Messages is kept, and result tabs are created by CreateResultTabPages once the
            // result sets of a script are known.
            this.resultsTabControl.TabPages.Clear();
            this.resultsTabControl.TabPages.Add(this.messagesTabPage);
        }

        this.imageList.ColorDepth = ColorDepth.Depth32Bit;
        this.imageList.Images.Add("Hourglass", ImageResources.HourglassCol);
        this.imageList.Images.Add("Check", ImageResources.CheckCol);
        this.imageList.Images.Add("Error", ImageResources.ErrorCol);
        this.imageList.Images.Add("Database", ImageResources.Database);
        this.imageList.Images.Add("Cancel", ImageResources.Cancel);

        this.scriptTreeView.ImageList = this.imageList;

        // Built from the panel's own font so the tree's fetch headings keep its family and size.
        this.headerFont = new Font(Font.FontFamily, Font.Size, FontStyle.Bold);
        this.databaseSpinnerPanel.SkinManager = Program.SharedSkinManager;
        this.scriptSpinnerPanel.SkinManager = Program.SharedSkinManager;
        this.databaseSpinnerPanel.Dock = DockStyle.Fill;

        this.monoFont = new Font(FontFamily.GenericMonospace, Font.Size);

        // Setup edit control in the grid
        var wordEditRepository = new RepositoryItemMemoEdit { WordWrap = true };
        // DisplayMessagesGrid fetches this editor as RepositoryItems[0], so it must stay the first
        // repository item added to dataGridControl.
        this.dataGridControl.RepositoryItems.Add(wordEditRepository);

        // The check and icon columns are 20 pixels each, so the name column is held at the grid
        // width less 40; databaseGridControl_Resize repeats this on every resize.
        this.databaseNameColumn.MinWidth = this.databaseGridControl.Width - 40;

        // The combo's item index is cast to and from DisplayFormat, so the item order "Grid",
        // "Text" must match the numeric values of that enum.
        this.comboDisplayMode.SelectedIndex = (int) Program.CurrentProject.Options.DisplayFormat;
        // These keys must match the ones written by SaveSplitters.
        Program.RestoreSplitterDistance(this.resultSplitContainer, "ResultsSplitter2");
        Program.RestoreSplitterDistance(this.databaseSplitContainer, "ResultsSplitter1");
    }

    #region SaveSplitters
    /// <summary>
    /// Saves the splitter positions
    /// </summary>
    internal void SaveSplitters()
    {
        // Keys read back by ResultsPanel_Load; renaming one here loses the stored position.
        Program.SaveSplitterDistance(this.databaseSplitContainer, "ResultsSplitter1");
        Program.SaveSplitterDistance(this.resultSplitContainer, "ResultsSplitter2");
    }
    #endregion

    #region RowsFetched
    /// <summary>
    /// Called when rows have been fetched
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="data"></param>
    public void OnDataSetReady(object sender, DataTable data)
    {
        // Engine events can arrive on a worker thread; Invoke runs the handler on the UI thread
        // and blocks the calling thread until it returns.
        if (InvokeRequired)
        {
            Invoke(new DataTableHandler(this.ProcessDataResult),new object[] {data});
        }
        else
        {
            this.ProcessDataResult(data);
        }
    }

    /// <summary>
    /// Called when text has been fetched
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="data"></param>
    public void OnMessagesReady(object sender, DataTable data)
    {
        // Same marshalling as OnDataSetReady, for the Messages tab.
        if (InvokeRequired)
        {
            Invoke(new DataTableHandler(this.ProcessMessagesResult), new object[] { data });
        }
        else
        {
            this.ProcessMessagesResult(data);
        }
    }
    #endregion

    #region ProcessMessagesResult
    /// <summary>
    /// Process message results
    /// </summary>
    /// <param name="data"></param>
    void ProcessMessagesResult(DataTable data)
    {
        // Before the new data is shown, the current tab index is stored on the selected script, so
        // CreateResultTabPages can bring the user back to the same tab when this script is
        // selected again.
        if (this.scriptTreeView.SelectedNode != null && this.scriptTreeView.SelectedNode.Tag is ScriptFetchState)
        {
            ScriptFetchState scriptState = (ScriptFetchState) this.scriptTreeView.SelectedNode.Tag;
            scriptState.SelectedTab = this.resultsTabControl.SelectedIndex;
        }

        // Kept so a text-mode redraw after a chkDB change and the CSV export work from the same
        // table.
        this.messagesData = data;

        // Only the Grid and Text formats are handled; any other value stores the data without
        // showing it.
        switch (Program.CurrentProject.Options.DisplayFormat)
        {
            case DisplayFormat.Grid:
                this.DisplayMessagesGrid(data);
                break;

            case DisplayFormat.Text:
                this.DisplayMessagesText(data);
                break;
        }
    }
    #endregion

    #region DisplayMessagesText
    /// <summary>
    /// Display messages as text
    /// </summary>
    /// <param name="data"></param>
    void DisplayMessagesText(DataTable data)
    {
        // A null table clears the tab, which removes the spinner placed there by
        // ResultTabControlSelected.
        if (data == null)
        {
            //Clear any database data if there is no data
            if (this.resultsTabControl.SelectedTab != null)
                this.resultsTabControl.SelectedTab.Controls.Clear();

            return;
        }

        // Two outputs are built in one pass: plain text for saving and RTF for display. Columns
        // are read by position: 0 is the server label, 1 the message type and 2 the message text.
        StringBuilder sb = new StringBuilder();
        // Colour table: entry 0 is the default colour, \cf1 selects red and \cf2 black.
        StringBuilder rtf = new StringBuilder("{\\rtf1{\\colortbl ;\\red255\\green0\\blue0;\\red0\\green0\\blue0;}");

        using (IDataReader reader = data.CreateDataReader())
        {
            // With chkDB checked each message is prefixed with its server label in angle brackets;
            // otherwise the message is written alone.
            if (this.chkDB.Checked)
            {
                while(reader.Read())
                {
                    //Output the data to the raw data output
                    //Get red colour if necessary
                    if (reader[1].ToString() == "error")
                    {
                        // Only messages whose type is exactly "error" turn red; a colour stays in
                        // force until the next \cf code, so each message sets its own.
                        rtf.Append(@"\cf1 ");
                    }
                    else
                    {
                        rtf.Append(@"\cf2 ");
                    }

                    // Worked example: a row ("SRV1", "error", "Bad column") gives "<SRV1> Bad
                    // column" and two CRLFs in the text, and the same words in red followed by two
                    // paragraph marks in the RTF.
                    sb.AppendFormat("<{0}> {1}", reader[0], reader[2]).Append("\r\n").Append("\r\n");
                    // The message passes through EncodeRtf so braces and backslashes in SQL text
                    // do not break the RTF; a message "a{b}" is written as "a\{b\}".
                    rtf.Append(EncodeRtf(String.Format("<{0}> {1}", reader[0], reader[2]))).Append(@"\par ").Append(@"\par ");
                }
            }
            else
            {
                while (reader.Read())
                {
                    //Output the data to the raw data output
                    //Get red colour if necessary
                    if (reader[1].ToString() == "error")
                    {
                        rtf.Append(@"\cf1 ");
                    }
                    else
                    {
                        rtf.Append(@"\cf2 ");
                    }

                    sb.Append(reader[2]).Append("\r\n").Append("\r\n");
                    rtf.Append(EncodeRtf(reader[2].ToString())).Append(@"\par ").Append(@"\par ");
                }
            }
        }

        // Closes the outer group opened with \rtf1.
        rtf.Append("}");

        //Set the text in the control
        this.resultsTextBox.Rtf = rtf.ToString();
        // The RTF codes are not part of this string, so a saved file holds only the messages.
        this.textOutput = sb.ToString();

        //Add the control to the tab if it exists
        if (this.resultsTabControl.SelectedTab != null)
        {
            this.resultsTabControl.SelectedTab.Controls.Clear();
            this.resultsTabControl.SelectedTab.Controls.Add(this.resultsTextBox);
            this.saveButton.Enabled = !this.scriptRunning;
        }
    }

    /// <summary>
    /// Escapes the characters that have a meaning in RTF
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    private static string EncodeRtf(string text)
    {
        // Backslash must be escaped first. Done later, it would double the backslashes added by
        // the other replacements, so "{" would become "\\{" instead of "\{".
        // "~", "-" and "_" are plain text in RTF; their escaped forms are a non-breaking space, an
        // optional hyphen and a non-breaking hyphen, so they are left as they are.
        return text.Replace("\\", "\\\\")
                   .Replace("\n", "\\par ")
                   .Replace("\t", "\\tab ")
                   .Replace("{", "\\{")
                   .Replace("}", "\\}");
    }
    #endregion

    #region DisplayMessagesGrid
    /// <summary>
    /// Display messages in a grid
    /// </summary>
    /// <param name="data"></param>
    void DisplayMessagesGrid(DataTable data)
    {
        // The outgoing grid layout is saved before the columns are rebuilt; after Columns.Clear
        // there would be nothing left to save.
        this.SaveViewLayout();

        // The grid is a single control moved between tab pages; adding it here takes it out of
        // whichever page held it before.
        if (this.resultsTabControl.SelectedTab != null)
        {
            this.resultsTabControl.SelectedTab.Controls.Clear();
            this.resultsTabControl.SelectedTab.Controls.Add(this.dataGridControl);
            this.saveButton.Enabled = !this.scriptRunning;
        }

        // BeginUpdate and EndUpdate hold off redraws while columns and options change; every path
        // below ends the update, including the null one.
        this.dataGridView.BeginUpdate();
        this.dataGridView.Columns.Clear();
        this.dataGridView.FormatConditions.Clear();
        // Messages are shown like a log: no column headers, vertical lines or row indicator, and
        // the columns stretch to the grid width.
        this.dataGridView.OptionsView.ShowVertLines = false;
        this.dataGridView.OptionsView.ShowColumnHeaders = false;
        this.dataGridView.OptionsView.ShowIndicator = false;
        this.dataGridView.OptionsView.ColumnAutoWidth = true;
        this.dataGridView.Appearance.Row.Font = this.monoFont;

        if (data == null)
        {
            this.dataGridView.EndUpdate();

            if (this.resultsTabControl.SelectedTab != null)
                this.resultsTabControl.SelectedTab.Controls.Clear();

            // With nothing shown there is nothing to save.
            this.saveButton.Enabled = false;
            return;
        }

        int columnId = 0;
        
        foreach (DataColumn c in data.Columns)
        {
            //Create a new column
            GridColumn column = new GridColumn();

            column.FieldName = c.ColumnName;
            // VisibleIndex follows the table's column order, so grid positions match DataTable
            // ordinals.
            column.VisibleIndex = columnId;
            
            //Caption the server column and show it only if requested
            if (c.ColumnName == "DB" && c.Ordinal == 0)
            {
                // A "DB" column is treated as the server label only at ordinal 0, and it is
                // visible only while chkDB is checked.
                column.Caption = "Server Name";
                column.Visible = this.chkDB.Checked;
            }
            else if (c.ColumnName == "TYPE")
            {
                column.Caption = c.ColumnName;
                // TYPE stays in the data, where dataGridView_RowStyle reads row column 1 to colour
                // errors, but it is not shown.
                column.Visible = false;
            }
            else if (c.ColumnName == "MESSAGE")
            {
                column.Caption = c.ColumnName;
                column.Visible = true;
                // The memo editor added in ResultsPanel_Load wraps long messages over several
                // lines.
                column.ColumnEdit = this.dataGridControl.RepositoryItems[0];
            }
            else
            {
                column.Caption = c.ColumnName;
                column.Visible = true;
            }

            //Add the column
            this.dataGridView.Columns.Add(column);
            columnId++;
        }

        // Binding raises dataGridControl_DataSourceChanged, which restores the layout stored for
        // this script and tab and reapplies the chkDB column hiding.
        this.dataGridControl.DataSource = data;
        this.dataGridView.EndUpdate();

        // Row auto height is turned on after binding so rows grow to fit the wrapped MESSAGE text.
        this.dataGridView.OptionsView.RowAutoHeight = true;

        // Second pass over the bound columns: MESSAGE gets the monospaced font, TYPE is hidden
        // again, and every other column loses its caption, is top-aligned, fitted to its content
        // and fixed in width, so with ColumnAutoWidth the MESSAGE column takes the remaining
        // width.
        foreach (GridColumn c in this.dataGridView.Columns)
        {
            if (c.Caption == "MESSAGE")
            {
                c.AppearanceCell.Font = this.monoFont;
            }
            else if (c.Caption == "TYPE")
            {
                c.Visible = false;
            }
            else
            {
                c.Caption = "";
                c.AppearanceCell.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
                c.BestFit();
                c.OptionsColumn.FixedWidth = true;
            }
        }
    }
    #endregion

    #region DisplayDataResult
    /// <summary>
    /// Displays the data result in a grid
    /// </summary>
    /// <param name="data"></param>
    private void DisplayDataResult(DataTable data)
    {
        // Result-set grid mode: headers, vertical lines and the row indicator are shown, columns
        // keep their own widths and rows use the parent's font.
        this.dataGridView.BeginUpdate();
        // Saved while the old columns still exist and before the null DataSource below; that
        // assignment raises dataGridControl_DataSourceChanged, which does nothing for a null
        // source.
        this.SaveViewLayout();
        this.dataGridControl.DataSource = null;
        this.dataGridView.Columns.Clear();
        this.dataGridView.OptionsView.RowAutoHeight = false;
        this.dataGridView.OptionsView.ShowVertLines = true;
        this.dataGridView.OptionsView.ShowColumnHeaders = true;
        this.dataGridView.OptionsView.ShowIndicator = true;
        this.dataGridView.OptionsView.ColumnAutoWidth = false;
        // Uses the parent's font, so the panel must already sit in a parent when a result set
        // arrives.
        this.dataGridView.Appearance.Row.Font = this.Parent.Font;
        this.dataGridView.FormatConditions.Clear();

        if (data == null)
        {
            this.dataGridView.EndUpdate();

            if (this.resultsTabControl.SelectedTab != null)
                this.resultsTabControl.SelectedTab.Controls.Clear();

            return;
        }

        int columnId = 0;

        foreach (DataColumn c in data.Columns)
        {
            //Create a new column
            GridColumn column = new GridColumn();

            column.FieldName = c.ColumnName;
            column.VisibleIndex = columnId;

            //Caption the server and database columns and show them only if requested
            if (c.ColumnName == "DATABASE_NAME" && c.Ordinal == 1)
            {
                // SERVER_NAME at ordinal 0 and DATABASE_NAME at ordinal 1 are the server and
                // database labels and show only while chkDB is checked; a column of either name at
                // another position is shown as normal data.
                column.Caption = "Database Name";
                column.Visible = this.chkDB.Checked;
            }
            else if (c.ColumnName == "SERVER_NAME" && c.Ordinal == 0)
            {
                column.Caption = "Server Name";
                column.Visible = this.chkDB.Checked;
            }
            else
            {
                // DataColumn.Caption defaults to the column name, so only an unnamed result column
                // gets the "(No column name)" placeholder.
                column.Caption = c.Caption;
                if (column.Caption == String.Empty)
                    column.Caption = "(No column name)";
                column.Visible = true;
            }

            //Add the column
            this.dataGridView.Columns.Add(column);
            columnId++;
        }

        // As with messages, binding restores the per-tab layout through
        // dataGridControl_DataSourceChanged.
        this.dataGridControl.DataSource = data;
        this.dataGridView.EndUpdate();

        //Add the control to the tab if it exists
        if (this.resultsTabControl.SelectedTab != null)
        {
            this.resultsTabControl.SelectedTab.Controls.Clear();
            this.resultsTabControl.SelectedTab.Controls.Add(this.dataGridControl);
            this.saveButton.Enabled = !this.scriptRunning;
        }
    }
    #endregion

    #region SaveViewLayout
    /// <summary>
    /// Saves the grid layout to the layout stream of the last visible tab
    /// </summary>
    private void SaveViewLayout()
    {
        // viewLayoutStream is set only by dataGridControl_DataSourceChanged and cleared at the end
        // here, and an empty grid has no layout to keep.
        if (this.viewLayoutStream != null && this.dataGridView.Columns.Count > 0)
        {
            // Server and database columns are made visible before saving. Otherwise their
            // chkDB-hidden state would be stored and come back on restore. Column 1 is forced only
            // when it is the database column of a result set (the tab has already switched here, so
            // the columns tell which data is saved); on messages it is the hidden TYPE column.
            this.dataGridView.Columns[0].Visible = true;

            if (this.dataGridView.Columns.Count > 1 && this.dataGridView.Columns[1].FieldName == "DATABASE_NAME")
            {
                this.dataGridView.Columns[1].Visible = true;
            }

            // A shorter layout than the last one must not leave its tail behind.
            this.viewLayoutStream.SetLength(0);
            this.dataGridView.SaveLayoutToStream(this.viewLayoutStream);
            // Rewound so the next RestoreLayoutFromStream reads from the start.
            this.viewLayoutStream.Seek(0, SeekOrigin.Begin);
            // The stream stays stored in the script's GridLayout and only this panel's reference
            // is dropped, so further calls write nothing until a new binding supplies a stream.
            this.viewLayoutStream = null;
        }
    }
    #endregion

    #region ProcessDataResult
    /// <summary>
    /// Process data results
    /// </summary>
    /// <param name="data"></param>
    void ProcessDataResult(DataTable data)
    {
        // Same bookkeeping as ProcessMessagesResult: the tab index is stored on the selected
        // script before the data replaces the view.
        if (this.scriptTreeView.SelectedNode != null && this.scriptTreeView.SelectedNode.Tag is ScriptFetchState)
        {
            ScriptFetchState scriptState = (ScriptFetchState)this.scriptTreeView.SelectedNode.Tag;
            scriptState.SelectedTab = this.resultsTabControl.SelectedIndex;
        }

        this.resultSetData = data;

        switch (Program.CurrentProject.Options.DisplayFormat)
        {
            case DisplayFormat.Grid:
                this.DisplayDataResult(data);
                break;

            case DisplayFormat.Text:
                this.DisplayDataResultText(data);
                break;
        }
    }

    /// <summary>
    /// Displays the data result as text
    /// </summary>
    /// <param name="data"></param>
    private void DisplayDataResultText(DataTable data)
    {
        // A null table clears the tab, removing the spinner.
        if (data == null)
        {
            //Clear any database data if there is no data
            if (this.resultsTabControl.SelectedTab != null)
                this.resultsTabControl.SelectedTab.Controls.Clear();

            return;
        }

        // Columns 0 and 1 are the server and database labels, so the table must have at least two
        // columns; these captions become the text headers.
        data.Columns[0].Caption = "Server";
        data.Columns[1].Caption = "Database";

        // The text box gets plain text here, unlike the RTF used for messages, and the same string
        // is kept for saving.
        this.resultsTextBox.Text = this.textOutput = ProcessDataResultText(data);

        //Add the control to the tab if it exists
        if (this.resultsTabControl.SelectedTab != null)
        {
            this.resultsTabControl.SelectedTab.Controls.Clear();
            this.resultsTabControl.SelectedTab.Controls.Add(this.resultsTextBox);
            this.saveButton.Enabled = !this.scriptRunning;
        }
    }

    /// <summary>
    /// Builds a fixed-width text table: a header row of captions, a row of dashes, then one line
    /// per data row, with every cell followed by one space. Widths are computed for all columns,
    /// including the server and database columns that are skipped when chkDB is unchecked, so
    /// columnWidths[i] always belongs to column i. Example: a column "Id" holding 5 and 123 with a
    /// cap of 50 gets width 3, giving the header "Id ", the rule "---" and the values "  5" and
    /// "123".
    /// </summary>
    private string ProcessDataResultText(DataTable data)
    {
        var columnWidths = new List<int>();
        StringBuilder sb = new StringBuilder();

        foreach (DataColumn column in data.Columns)
        {
            // Use the padding specified in the options
            int size = 0;

            foreach (DataRow row in data.Rows)
            {
                // DBNull counts as the four letters of "NULL", matching how it is printed below.
                size = Math.Max(size, row[column.Ordinal] is DBNull ? "NULL".Length : row[column.Ordinal].ToString().Length);
            }

            // The placeholder is set before the width is taken, so an unnamed column is at least
            // 16 characters wide unless the cap is smaller.
            if (String.IsNullOrEmpty(column.Caption))
                column.Caption = "(No column name)";

            // The width is the longer of the widest value and the caption, capped by
            // MaximumCharactersPerColumn.
            columnWidths.Add(Math.Min(Program.CurrentProject.Options.MaximumCharactersPerColumn,
                             Math.Max(size, column.Caption.Length)));
        }

        //Output header with paddings added
        for (int i = 0; i < data.Columns.Count; i++)
        {
            // Columns 0 and 1 hold the server and database; they are left out of the header, the
            // rule and the rows when chkDB is unchecked.
            if (!this.chkDB.Checked && i < 2)
                continue;

            DataColumn col = data.Columns[i];
            string display = col.Caption;
            display = display.PadRight(columnWidths[i], ' ');
            sb.Append(display);
            sb.Append(' ');
        }

        sb.Append("\r\n");

        for (int i = 0; i < columnWidths.Count; i++)
        {
            if (!this.chkDB.Checked && i < 2)
                continue;

            string display = String.Empty;
            // PadRight on an empty string yields a run of dashes exactly as wide as the column.
            display = display.PadRight(columnWidths[i], '-');
            sb.Append(display);
            sb.Append(' ');
        }

        sb.Append("\r\n");

        using (IDataReader reader = data.CreateDataReader())
        {
            while (reader.Read())
            {
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    if (!this.chkDB.Checked && i < 2)
                        continue;

                    // The reader returns the table's columns in ordinal order, so i indexes both
                    // the values and columnWidths.
                    object value = reader.GetValue(i);

                    string display = value.ToString();
                    if (value is DBNull) display = "NULL";

                    // Values of integral, char and floating-point types are right-aligned; other
                    // values are cut to the width or left-aligned.
                    if (value is int || value is uint ||
                        value is byte || value is sbyte ||
                        value is char || value is short ||
                        value is ushort || value is long ||
                        value is ulong || value is float ||
                        value is double)
                    {
                        display = display.PadLeft(columnWidths[i], ' ');
                    }
                    else if (display.Length > columnWidths[i])
                    {
                        // Text longer than the width is cut at the width, with no marker.
                        display = display.Substring(0, columnWidths[i]);
                    }
                    else
                    {
                        display = display.PadRight(columnWidths[i], ' ');
                    }

                    sb.Append(display);
                    sb.Append(' ');
                }

                sb.Append("\r\n");
            }
        }

        // A blank line ends the table.
        sb.Append("\r\n");
        return sb.ToString();
    }
    #endregion

    #region StartingScriptResults
    /// <summary>
    /// Called when the script is first executed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnFetching(object sender, FetchingEventArgs e)
    {
        // Marshals a fetch start to the UI thread, unpacking the event arguments into the
        // FetchingHandler call.
        if (this.InvokeRequired)
        {
            Invoke(new FetchingHandler(this.StartScripts), new object[] { e.Scripts, e.FetchID, e.NumDB, e.Parse });
        }
        else
        {
            this.StartScripts(e.Scripts, e.FetchID, e.NumDB, e.Parse);
        }
    }

    /// <summary>
    /// Starts the script
    /// </summary>
    /// <param name="scripts"></param>
    /// <param name="fetchId"></param>
    /// <param name="numDb"></param>
    /// <param name="parse"></param>
    private void StartScripts(IList<ScriptRecord> scripts, int fetchId, int numDb, bool parse)
    {
        // Adds one top-level node for the new fetch, tagged with a FetchState, and one child per
        // script, tagged with a ScriptFetchState. The fetch node's key is the fetch id as text and
        // each script node's key is the script's FullName; UpdateFetchedScript finds the nodes
        // again by these keys. Nodes are created only here, so the tree has exactly two levels,
        // which the other handlers rely on when they branch on Level 0 and 1.
        this.scriptRunning = true;

        // Saving and deleting are blocked while the fetch runs; OnExecutionComplete turns them
        // back on.
        this.saveButton.Enabled = false;
        this.deleteButton.Enabled = this.deleteAllButton.Enabled = false;
        this.scriptSpinnerPanel.Visible = this.executionInProgressLabel.Visible = true;

        this.scriptTreeView.BeginUpdate();

        // Kept so the selection can be put back after the insert, leaving the shown results
        // unchanged.
        TreeNode previousSelection = this.scriptTreeView.SelectedNode;

        // Add the fetch...
        TreeNode fetchNode;

        if (parse)
        {
            // Inserting at 0 keeps the newest fetch at the top of the tree.
            fetchNode = this.scriptTreeView.Nodes.Insert(0, fetchId.ToString(),
                "Script parsing in progress...");
        }
        else
        {
            fetchNode = this.scriptTreeView.Nodes.Insert(0, fetchId.ToString(),
                "Script execution in progress...");
        }

        FetchState state = new FetchState(fetchId, scripts.Count, parse);
        fetchNode.Tag = state;

        string message;

        // A fetch with scripts still to run shows the hourglass; otherwise it is already complete
        // and gets its summary text and icon here, because UpdateFetchedScript sets them only
        // after a script's last database reports.
        if (state.ScriptsToFetch > 0)
        {
            fetchNode.ImageKey = "Hourglass";
        }
        else
        {
            if (state.NumScripts != 1)
            {
                // The time uses the "t" short-time pattern of the current culture, and the wording
                // switches between singular and plural on NumScripts.
                if (parse)
                    message = String.Format("{0} scripts parsed at {1}", state.NumScripts, state.Timestamp.ToString("t"));
                else
                    message = String.Format("{0} scripts executed at {1}", state.NumScripts, state.Timestamp.ToString("t"));
            }
            else
            {
                if (parse)
                    message = String.Format("1 script parsed at {0}", state.Timestamp.ToString("t"));
                else
                    message = String.Format("1 script executed at {0}", state.Timestamp.ToString("t"));
            }

            fetchNode.Text = message;

            // Same icon and tooltip choice that UpdateFetchedScript makes for finished fetches:
            // Error first, then Cancelled, otherwise the success check, with parse or execution
            // wording taken from the Parse flag.
            if (state.Result == FetchResult.Error)
            {
                fetchNode.ImageKey = fetchNode.SelectedImageKey = "Error";

                if (state.Parse)
                    fetchNode.ToolTipText = StringResources.IhaParseErrors;
                else
                    fetchNode.ToolTipText = StringResources.IhaExecutionErrors;
            }
            else if (state.Result == FetchResult.Cancelled)
            {
                fetchNode.ImageKey = fetchNode.SelectedImageKey = "Cancel";
                if (state.Parse)
                    fetchNode.ToolTipText = StringResources.IhaParseCancelled;
                else
                    fetchNode.ToolTipText = StringResources.IhaExecutionCancelled;
            }
            else
            {
                fetchNode.ImageKey = fetchNode.SelectedImageKey = "Check";
                if (state.Parse)
                    fetchNode.ToolTipText = StringResources.IhaParseSuccess;
                else
                    fetchNode.ToolTipText = StringResources.IhaExecutionSuccess;
            }

        }

        fetchNode.NodeFont = this.headerFont;

        // Now add the scripts...
        foreach (ScriptRecord sr in scripts)
        {
            // The script state gets the fetch id and database count; its DatabasesToFetch decides
            // below between the hourglass and a final icon.
            ScriptFetchState scriptState = new ScriptFetchState(fetchId, sr, numDb);

            // FullName is the key and Name the visible text, so FullName must be unique within one
            // fetch for UpdateFetchedScript to find the right node.
            TreeNode scriptNode = fetchNode.Nodes.Add(sr.FullName, sr.Name);
            scriptNode.Tag = scriptState;

            // Mirrors the fetch node: pending scripts show the hourglass, finished ones get the
            // result icon and the tooltip for parse or execute mode.
            if (scriptState.DatabasesToFetch > 0)
            {
                scriptNode.ImageKey = scriptNode.SelectedImageKey = "Hourglass";
            }
            else if (scriptState.Result == FetchResult.Error)
            {
                scriptNode.ImageKey = scriptNode.SelectedImageKey = "Error";

                if (state.Parse)
                    scriptNode.ToolTipText = StringResources.IhaParseErrors;
                else
                    scriptNode.ToolTipText = StringResources.IhaExecutionErrors;
            }
            else if (scriptState.Result == FetchResult.Cancelled)
            {
                scriptNode.ImageKey = scriptNode.SelectedImageKey = "Cancel";
                if (state.Parse)
                    scriptNode.ToolTipText = StringResources.IhaParseCancelled;
                else
                    scriptNode.ToolTipText = StringResources.IhaExecutionCancelled;
            }
            else
            {
                scriptNode.ImageKey = scriptNode.SelectedImageKey = "Check";
                if (state.Parse)
                    scriptNode.ToolTipText = StringResources.IhaParseSuccess;
                else
                    scriptNode.ToolTipText = StringResources.IhaExecutionSuccess;
            }
        }

        // Expanded so the script nodes of a new fetch are visible at once.
        fetchNode.Expand();

        if (previousSelection != null)
        {
            this.scriptTreeView.SelectedNode = previousSelection;
        }

        // Balances BeginUpdate so the tree repaints once with all the new nodes.
        this.scriptTreeView.EndUpdate();
    }
    #endregion

    #region TreeView Events

    /// <summary>
    /// Runs when the user or code selects a tree node. Any outstanding info or data request is
    /// cancelled first, since its answer would belong to the previous selection. A script node
    /// shows its databases, which starts the chain RowCountChanged, GetDataSetInfo,
    /// CreateResultTabPages and the tab fetch; a fetch node resets the tabs to a prompt.
    /// </summary>
    private void scriptTreeView_AfterSelect(object sender, TreeViewEventArgs e)
    {
        // Reset so the database grid's next row-count change requests result-set info for the new
        // script.
        this.handledRowCount = -1;
        if (this.resultFetchInProgress)
        {
            Program.Engine.CancelRetrive(this.currentResultFetchId);
            this.resultFetchInProgress = false;
            this.currentResultFetchId = -1;
        }

        if (this.dbFetchInProgress)
        {
            Program.Engine.CancelRetrive(this.currentDBFetchId);
            this.dbFetchInProgress = false;
            this.currentDBFetchId = -1;
        }

        try
        {
            // Redraw is suppressed while tabs and the database list are swapped, and always
            // restored in finally.
            this.resultsTabControl.SetRedrawSuppressed(true);

            if (e.Node.Level == 1)
            {
                // Script node...
                // Enable the buttons...
                this.deleteButton.Enabled = this.deleteAllButton.Enabled = !this.scriptRunning;

                // Level 1 nodes are created only by StartScripts, always with a ScriptFetchState
                // tag.
                ScriptFetchState scriptState = e.Node.Tag as ScriptFetchState;

                // Populate the database list
                this.databaseGridControl.DataSource = null;
                // The source was nulled just before, so assigning the list always counts as a
                // change and raises databaseGridControl_DataSourceChanged, which recomputes the
                // select-all box.
                this.databaseGridControl.DataSource = scriptState.Databases;
            }
            else
            {
                if (e.Node.Level == 0)
                {
                    // Fetch and script nodes both allow Delete and Delete All, unless a script is
                    // running.
                    this.deleteButton.Enabled = this.deleteAllButton.Enabled = !this.scriptRunning;
                }

                // Clear the results and database data...
                this.resultsTabControl.TabPages.Clear();
                // The tabs have just been reduced to none; the Messages page is emptied, added
                // back as the only page and given the select-a-script prompt.
                this.messagesTabPage.Controls.Clear();
                this.resultsTabControl.TabPages.Add(this.messagesTabPage);
                this.messagesTabPage.Controls.Add(this.selectScriptLabel);
                this.databaseGridControl.DataSource = null;
            }
        }
        finally
        {
            this.resultsTabControl.SetRedrawSuppressed(false);
        }
    }
    #endregion

    #region CreateResultTabPages
    /// <summary>
    /// Called when the result sets of a script are known
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="resultSets"></param>
    public void OnResultSetsReady(object sender, IList<ResultSetInfo> resultSets)
    {
        // Marshals to the UI thread, like the other engine callbacks.
        if (this.InvokeRequired)
        {
            Invoke(new ResultSetsHandler(this.CreateResultTabPages), new object[] { resultSets });
        }
        else
        {
            this.CreateResultTabPages(resultSets);
        }
    }

    /// <summary>
    /// Creates the tab pages for the result sets
    /// </summary>
    /// <param name="resultSets"></param>
    private void CreateResultTabPages(IList<ResultSetInfo> resultSets)
    {
        // The info request has been answered, so its tracking is cleared without cancelling; a
        // messages or dataset request still running belongs to the old tabs and is cancelled.
        this.resultFetchInProgress = false;
        this.currentResultFetchId = -1;

        if (this.dbFetchInProgress)
        {
            Program.Engine.CancelRetrive(this.currentDBFetchId);
            this.dbFetchInProgress = false;
            this.currentDBFetchId = -1;
        }

        try
        {
            this.resultsTabControl.SetRedrawSuppressed(true);
            // Tabs are rebuilt from scratch: Messages at index 0, then one tab per result set,
            // each tagged with its ResultSetInfo for ResultTabControlSelected. One set gives a tab
            // named "Results"; three give "Results 1" to "Results 3".
            this.resultsTabControl.TabPages.Clear();
            this.resultsTabControl.TabPages.Add(this.messagesTabPage);

            if (resultSets.Count == 1)
            {
                // Just a messages and a results grid
                TabPage page = new TabPage("Results");
                page.Tag = resultSets[0];
                page.UseVisualStyleBackColor = true;
                this.resultsTabControl.TabPages.Add(page);
            }
            else if (resultSets.Count > 1)
            {
                // A messages tab and one tab per result set
                for (int i = 0; i < resultSets.Count; i++)
                {
                    TabPage page = new TabPage(String.Format("Results {0}", i + 1));
                    page.Tag = resultSets[i];
                    page.UseVisualStyleBackColor = true;
                    this.resultsTabControl.TabPages.Add(page);
                }
            }

            // Find the currently selected script and set the selected tab...
            if (this.scriptTreeView.SelectedNode != null && this.scriptTreeView.SelectedNode.Tag is ScriptFetchState)
            {
                ScriptFetchState state = (ScriptFetchState) this.scriptTreeView.SelectedNode.Tag;

                // SelectedTab is -1 until a tab has been viewed for this script; a stored index
                // beyond the new tab count is ignored.
                if (state.SelectedTab != -1 && state.SelectedTab < this.resultsTabControl.TabPages.Count)
                {
                    // SelectTab raises no Selected event when that tab is already current, so the
                    // handler is also called directly to start the fetch.
                    this.resultsTabControl.SelectTab(state.SelectedTab);

                    TabControlEventArgs tabArgs = new TabControlEventArgs(
                        this.resultsTabControl.TabPages[state.SelectedTab],
                        state.SelectedTab,
                        TabControlAction.Selected);

                    this.ResultTabControlSelected(this.resultsTabControl, tabArgs);
                }
                else if (state.Result == FetchResult.Success && this.resultsTabControl.TabPages.Count > 1)
                {
                    // A successful script with results opens on its first results tab; moving from
                    // index 0 to 1 raises Selected, which starts the fetch.
                    this.resultsTabControl.SelectTab(1);
                }
                else
                {
                    // Otherwise the Messages tab is shown and loaded directly, as it may already
                    // be the selected tab.
                    this.resultsTabControl.SelectTab(0);

                    TabControlEventArgs tabArgs = new TabControlEventArgs(this.resultsTabControl.TabPages[0],
                                                                          0, TabControlAction.Selected);
                    this.ResultTabControlSelected(this.resultsTabControl, tabArgs);
                }
            }
        }
        finally
        {
            this.resultsTabControl.SetRedrawSuppressed(false);
        }

        // With no result sets only the Messages tab exists, and it is loaded here after redraw is
        // restored.
        if (resultSets.Count == 0)
        {
            TabControlEventArgs args = new TabControlEventArgs(this.resultsTabControl.TabPages[0],
                                                               0, TabControlAction.Selected);
            this.ResultTabControlSelected(this.resultsTabControl, args);
        }
    }
    #endregion

    #region ResultTabControlSelected
    /// <summary>
    /// Called when a result tab is selected
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ResultTabControlSelected(object sender, TabControlEventArgs e)
    {
        // A negative index comes with no page, so there is nothing to load.
        if (e.TabPageIndex < 0)
        {
            return;
        }

        // Find all selected databases
        List<Database> dbs = new List<Database>();

        // The database grid is bound only to a BindingList<DatabaseFetchState> or to null; any
        // other source would make this cast throw.
        BindingList<DatabaseFetchState> dbList = (BindingList<DatabaseFetchState>) this.databaseGridControl.DataSource;

        if (dbList != null)
        {
            // Only ticked databases are requested, so unticking a database removes its rows from
            // the next fetch.
            foreach (DatabaseFetchState state in dbList)
            {
                if (state.Checked) dbs.Add(state.Database);
            }
        }

        if (e.TabPageIndex > 0)
        {
            // The spinner holds the tab until OnDataSetReady or OnMessagesReady replaces it.
            e.TabPage.Controls.Clear();
            e.TabPage.Controls.Add(this.databaseSpinnerPanel);

            // This is a results tab...
            ResultSetInfo info = this.resultsTabControl.SelectedTab.Tag as ResultSetInfo;
            // The result set is read from the selected tab's tag, which CreateResultTabPages set
            // to a ResultSetInfo on every tab after Messages.
            this.FetchResults(info.fetchId, info.script, dbs, info.batchNo, info.dataSetNo);
        }
        else // Messages tab...
        {
            if (this.scriptTreeView.SelectedNode != null)
            {
                // Get the script
                ScriptFetchState state = this.scriptTreeView.SelectedNode.Tag as ScriptFetchState;

                if (state != null)
                {
                    e.TabPage.Controls.Clear();
                    e.TabPage.Controls.Add(this.databaseSpinnerPanel);
                    // The Messages tab needs a script node; with a fetch node selected the tab
                    // keeps its prompt.
                    this.FetchMessages(state.FetchId, state.Script, dbs);
                }
            }
        }
    }
    #endregion

    #region FetchResults
    /// <summary>
    /// The returned id is kept so CancelRetrive can stop the request when the tab, script or
    /// database selection changes.
    /// </summary>
    private void FetchMessages(int fetchId, ScriptRecord script, IList<Database> dbs)
    {
        this.dbFetchInProgress = true;
        this.currentDBFetchId = Program.Engine.GetMessages(fetchId, script, dbs);
    }

    /// <summary>
    /// Same tracking as FetchMessages, for one result set identified by its batch and result set
    /// numbers.
    /// </summary>
    private void FetchResults(int fetchId, ScriptRecord script, IList<Database> dbs, int batchNo, int resultSetNumber)
    {
        this.dbFetchInProgress = true;
        this.currentDBFetchId = Program.Engine.GetDataset(fetchId, script, dbs, batchNo, resultSetNumber);
    }
    #endregion

    #region Tab Selecting

    /// <summary>
    /// A result tab is about to be left, drop its data
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void resultsTabControl_Selecting(object sender, TabControlCancelEventArgs e)
    {
        // Runs before the tab changes. The cached tables and text belong to the tab being left and
        // are dropped, so saving and a chkDB redraw cannot use them; the outstanding request is
        // cancelled, and the page named in the event, the one about to be shown, is emptied before
        // ResultTabControlSelected fills it.
        this.resultSetData = null;
        this.messagesData = null;

        this.textOutput = null;

        // If a retrieve is executing, cancel it..
        if (!DesignMode && this.dbFetchInProgress)
        {
            // The engine is not called in design mode; otherwise the outstanding request is
            // cancelled because its data belongs to the tab being left.
            Program.Engine.CancelRetrive(this.currentDBFetchId);
            this.dbFetchInProgress = false;
            this.currentDBFetchId = -1;
        }
        if (e.TabPageIndex >= 0)
        {
            e.TabPage.Controls.Clear();
        }

        // Re-enabled only when the new tab's data has been displayed.
        this.saveButton.Enabled = false;
    }
    #endregion

    #region Database Name Option
    /// <summary>
    /// In grid mode only column visibility changes, since the bound data already holds the server
    /// and database columns; a VisibleIndex of -1 hides a column. In text mode the cached table is
    /// rendered again, since the labels are part of the generated text.
    /// </summary>
    private void chkDB_CheckedChanged(object sender, EventArgs e)
    {
        if (Program.CurrentProject.Options.DisplayFormat == DisplayFormat.Grid)
        {
            // Nothing is bound, so there are no columns to show or hide.
            if (this.dataGridControl.DataSource == null)
            {
                return;
            }

            if (this.resultsTabControl.SelectedIndex == 0)
            {
                // On the Messages tab column 0 is the server label and column 1 the TYPE column,
                // which stays hidden whatever the box says.
                GridColumn serverColumn = this.dataGridView.Columns[0];
                GridColumn typeColumn = this.dataGridView.Columns[1];

                if (serverColumn != null)
                {
                    serverColumn.VisibleIndex = this.chkDB.Checked ? 0 : -1;
                }

                typeColumn.Visible = false;
                return;
            }

            if (this.resultsTabControl.SelectedIndex > 0)
            {
                // On a result tab columns 0 and 1 are the server and database labels.
                GridColumn serverColumn = this.dataGridView.Columns[0];
                GridColumn databaseColumn = this.dataGridView.Columns[1];

                if (serverColumn != null)
                {
                    serverColumn.VisibleIndex = this.chkDB.Checked ? 0 : -1;
                }

                if (databaseColumn != null)
                {
                    databaseColumn.VisibleIndex = this.chkDB.Checked ? 1 : -1;
                }
            }
        }
        else if (this.resultsTabControl.SelectedTab != null)
        {
            if (this.resultsTabControl.SelectedIndex == 0)
            {
                // Messages are rendered again from messagesData; a null table gives an empty tab.
                this.ProcessMessagesResult(this.messagesData);
                return;
            }

            this.ProcessDataResult(this.resultSetData);
        }
    }
    #endregion

    #region Fetch Events
    /// <summary>
    /// Called when the running fetches have to be cancelled
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="message"></param>
    public void OnFetchCancelRequested(object sender, string message)
    {
        // Marshals a cancel request to the UI thread; the message argument is not used.
        if (this.InvokeRequired)
        {
            Invoke(new MethodInvoker(this.CancelFetches));
        }
        else
        {
            this.CancelFetches();
        }
    }

    private void CancelFetches()
    {
        // Cancels every running fetch in the engine, then warns the user the first time only.
        Program.Engine.CancelCurrentFetchs();

        if (!this.cancelWarningShown)
        {
            MessageBox.Show(this, StringResources.FetchCancelledMessage, StringResources.FetchCancelledCaption,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
            this.cancelWarningShown = true;
        }
    }

    /// <summary>
    /// Called when a script has been run against a database
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnFetched(object sender, FetchedEventArgs e)
    {
        // Marshals one per-database result to the UI thread.
        if (this.InvokeRequired)
        {
            Invoke(new FetchedHandler(this.UpdateFetchedScript), new object[] { e.FetchID, e.script, e.db, e.result });
        }
        else
        {
            this.UpdateFetchedScript(e.FetchID, e.script, e.db, e.result);
        }
    }

    /// <summary>
    /// Updates the tree once a script has been run against a database
    /// </summary>
    /// <param name="fetchId"></param>
    /// <param name="script"></param>
    /// <param name="db"></param>
    /// <param name="result"></param>
    private void UpdateFetchedScript(int fetchId, ScriptRecord script, Database db, FetchResult result)
    {
        // Records one script-on-database result and updates the tree. The fetch node is found
        // among the top-level nodes by the fetch id and the script node among its children by
        // FullName; if either is gone, as after a delete, the result is dropped.
        try
        {
            TreeNode[] fetchNodes = this.scriptTreeView.Nodes.Find(fetchId.ToString(), false);
            if (fetchNodes.Length < 1)
            {
                return;
            }

            TreeNode fetchNode = fetchNodes[0];
            FetchState state = fetchNode.Tag as FetchState;

            TreeNode[] scriptNodes = fetchNode.Nodes.Find(script.FullName, false);
            if (scriptNodes.Length < 1)
            {
                return;
            }

            TreeNode scriptNode = scriptNodes[0];
            ScriptFetchState scriptState = scriptNode.Tag as ScriptFetchState;
            // Hands the database's result to the script state; its DatabasesToFetch then decides
            // below whether the script is finished.
            scriptState.DatabaseFetched(db, result);

            // Keep the worst result for the script and the fetch
            scriptState.Result = (FetchResult) Math.Min((int) scriptState.Result, (int) result);
            // Math.Min on the enum's integer values keeps the lower of the old and new result, for
            // the fetch as well as for the script.
            state.Result = (FetchResult) Math.Min((int) state.Result, (int) result);

            // Whatever the enum's numeric order, an error marks the fetch as Error, and a cancel
            // marks it Cancelled unless it already holds Error.
            if (result == FetchResult.Error)
            {
                state.Result = result;
            }
            else if (result == FetchResult.Cancelled && state.Result != FetchResult.Error)
            {
                state.Result = result;
            }

            // The script node's icon changes only once all its databases have reported.
            if (scriptState.DatabasesToFetch < 1)
            {
                this.scriptTreeView.BeginUpdate();

                if (scriptState.Result == FetchResult.Error)
                {
                    scriptNode.ImageKey = scriptNode.SelectedImageKey = "Error";
                    if (state.Parse)
                        scriptNode.ToolTipText = StringResources.IhaParseErrors;
                    else
                        scriptNode.ToolTipText = StringResources.IhaExecutionErrors;
                }
                else if (scriptState.Result == FetchResult.Cancelled)
                {
                    scriptNode.ImageKey = scriptNode.SelectedImageKey = "Cancel";
                    if (state.Parse)
                        scriptNode.ToolTipText = StringResources.IhaParseCancelled;
                    else
                        scriptNode.ToolTipText = StringResources.IhaExecutionCancelled;
                }
                else
                {
                    scriptNode.ImageKey = scriptNode.SelectedImageKey = "Check";
                    if (state.Parse)
                        scriptNode.ToolTipText = StringResources.IhaParseSuccess;
                    else
                        scriptNode.ToolTipText = StringResources.IhaExecutionSuccess;
                }

                // When the first script of a fetch finishes it is selected, which raises
                // AfterSelect and loads its databases and tabs.
                if (scriptNode.Index == 0)
                {
                    this.scriptTreeView.SelectedNode = scriptNode;
                }

                // Counts the script as done; when no scripts remain, the fetch node gets its
                // summary and OnExecutionComplete runs.
                state.ScriptFetched();

                string message;

                if (state.ScriptsToFetch < 1)
                {
                    if (state.NumScripts != 1)
                    {
                        if (state.Parse)
                            message = String.Format("{0} scripts parsed at {1}", state.NumScripts, state.Timestamp.ToString("t"));
                        else
                            message = String.Format("{0} scripts executed at {1}", state.NumScripts, state.Timestamp.ToString("t"));
                    }
                    else
                    {
                        if (state.Parse)
                            message = String.Format("1 script parsed at {0}", state.Timestamp.ToString("t"));
                        else
                            message = String.Format("1 script executed at {0}", state.Timestamp.ToString("t"));
                    }

                    fetchNode.Text = message;

                    if (state.Result == FetchResult.Error)
                    {
                        fetchNode.ImageKey = fetchNode.SelectedImageKey = "Error";
                        if (state.Parse)
                            fetchNode.ToolTipText = StringResources.IhaParseErrors;
                        else
                            fetchNode.ToolTipText = StringResources.IhaExecutionErrors;
                    }
                    else if (state.Result == FetchResult.Cancelled)
                    {
                        fetchNode.ImageKey = fetchNode.SelectedImageKey = "Cancel";
                        if (state.Parse)
                            fetchNode.ToolTipText = StringResources.IhaParseCancelled;
                        else
                            fetchNode.ToolTipText = StringResources.IhaExecutionCancelled;
                    }
                    else
                    {
                        fetchNode.ImageKey = fetchNode.SelectedImageKey = "Check";
                        if (state.Parse)
                            fetchNode.ToolTipText = StringResources.IhaParseSuccess;
                        else
                            fetchNode.ToolTipText = StringResources.IhaExecutionSuccess;
                    }

                    // Raised once per fetch, on the UI thread, after the fetch node shows its
                    // final state.
                    this.OnExecutionComplete(fetchId);
                }

                // This is the same tree as scriptTreeView; the call balances the BeginUpdate
                // above.
                scriptNode.TreeView.EndUpdate();
            }
        }
        catch (ObjectDisposedException)
        {
            // Results that arrive after the panel has been disposed are ignored
        }
    }

    /// <summary>
    /// Synchronized locks this instance, so handlers added and removed from different threads
    /// cannot overwrite each other's change to the delegate.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddFetchHandler(FetchStateHandler handler)
    {
        this.executionComplete += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveFetchHandler(FetchStateHandler handler)
    {
        this.executionComplete -= handler;
    }

    /// <summary>
    /// Called when all the scripts of a fetch have completed
    /// </summary>
    /// <param name="fetchId"></param>
    private void OnExecutionComplete(int fetchId)
    {
        // Ends the running state: the buttons return according to what is selected, the spinner
        // and progress label are hidden, and subscribers get the fetch id. A node must be
        // selected, since SelectedNode.Level is read.
        this.scriptRunning = false;

        this.deleteAllButton.Enabled = this.scriptTreeView.Nodes.Count > 0;
        this.deleteButton.Enabled = this.scriptTreeView.SelectedNode.Level == 1 || this.scriptTreeView.SelectedNode.Level == 0;
        // Saving needs a script node, as only script nodes show data.
        this.saveButton.Enabled = this.scriptTreeView.SelectedNode.Level == 1;
        this.scriptSpinnerPanel.Visible = this.executionInProgressLabel.Visible = false;

        if (this.executionComplete != null)
        {
            this.executionComplete(this, fetchId);
        }
    }
    #endregion

    #region Delete
    /// <summary>
    /// Deletes the selected fetch or script in the engine and then from the tree, chooses a
    /// neighbour to select, and resets the result tabs. The cached tables are dropped first so
    /// nothing stale can be saved.
    /// </summary>
    private void deleteButton_Click(object sender, EventArgs e)
    {
        this.resultSetData = null;
        this.messagesData = null;
        this.textOutput = null;

        // A fetch node removes the whole fetch; a script node removes one script of that fetch.
        if (this.scriptTreeView.SelectedNode.Level == 0)
        {
            FetchState state = (FetchState) this.scriptTreeView.SelectedNode.Tag;
            Program.Engine.DeleteFetch(state.FetchId);
        }

        else if (this.scriptTreeView.SelectedNode.Level == 1)
        {
            ScriptFetchState state = (ScriptFetchState) this.scriptTreeView.SelectedNode.Tag;
            Program.Engine.DeleteFetch(state.FetchId, state.Script);
        }


        this.deleteAllButton.Enabled = this.deleteButton.Enabled = false;
        this.saveButton.Enabled = false;
        this.databaseGridControl.DataSource = null;

        this.scriptTreeView.BeginUpdate();

        // For the last node of a list that has one before it, the previous node is selected first
        // and the original, now its NextNode, is then removed, so the selection moves to the
        // previous sibling.
        if (this.scriptTreeView.SelectedNode.NextNode == null && this.scriptTreeView.SelectedNode.PrevNode != null)
        {
            this.scriptTreeView.SelectedNode = this.scriptTreeView.SelectedNode.PrevNode;
            this.scriptTreeView.Nodes.Remove(this.scriptTreeView.SelectedNode.NextNode);
        }
        //If we're deleting the last script of a fetch then remove the whole fetch
        else if (this.scriptTreeView.SelectedNode.Level == 1 && this.scriptTreeView.SelectedNode.Parent.Nodes.Count == 1)
        {
            // A fetch left with no scripts is removed as a whole.
            this.scriptTreeView.SelectedNode.Parent.Remove();
        }
        else
        {
            // Otherwise the selected node itself is removed.
            this.scriptTreeView.Nodes.Remove(this.scriptTreeView.SelectedNode);
        }

        this.scriptTreeView.EndUpdate();


        // Reset the results tabs. Make sure redrawing is suppressed first.
        try
        {
            // The tabs go back to a single Messages page, showing "No results" when the tree is
            // empty or the select-a-script prompt when a fetch node is now selected.
            this.resultsTabControl.SetRedrawSuppressed(true);
            this.resultsTabControl.TabPages.Clear();
            this.messagesTabPage.Controls.Clear();
            this.resultsTabControl.TabPages.Add(this.messagesTabPage);
            if (this.scriptTreeView.Nodes.Count == 0)
            {
                this.messagesTabPage.Controls.Add(this.noResultsLabel);
            }
            else
                if (this.scriptTreeView.SelectedNode.Level == 0)
                {
                    this.messagesTabPage.Controls.Add(this.selectScriptLabel);
                }
        }
        finally
        {
            this.resultsTabControl.SetRedrawSuppressed(false);
        }
    }


    /// <summary>
    /// Delete all button clicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void deleteAllButton_Click(object sender, EventArgs e)
    {
        // Clears the engine, the tree and the tabs, leaving the "No results" label.
        this.resultSetData = null;
        this.messagesData = null;
        this.textOutput = null;

        Program.Engine.DeleteAll();

        this.scriptTreeView.BeginUpdate();
        this.scriptTreeView.Nodes.Clear();
        this.scriptTreeView.EndUpdate();

        this.deleteAllButton.Enabled = this.deleteButton.Enabled = false;
        this.saveButton.Enabled = false;
        this.databaseGridControl.DataSource = null;


        try
        {
            this.resultsTabControl.SetRedrawSuppressed(true);
            this.resultsTabControl.TabPages.Clear();
            this.messagesTabPage.Controls.Clear();
            this.resultsTabControl.TabPages.Add(this.messagesTabPage);
            this.messagesTabPage.Controls.Add(this.noResultsLabel);
        }
        finally
        {
            this.resultsTabControl.SetRedrawSuppressed(false);
        }
    }
    #endregion

    #region SaveButton_Click
    /// <summary>
    /// The save button has been clicked, save the current text or data to a file
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SaveButton_Click(object sender, EventArgs e)
    {
        // Writes what the current tab shows: in text mode the textOutput string, in grid mode a
        // CSV built from the cached table. Both paths pick the chosen encoding, write a byte order
        // mark for UTF-16 and UTF-8 with BOM, and write the text in 8192-character chunks. A
        // failed write shows an error form whose Retry tries the same file, whose Yes asks for
        // another name, and whose other answers end the loop.
        SaveFileDialogWithEncoding dialog = new SaveFileDialogWithEncoding();
        dialog.InitialDirectory = Program.LastFolderPath;
        switch (Program.CurrentProject.Options.DisplayFormat)
        {
            case DisplayFormat.Text:
                dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
                dialog.DefaultExt = "txt";
                // The tab caption becomes the default file name, as in "Results 2.txt".
                dialog.FileName = this.resultsTabControl.SelectedTab.Text + "." + dialog.DefaultExt;

                if (dialog.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }

                // The folder is remembered as soon as a name is chosen, before the file is
                // written.
                Program.SetLastFolderPath(Path.GetDirectoryName(dialog.FileName));

                // Starting at Retry runs the loop body once for the first write; a Yes from the
                // error form shows the dialog again before the next try.
                DialogResult textDialogResult = DialogResult.Retry;

                while (textDialogResult == DialogResult.Retry || textDialogResult == DialogResult.Yes)
                {
                    try
                    {
                        // Prompt for a new file name if trying again
                        if (textDialogResult == DialogResult.Yes)
                        {
                            textDialogResult = dialog.ShowDialog();
                            if (textDialogResult == DialogResult.Cancel)
                            {
                                return;
                            }
                        }

                        // FileMode.Create replaces an existing file of that name.
                        using (var stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                        {
                            Encoding encoding;
                            switch (dialog.EncodingType)
                            {
                                case EncodingType.ASCII:
                                    encoding = Encoding.ASCII;
                                    break;
                                case EncodingType.UTF16:
                                    // Encoding.Unicode is UTF-16 little-endian.
                                    encoding = Encoding.Unicode;
                                    break;
                                case EncodingType.UTF8:
                                // UTF8WithBom has no case of its own and falls to the default,
                                // plain UTF-8; its byte order mark is added below.
                                default:
                                    encoding = Encoding.UTF8;
                                    break;
                            }

                            // Unicode and UTF8 with a byte order mark need the preamble
                            var preamble = encoding.GetPreamble();
                            // Only the UTF-16 and UTF-8-with-BOM choices write the preamble; plain
                            // UTF-8 and ASCII files start directly with the text.
                            switch (dialog.EncodingType)
                            {
                                case EncodingType.UTF8WithBom:
                                case EncodingType.UTF16:
                                    stream.Write(preamble, 0, preamble.Length);
                                    break;
                            }

                            // Write 8KB chunks of text to the stream
                            for (int bufferStartIndex = 0; bufferStartIndex < this.textOutput.Length; bufferStartIndex += 8192)
                            {
                                byte[] bytesWrite;
                                // Example: 20000 characters are written as 8192, 8192 and a final
                                // 3616; the last chunk, here or when the length is an exact
                                // multiple of 8192, takes the rest through Substring(start).
                                if (bufferStartIndex + 8192 < this.textOutput.Length)
                                {
                                    bytesWrite = encoding.GetBytes(this.textOutput.Substring(bufferStartIndex, 8192));
                                }
                                else
                                {
                                    bytesWrite = encoding.GetBytes(this.textOutput.Substring(bufferStartIndex));
                                }

                                stream.Write(bytesWrite, 0, bytesWrite.Length);
                            }
                        }

                        // OK ends the loop.
                        textDialogResult = DialogResult.OK;
                    }
                    catch (Exception)
                    {
                        PermissionErrorForm errorForm = new PermissionErrorForm();
                        errorForm.FileName = dialog.FileName;
                        // The form's answer decides whether the loop runs again.
                        textDialogResult = errorForm.ShowDialog(this);
                    }
                }
                break;

            case DisplayFormat.Grid:
                dialog.Filter = "CSV (Comma delimited) (*.csv)|*.csv|All files (*.*)|*.*";
                dialog.DefaultExt = "csv";
                dialog.FileName = this.resultsTabControl.SelectedTab.Text + "." + dialog.DefaultExt;
                if (dialog.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }

                //Output to file, can be problems if double quotes or new lines are
                //contained in the data
                StringBuilder sb = new StringBuilder();
                // The field separator follows the current culture, such as a comma or a semicolon.
                string listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

                IDataReader reader;
                // The Messages tab reads messagesData and any other tab resultSetData; every
                // column of the table is written, including ones hidden in the grid.
                if (this.resultsTabControl.SelectedIndex == 0)
                    reader = this.messagesData.CreateDataReader();
                else
                    reader = this.resultSetData.CreateDataReader();

                try
                {
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // DBNull converts to an empty string, so NULL cells become empty
                            // fields.
                            string value = reader.GetValue(i).ToString();

                            //Append it to the existing row
                            if (value != String.Empty)
                            {
                                // Values containing a quote, CR, LF or the separator are quoted
                                // with inner quotes doubled; values that only start or end with
                                // white space are quoted as they are. Example with a comma
                                // separator: say "hi" becomes "say ""hi""" and " x" is written
                                // inside quotes unchanged.
                                bool requiresSurroundingQuotes = (value.IndexOfAny(new[] {'"', '\n', '\r'}) != -1) || (value.Contains(listSeparator));
                                bool requiresSurroundingWhitespace = (Char.IsWhiteSpace(value[0]) || Char.IsWhiteSpace(value[value.Length - 1]));
                                if (requiresSurroundingQuotes || requiresSurroundingWhitespace)
                                {
                                    if (requiresSurroundingQuotes)
                                    {
                                        value = value.Replace("\"", "\"\"");
                                    }

                                    sb.Append('"');
                                    sb.Append(value);
                                    sb.Append('"');
                                }
                                else
                                {
                                    sb.Append(value);
                                }
                            }

                            // The separator goes between fields only, so a row of three values has
                            // two separators and no trailing one.
                            if (i != reader.FieldCount - 1)
                            {
                                sb.Append(listSeparator);
                            }
                        }

                        //New line
                        sb.Append("\r\n");
                    }

                    // Same retry loop as text mode; the CSV string is built once and written again
                    // on each retry.
                    DialogResult retDialogResult = DialogResult.Retry;
                    while (retDialogResult == DialogResult.Retry || retDialogResult == DialogResult.Yes)
                    {

                        try
                        {
                            // Prompt for a new dialog if trying again
                            if (retDialogResult == DialogResult.Yes)
                            {
                                retDialogResult = dialog.ShowDialog();
                                if (retDialogResult == DialogResult.Cancel)
                                {
                                    return;
                                }
                            }

                            // The folder is remembered on every attempt, including after a new
                            // name is chosen.
                            Program.SetLastFolderPath(Path.GetDirectoryName(dialog.FileName));

                            //We need to write the stream in chunks since SQL2000 produces a string
                            //too long for .net to output in one write call.
                            Encoding encoding;
                            switch (dialog.EncodingType)
                            {
                                case EncodingType.ASCII:
                                    encoding = Encoding.ASCII;
                                    break;
                                case EncodingType.UTF16:
                                    encoding = Encoding.Unicode;
                                    break;
                                case EncodingType.UTF8:
                                default:
                                    encoding = Encoding.UTF8;
                                    break;
                            }

                            using (var stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                            {
                                // Unicode and UTF8 with a byte order mark need the preamble
                                var preamble = encoding.GetPreamble();
                                switch (dialog.EncodingType)
                                {
                                    case EncodingType.UTF8WithBom:
                                    case EncodingType.UTF16:
                                        stream.Write(preamble, 0, preamble.Length);
                                        break;
                                }

                                // Write 8KB chunks of text to the stream
                                string text = sb.ToString();
                                for (int bufferStartIndex = 0; bufferStartIndex < text.Length; bufferStartIndex += 8192)
                                {
                                    byte[] bytesWrite;
                                    if (bufferStartIndex + 8192 < text.Length)
                                    {
                                        bytesWrite = encoding.GetBytes(text.Substring(bufferStartIndex, 8192));
                                    }
                                    else
                                    {
                                        bytesWrite = encoding.GetBytes(text.Substring(bufferStartIndex));
                                    }

                                    stream.Write(bytesWrite, 0, bytesWrite.Length);
                                }
                            }
                            retDialogResult = DialogResult.OK;
                        }
                        catch (OutOfMemoryException)
                        {
                            // Passed on to the outer handler, which reports it, instead of being
                            // shown as a file error.
                            throw;
                        }
                        catch (Exception)
                        {
                            PermissionErrorForm errorForm = new PermissionErrorForm();
                            errorForm.FileName = dialog.FileName;
                            retDialogResult = errorForm.ShowDialog(this);
                        }
                    }
                }
                catch (OutOfMemoryException)
                {
                    // The export is abandoned with a warning and a collection is forced to free
                    // the memory of the partly built text.
                    MessageBox.Show(this, StringResources.StringBuilder, StringResources.CsvExport,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    GC.Collect();
                }
                break;

        }
    }
    #endregion

    #region Renderer
    /// <summary>
    /// Draws the result icon for the database grid's icon column from the row's FetchResult: check,
    /// cancel or error. Handled is set for every cell of this column, so any other value draws
    /// nothing instead of its text.
    /// </summary>
    private void databaseGridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
    {
        // If this is the result icon column, draw the appropriate icon
        if (e.Column == this.iconColumn)
        {
            Image img = null;

            // Choose appropriate icon
            if (e.CellValue is FetchResult)
            {
                switch ((FetchResult) e.CellValue)
                {
                    case FetchResult.Success:
                        img = ImageResources.CheckCol;
                        break;
                    case FetchResult.Cancelled:
                        img = ImageResources.Cancel;
                        break;
                    case FetchResult.Error:
                        img = ImageResources.ErrorCol;
                        break;
                }
            }

            e.Handled = true;

            // If there was a valid icon, draw it
            if (img != null)
            {
                // The icon keeps its own size and sits against the right edge of the cell, aligned
                // to its top.
                Rectangle r = new Rectangle(e.Bounds.X + e.Bounds.Width - img.Width, e.Bounds.Y, img.Width, img.Height);
                e.Graphics.DrawImage(img, r);
            }
        }
    }
    #endregion

    #region Database List UI

    #region Database List Events
    /// <summary>
    /// The database list or executed to list has changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DatabaseListChanged(object sender, CellValueChangedEventArgs e)
    {
        // Wired to CellValueChanging, so the tick is written to the list as soon as the check box
        // is clicked, not when the editor closes. The row handle is mapped to the list index
        // because the view is sorted by name and handles follow that order.
        BindingList<DatabaseFetchState> dbList = (BindingList<DatabaseFetchState>) this.databaseGridControl.DataSource;

        // Only the check column is editable, the others having AllowEdit false, so e.Value is the
        // new bool.
        dbList[this.databaseGridView.GetDataSourceRowIndex(e.RowHandle)].Checked = (bool) e.Value;
        this.UpdateResultsPanel();
    }

    /// <summary>
    /// Fetches the current tab again for the ticked databases and syncs the select-all box. Setting
    /// that box's CheckState can raise selectAllDBCheckBox_CheckedChanged, which calls this method
    /// again.
    /// </summary>
    private void UpdateResultsPanel()
    {
        BindingList<DatabaseFetchState> dbList = (BindingList<DatabaseFetchState>)this.databaseGridControl.DataSource;

        // Cancel any running retrieve
        if (this.dbFetchInProgress)
        {
            Program.Engine.CancelRetrive(this.currentDBFetchId);
            this.dbFetchInProgress = false;
            this.currentDBFetchId = -1;
        }

        List<Database> dbs = new List<Database>();

        // With no list the cancel above still happens but nothing is fetched.
        if (dbList == null) return;

        foreach (DatabaseFetchState state in dbList)
        {
            if (state.Checked) dbs.Add(state.Database);
        }

        // None ticked unchecks select-all and disables saving; all ticked checks it; a mix shows
        // the indeterminate state.
        if (dbs.Count == 0)
        {
            this.selectAllDBCheckBox.CheckState = CheckState.Unchecked;
            this.saveButton.Enabled = false;
        }
        else if (dbs.Count == dbList.Count)
        {
            this.selectAllDBCheckBox.CheckState = CheckState.Checked;
            this.saveButton.Enabled = !this.scriptRunning;
        }
        else 
        {
            this.selectAllDBCheckBox.CheckState = CheckState.Indeterminate;
            this.saveButton.Enabled = !this.scriptRunning;
        }

        // The spinner stands in until the new data arrives.
        this.resultsTabControl.SelectedTab.Controls.Clear();
        this.resultsTabControl.SelectedTab.Controls.Add(this.databaseSpinnerPanel);

        if (this.resultsTabControl.SelectedIndex > 0)
        {
            ResultSetInfo info = this.resultsTabControl.SelectedTab.Tag as ResultSetInfo;
            this.FetchResults(info.fetchId, info.script, dbs, info.batchNo, info.dataSetNo);
        }
        else if (this.resultsTabControl.SelectedIndex == 0)
        {
            // Messages tab...
            ScriptFetchState state = this.scriptTreeView.SelectedNode.Tag as ScriptFetchState;

            if (state != null)
            {
                this.FetchMessages(state.FetchId, state.Script, dbs);
            }
        }
    }

    /// <summary>
    /// Ticks or unticks every database, then fetches again. The indeterminate state changes
    /// nothing, as it only reflects a mixed list.
    /// </summary>
    private void selectAllDBCheckBox_CheckedChanged(object sender, EventArgs e)
    {
        // Go through all the databases turning them on or off
        BindingList<DatabaseFetchState> dbList = (BindingList<DatabaseFetchState>)this.databaseGridControl.DataSource;

        if (dbList == null)
            return;

        CheckState state = this.selectAllDBCheckBox.CheckState;

        switch (state)
        {
            case CheckState.Checked:
            
                foreach (DatabaseFetchState dbState in dbList)
                {
                    dbState.Checked = true;
                }
                // RefreshDataSource makes the grid show the changed flags.
                databaseGridControl.RefreshDataSource();
                break;

            case CheckState.Unchecked:
                {
                    foreach (DatabaseFetchState dbState in dbList)
                    {
                        dbState.Checked = false;
                    }
                    databaseGridControl.RefreshDataSource();
                }
                break;
        }

        this.UpdateResultsPanel();
    }

    /// <summary>
    /// Space toggles the focused database's tick; RefreshData redraws the grid with the new value.
    /// </summary>
    private void databaseGridView_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Space)
        {
            DatabaseFetchState state = this.databaseGridView.GetRow(this.databaseGridView.FocusedRowHandle) as DatabaseFetchState;

            if (state != null)
            {
                state.Checked = !state.Checked;
                this.databaseGridView.RefreshData();
            }
        }
    }
    #endregion

    #endregion

    #region BestWidthColumns
    /// <summary>
    /// The first row-count change after a selection or timer tick is handled here. The count seen
    /// is stored in handledRowCount, and further changes are ignored until refreshTimer_Tick resets it
    /// to -1. This stops every arriving database row from re-requesting result-set info.
    /// </summary>
    private void databaseGridView_RowCountChanged(object sender, EventArgs e)
    {
        if (this.handledRowCount != -1)
        {
            return;
        }
        this.handledRowCount = this.databaseGridView.RowCount;
        // Refitted to the current names, since new databases may be longer.
        this.databaseNameColumn.BestFit();

        if (this.resultFetchInProgress)
        {
            Program.Engine.CancelRetrive(this.currentResultFetchId);
            this.resultFetchInProgress = false;
            this.currentResultFetchId = -1;
        }
        
        // No script is shown, so there is nothing to ask about.
        if (this.databaseGridControl.DataSource == null)
            return;

        TreeNode selectedNode = this.scriptTreeView.SelectedNode;

        // Result-set info is requested only for script nodes; the answer arrives through
        // OnResultSetsReady.
        if (selectedNode != null && selectedNode.Level == 1)
        {
            ScriptFetchState scriptState = selectedNode.Tag as ScriptFetchState;

            this.resultFetchInProgress = true;
            this.currentResultFetchId = Program.Engine.GetDataSetInfo(scriptState.FetchId, scriptState.Script);
        }
    }

    /// <summary>
    /// Keeps the name column at the grid width less the two 20-pixel columns.
    /// </summary>
    private void databaseGridControl_Resize(object sender, EventArgs e)
    {
        this.databaseNameColumn.MinWidth = this.databaseGridControl.Width - 40;
    }

    /// <summary>
    /// Sets the select-all box from the new list: checked and disabled when there is no list or it
    /// is empty, otherwise checked, unchecked or indeterminate by the count of ticked rows, so 2
    /// ticked out of 5 gives indeterminate. Changing the box between checked and unchecked here
    /// also raises its CheckedChanged handler.
    /// </summary>
    private void databaseGridControl_DataSourceChanged(object sender, EventArgs e)
    {
        this.databaseNameColumn.BestFit();

        BindingList<DatabaseFetchState> dbList = (BindingList<DatabaseFetchState>)this.databaseGridControl.DataSource;

        if (dbList == null || dbList.Count == 0)
        {
            this.selectAllDBCheckBox.CheckState = CheckState.Checked;
            this.selectAllDBCheckBox.Enabled = false;
        }
        else
        {
            this.selectAllDBCheckBox.Enabled = true;

            int checkedCount = 0;

            foreach (DatabaseFetchState state in dbList)
            {
                if (state.Checked) checkedCount++;
            }

            if (checkedCount == 0)
            {
                this.selectAllDBCheckBox.CheckState = CheckState.Unchecked;
            }
            else if (checkedCount == dbList.Count)
            {
                this.selectAllDBCheckBox.CheckState = CheckState.Checked;
            }
            else
            {
                this.selectAllDBCheckBox.CheckState = CheckState.Indeterminate;
            }
        }

        this.databaseNameColumn.BestFit();
    }

    /// <summary>
    /// Runs every 2000 ms. If databases were added after RowCountChanged ran, the name column is
    /// refitted and result-set info is requested again. handledRowCount always returns to -1, so the
    /// next row change is handled at once.
    /// </summary>
    private void refreshTimer_Tick(object sender, EventArgs e)
    {
        // Example: RowCountChanged acted at 3 rows and 5 databases are present at the tick, so the
        // column is refitted and result-set info requested again; with 3 rows still present only
        // the reset below happens.
        if (this.handledRowCount != -1 && this.handledRowCount < this.databaseGridView.RowCount)
        {
            this.databaseNameColumn.BestFit();

            if (this.resultFetchInProgress)
            {
                Program.Engine.CancelRetrive(this.currentResultFetchId);
                this.resultFetchInProgress = false;
                this.currentResultFetchId = -1;
            }

            TreeNode selectedNode = this.scriptTreeView.SelectedNode;

            if (selectedNode != null && selectedNode.Level == 1)
            {
                ScriptFetchState scriptState = selectedNode.Tag as ScriptFetchState;

                this.resultFetchInProgress = true;
                this.currentResultFetchId = Program.Engine.GetDataSetInfo(scriptState.FetchId, scriptState.Script);
            }
        }

        this.handledRowCount = -1;
    }

    private void ResultsPanel_Paint(object sender, PaintEventArgs e)
    {
        // Invalidate(false) repaints the bordered panels themselves, not their children, whenever
        // this panel paints.
        this.scriptsPanel.Invalidate(false);
        this.databasesPanel.Invalidate(false);
    }

    void dataGridView_ColumnWidthChanged(object sender, ColumnEventArgs e)
    {
        // Any width above 30000 pixels is cut back to 30000.
        if (e.Column.Width > 30000)
        {
            e.Column.Width = 30000;
        }
    }

    private void dataGridView_RowStyle(object sender, RowCellStyleEventArgs e)
    {
        // Only on the Messages tab: rows whose column 1, the message type, is "error" get red
        // text. A selected error cell instead gets a colour derived from the system highlight
        // colour so it stays readable on the highlight.
        if (this.resultsTabControl.SelectedIndex == 0)
        {
            if (dataGridView.GetRow(e.RowHandle) is DataRowView)
            {
                DataRowView row = dataGridView.GetRow(e.RowHandle) as DataRowView;

                if (row.Row[1].ToString() == "error")
                {
                    // If this is the selected row, make it more visible.
                    if (this.dataGridView.IsCellSelected(e.RowHandle, e.Column))
                    {
                        #region Set bright text on red highlighted area
                        // Saturation and brightness of the highlight are moved to -1..1, pushed
                        // toward the ends by Brightness, then inverted around 0.5, so a bright
                        // highlight gives dark text and a dark one light text. Example: brightness
                        // 0.75 becomes 0.5, then about 0.871, giving lightness 0.5 - 0.435, about
                        // 0.065.
                        double brightness = Brightness((SystemColors.Highlight.GetBrightness() - 0.5) * 2);
                        double saturation = Brightness((SystemColors.Highlight.GetSaturation() - 0.5) * 2);
                        // The hue is shifted by 120 degrees and folded into 0..1; the absolute
                        // value mirrors a negative remainder, so h stays below 1 and FromHLS gets
                        // a sextant from 0 to 5.
                        double h = Math.Abs((SystemColors.Highlight.GetHue() - 120.0) / 360 % 1);
                        double s = 0.5 - saturation / 2;
                        double l = 0.5 - brightness / 2;

                        e.Appearance.ForeColor = FromHLS(h, s, l);
                        #endregion
                    }
                    else
                    {
                        // otherwise just paint it red
                        e.Appearance.ForeColor = Color.Red;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: 0.5 becomes 0.5^0.2, about 0.871, and -0.5 becomes about -0.871; 1 and -1 map to
    /// themselves, so the range stays -1..1.
    /// </summary>
    private static double Brightness(double v)
    {
        // Maps a ratio from -1 to 1 non-linearly, keeping its sign
        if (v == 0.0)
            return 0.0;
        else if (v < 0.0)
            return -Brightness(-v);
        else
            return Math.Pow(v, 0.2);
    }

    /// <summary>
    /// Converts hue, saturation and lightness, each in 0..1, to an RGB colour with the HLS sextant
    /// method. Example: h 0.25, s 0.5, l 0.5 gives v 0.75, m 0.25, sextant 1 and fraction 0.5, so r
    /// 0.5, g 0.75, b 0.25, or RGB 128, 191, 64.
    /// </summary>
    private static Color FromHLS(double h, double s, double l)
    {
        double r = l;   // default to gray
        double g = l;
        double b = l;
        double v;

        // v is the largest of the three channels; with s and l in 0..1 it stays within 0..1, so
        // the byte conversions below stay in range.
        if (l <= 0.5)
            v = l * (1 + s);
        else
            v = l + s - l * s;

        // v is 0 only when lightness is 0, which leaves black from the gray default.
        if (v > 0)
        {
            double m;       // "minimum" colour value, lowest RGB value
            double sv;      // "saturation value", proportional difference
                            // between brightest and darkest colour values, between 0 and 1
            int sextant;    // which sextant of the colour wheel?
            double fract;   // fractional part of dividing into sextant
            double vsf;

            // The smallest channel is twice the lightness minus v.
            m = l + l - v;
            sv = (v - m) / v;
            h *= 6.0;
            // h from 0..1 scaled by 6 picks one of six colour-wheel segments, and fract is the
            // position inside it.
            sextant = (int) h;
            fract = h - sextant;
            vsf = v * sv * fract;

            switch (sextant)
            {
                case 0:
                    r = v;
                    g = m + vsf;
                    b = m;
                    break;

                case 1:
                    r = v - vsf;
                    g = v;
                    b = m;
                    break;

                case 2:
                    r = m;
                    g = v;
                    b = m + vsf;
                    break;

                case 3:
                    r = m;
                    g = v - vsf;
                    b = v;
                    break;

                case 4:
                    r = m + vsf;
                    g = m;
                    b = v;
                    break;

                case 5:
                    r = v;
                    g = m;
                    b = v - vsf;
                    break;
            }
        }
        // Each channel in 0..1 is scaled to 0..255; Convert.ToByte rounds halves to even, so 127.5
        // becomes 128.
        return Color.FromArgb(Convert.ToByte(r * 255), Convert.ToByte(g * 255),
                              Convert.ToByte(b * 255));
    }

    private void dataGridView_CustomDrawColumnHeader(object sender, ColumnHeaderCustomDrawEventArgs e)
    {
        // Column headers are always drawn in their normal state, so they show no hover or pressed
        // look.
        e.Info.State = DevExpress.Utils.Drawing.ObjectState.Normal;
    }
    #endregion

    #region DisplayMode
    /// <summary>
    /// Saves the chosen format in the project options and, for a script node, runs the current
    /// tab's fetch again so the data comes back and is drawn in the new format. Also raised when
    /// ResultsPanel_Load or SetDisplayFormat changes the index.
    /// </summary>
    private void DisplayMode_SelectedIndexChanged(object sender, EventArgs e)
    {
        Program.CurrentProject.Options.DisplayFormat = (DisplayFormat) this.comboDisplayMode.SelectedIndex;
        if (this.scriptTreeView.SelectedNode != null && this.scriptTreeView.SelectedNode.Level == 1)
        {
            this.ResultTabControlSelected(this.resultsTabControl,
                                          new TabControlEventArgs(this.resultsTabControl.SelectedTab,
                                                                  this.resultsTabControl.SelectedIndex,
                                                                  TabControlAction.Selected));
        }
    }

    /// <summary>
    /// Lets other code switch the format; the handler runs only when the index actually changes.
    /// </summary>
    public void SetDisplayFormat(DisplayFormat format)
    {
        this.comboDisplayMode.SelectedIndex = (int)format;
    }
    #endregion

    #region CopyData
    private void menuDataCopy_Click(object sender, EventArgs e)
    {
        // The wait cursor is shown during the copy and restored in finally; the catch restores it
        // too, before the message box appears.
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            // An OutOfMemoryException from the copy is reported with a warning and followed by a
            // forced collection.
            this.dataGridView.CopyToClipboard();
        }
        catch (OutOfMemoryException)
        {
            Cursor.Current = Cursors.Default;
            MessageBox.Show(this, StringResources.ClipboardTooBig, StringResources.IhaResultsCopy,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
            GC.Collect();
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
    }

    private void menuDataSelectAll_Click(object sender, EventArgs e)
    {
        this.dataGridView.Focus();
        this.dataGridView.SelectAll();
    }

    private void resultsMenu_Opening(object sender, CancelEventArgs e)
    {
        // Copy is offered only when cells are selected.
        this.menuDataCopy.Enabled =  (this.dataGridView.SelectedRowsCount != 0);
    }
    #endregion

    #region CopyText
    private void menuTextSelectAll_Click(object sender, EventArgs e)
    {
        this.resultsTextBox.Focus();
        this.resultsTextBox.SelectAll();
    }

    private void resultsTextBox_Opening(object sender, CancelEventArgs e)
    {
        // Copy is offered only when text is selected.
        this.menuTextCopy.Enabled = !String.IsNullOrEmpty(this.resultsTextBox.SelectedText);
    }

    private void menuTextCopy_Click(object sender, EventArgs e)
    {
        // Same cursor and out-of-memory handling as the grid copy.
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            this.resultsTextBox.Copy();
        }
        catch (OutOfMemoryException)
        {
            Cursor.Current = Cursors.Default;
            MessageBox.Show(this, StringResources.ClipboardTooBig, StringResources.IhaResultsCopy,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
            GC.Collect();
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
    }
    #endregion

    #region Grid Layout
    /// <summary>
    /// Restores the layout stored for this script and tab, or starts an empty one, and keeps the
    /// stream in viewLayoutStream so SaveViewLayout later writes back to the same place. GridLayout
    /// is keyed by tab index, so each tab of each script keeps its own layout.
    /// </summary>
    private void dataGridControl_DataSourceChanged(object sender, EventArgs e)
    {
        // Restore the layout stored for the visible tab
        if (this.dataGridControl.DataSource != null && this.resultsTabControl.SelectedIndex >= 0 &&
            this.scriptTreeView.SelectedNode != null && this.scriptTreeView.SelectedNode.Level == 1)
        {
            ScriptFetchState scriptState = (ScriptFetchState) this.scriptTreeView.SelectedNode.Tag;
            if (scriptState.GridLayout.ContainsKey(this.resultsTabControl.SelectedIndex))
            {
                this.viewLayoutStream = scriptState.GridLayout[this.resultsTabControl.SelectedIndex];
                try
                {
                    // A stream that cannot be read is ignored and the grid keeps its current
                    // layout.
                    this.dataGridView.RestoreLayoutFromStream(this.viewLayoutStream);
                }
                catch (Exception)
                {
                    // A layout that cannot be restored is ignored
                }
                // Rewound after reading so a later restore or save starts at the beginning.
                this.viewLayoutStream.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                // A new stream is registered for this tab and filled by the next SaveViewLayout.
                this.viewLayoutStream = scriptState.GridLayout[this.resultsTabControl.SelectedIndex] = new MemoryStream();
            }
        }

        if (this.dataGridControl.DataSource == null)
        {
            return;
        }

        // Saved layouts store the server and database columns as visible, so while chkDB is
        // unchecked the hiding is applied again after each binding.
        if (!this.chkDB.Checked)
        {
            this.chkDB_CheckedChanged(this, new EventArgs());
        }
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// The components container owns the timer, menus, tool tip and script spinner created with it,
    /// so disposing it releases them.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and lays out the child controls and wires all event handlers. Notable settings: the
    /// database grid's CellValueChanging goes to DatabaseListChanged, the tab control's Selecting
    /// and Selected go to the tab handlers, refreshTimer starts enabled at 2000 ms, and
    /// dataGridView allows multi-cell selection for copying.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        this.selectAllDBCheckBox = new CheckBox();
        this.databaseSplitContainer = new SplitContainer();
        this.scriptsPanel = new BorderedPanel();
        this.scriptTreeView = new TreeView();
        this.databasesPanel = new BorderedPanel();
        this.databaseGridControl = new DevExpress.XtraGrid.GridControl();
        this.databaseGridView = new GridView();
        this.checkedColumn = new GridColumn();
        this.iconColumn = new GridColumn();
        this.databaseNameColumn = new GridColumn();
        this.resultSplitContainer = new SplitContainer();
        this.headerPanel = new Panel();
        this.scriptSpinnerPanel = new SpinnerPanel(this.components);
        this.executionInProgressLabel = new Label();
        this.titleFlowLayout = new FlowLayoutPanel();
        this.deleteAllButton = new Button();
        this.deleteButton = new Button();
        this.toolbarLayoutPanel = new TableLayoutPanel();
        this.chkDB = new CheckBox();
        this.saveButton = new Button();
        this.ihaResultFormat = new InteractiveHelpAnchor();
        this.comboDisplayMode = new ComboBox();
        this.displayLabel = new Label();
        this.resultsTabControl = new RedrawSuppressingTabControl();
        this.messagesTabPage = new TabPage();
        this.selectScriptLabel = new Label();
        this.noResultsLabel = new Label();
        this.resultsTabPage = new TabPage();
        this.dataGridControl = new DevExpress.XtraGrid.GridControl();
        this.resultsMenu = new ContextMenuStrip(this.components);
        this.menuDataCopy = new ToolStripMenuItem();
        this.menuDataSelectAll = new ToolStripMenuItem();
        this.dataGridView = new GridView();
        this.resultsTextBox = new RichTextBox();
        this.resultsTextBoxMenu = new ContextMenuStrip(this.components);
        this.menuTextCopy = new ToolStripMenuItem();
        this.menuTextSelectAll = new ToolStripMenuItem();
        this.toolTip = new ToolTip(this.components);
        this.refreshTimer = new Timer(this.components);
        Panel databaseListTitlePanel = new Panel();
        Label databaseTitleLabel = new Label();
        Panel databaseHeaderPanel = new Panel();
        Label executedAgainstLabel = new Label();
        databaseListTitlePanel.SuspendLayout();
        databaseHeaderPanel.SuspendLayout();
        this.databaseSplitContainer.Panel1.SuspendLayout();
        this.databaseSplitContainer.Panel2.SuspendLayout();
        this.databaseSplitContainer.SuspendLayout();
        this.scriptsPanel.SuspendLayout();
        this.databasesPanel.SuspendLayout();
        ((ISupportInitialize) this.databaseGridControl).BeginInit();
        ((ISupportInitialize) this.databaseGridView).BeginInit();
        this.resultSplitContainer.Panel1.SuspendLayout();
        this.resultSplitContainer.Panel2.SuspendLayout();
        this.resultSplitContainer.SuspendLayout();
        this.headerPanel.SuspendLayout();
        ((ISupportInitialize) this.scriptSpinnerPanel).BeginInit();
        this.toolbarLayoutPanel.SuspendLayout();
        this.resultsTabControl.SuspendLayout();
        this.messagesTabPage.SuspendLayout();
        this.resultsTabPage.SuspendLayout();
        ((ISupportInitialize) this.dataGridControl).BeginInit();
        this.resultsMenu.SuspendLayout();
        ((ISupportInitialize) this.dataGridView).BeginInit();
        this.resultsTextBoxMenu.SuspendLayout();
        this.SuspendLayout();
        //
        // databaseListTitlePanel
        //
        databaseListTitlePanel.Controls.Add(databaseTitleLabel);
        databaseListTitlePanel.Dock = DockStyle.Top;
        databaseListTitlePanel.Location = new Point(0, 0);
        databaseListTitlePanel.Name = "databaseListTitlePanel";
        databaseListTitlePanel.Size = new Size(165, 21);
        databaseListTitlePanel.TabIndex = 24;
        //
        // databaseTitleLabel
        //
        databaseTitleLabel.Dock = DockStyle.Left;
        databaseTitleLabel.Location = new Point(0, 0);
        databaseTitleLabel.Name = "databaseTitleLabel";
        databaseTitleLabel.Size = new Size(127, 21);
        databaseTitleLabel.TabIndex = 1;
        databaseTitleLabel.Text = "Scripts Executed";
        databaseTitleLabel.TextAlign = ContentAlignment.MiddleLeft;
        //
        // databaseHeaderPanel
        //
        databaseHeaderPanel.Controls.Add(executedAgainstLabel);
        databaseHeaderPanel.Controls.Add(this.selectAllDBCheckBox);
        databaseHeaderPanel.Dock = DockStyle.Top;
        databaseHeaderPanel.Location = new Point(0, 0);
        databaseHeaderPanel.Name = "panel3";
        databaseHeaderPanel.Size = new Size(193, 21);
        databaseHeaderPanel.TabIndex = 25;
        //
        // executedAgainstLabel
        //
        executedAgainstLabel.Location = new Point(22, 0);
        executedAgainstLabel.Name = "label2";
        executedAgainstLabel.Size = new Size(127, 21);
        executedAgainstLabel.TabIndex = 1;
        executedAgainstLabel.Text = "Executed Against";
        executedAgainstLabel.TextAlign = ContentAlignment.MiddleLeft;
        //
        // selectAllDBCheckBox
        //
        this.selectAllDBCheckBox.AutoSize = true;
        this.selectAllDBCheckBox.Checked = true;
        this.selectAllDBCheckBox.CheckState = CheckState.Checked;
        this.selectAllDBCheckBox.Enabled = false;
        this.selectAllDBCheckBox.Location = new Point(4, 4);
        this.selectAllDBCheckBox.Name = "m_SelectAllDbCheckBox";
        this.selectAllDBCheckBox.Size = new Size(15, 14);
        this.selectAllDBCheckBox.TabIndex = 0;
        this.selectAllDBCheckBox.UseVisualStyleBackColor = true;
        this.selectAllDBCheckBox.CheckedChanged += new EventHandler(this.selectAllDBCheckBox_CheckedChanged);
        //
        // databaseSplitContainer
        //
        this.databaseSplitContainer.Dock = DockStyle.Fill;
        this.databaseSplitContainer.Location = new Point(0, 54);
        this.databaseSplitContainer.Name = "splitContainer1";
        this.databaseSplitContainer.Panel1.Controls.Add(this.scriptsPanel);
        this.databaseSplitContainer.Panel1MinSize = 90;
        this.databaseSplitContainer.Panel2.Controls.Add(this.databasesPanel);
        this.databaseSplitContainer.Panel2MinSize = 115;
        this.databaseSplitContainer.Size = new Size(366, 522);
        this.databaseSplitContainer.SplitterDistance = 167;
        this.databaseSplitContainer.TabIndex = 0;
        //
        // scriptsPanel
        //
        this.scriptsPanel.BorderColor = Color.Gray;
        this.scriptsPanel.BorderStyle = BorderStyle.FixedSingle;
        this.scriptsPanel.Controls.Add(this.scriptTreeView);
        this.scriptsPanel.Controls.Add(databaseListTitlePanel);
        this.scriptsPanel.Dock = DockStyle.Fill;
        this.scriptsPanel.Location = new Point(0, 0);
        this.scriptsPanel.Name = "panelEx1";
        this.scriptsPanel.Size = new Size(167, 522);
        this.scriptsPanel.TabIndex = 3;
        //
        // scriptTreeView
        //
        this.scriptTreeView.BorderStyle = BorderStyle.None;
        this.scriptTreeView.Dock = DockStyle.Fill;
        this.scriptTreeView.FullRowSelect = true;
        this.scriptTreeView.HideSelection = false;
        this.scriptTreeView.ItemHeight = 18;
        this.scriptTreeView.Location = new Point(0, 21);
        this.scriptTreeView.Name = "m_ScriptTreeView";
        this.scriptTreeView.ShowLines = false;
        this.scriptTreeView.ShowNodeToolTips = true;
        this.scriptTreeView.Size = new Size(165, 499);
        this.scriptTreeView.TabIndex = 0;
        this.scriptTreeView.AfterSelect += new TreeViewEventHandler(this.scriptTreeView_AfterSelect);
        //
        // databasesPanel
        //
        this.databasesPanel.BorderColor = Color.Gray;
        this.databasesPanel.BorderStyle = BorderStyle.FixedSingle;
        this.databasesPanel.Controls.Add(this.databaseGridControl);
        this.databasesPanel.Controls.Add(databaseHeaderPanel);
        this.databasesPanel.Dock = DockStyle.Fill;
        this.databasesPanel.Location = new Point(0, 0);
        this.databasesPanel.Name = "panelEx2";
        this.databasesPanel.Size = new Size(195, 522);
        this.databasesPanel.TabIndex = 7;
        //
        // databaseGridControl
        //
        this.databaseGridControl.AllowDrop = true;
        this.databaseGridControl.Dock = DockStyle.Fill;
        this.databaseGridControl.EmbeddedNavigator.Name = "";
        this.databaseGridControl.Location = new Point(0, 21);
        this.databaseGridControl.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
        this.databaseGridControl.LookAndFeel.UseDefaultLookAndFeel = false;
        this.databaseGridControl.LookAndFeel.UseWindowsXPTheme = true;
        this.databaseGridControl.MainView = this.databaseGridView;
        this.databaseGridControl.Name = "m_DatabaseGridControl";
        this.databaseGridControl.Size = new Size(193, 499);
        this.databaseGridControl.TabIndex = 0;
        this.databaseGridControl.ViewCollection.AddRange(new BaseView[] { this.databaseGridView });
        this.databaseGridControl.Resize += new EventHandler(this.databaseGridControl_Resize);
        this.databaseGridControl.DataSourceChanged += new EventHandler(this.databaseGridControl_DataSourceChanged);
        //
        // databaseGridView
        //
        this.databaseGridView.ActiveFilterEnabled = false;
        this.databaseGridView.Appearance.FixedLine.Options.UseBackColor = true;
        this.databaseGridView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
        this.databaseGridView.Columns.AddRange(new GridColumn[] {
            this.checkedColumn,
            this.iconColumn,
            this.databaseNameColumn});
        this.databaseGridView.FixedLineWidth = 1;
        this.databaseGridView.FocusRectStyle = DrawFocusRectStyle.None;
        this.databaseGridView.GridControl = this.databaseGridControl;
        this.databaseGridView.Name = "m_DatabaseGridView";
        this.databaseGridView.OptionsBehavior.AutoSelectAllInEditor = false;
        this.databaseGridView.OptionsBehavior.AutoUpdateTotalSummary = false;
        this.databaseGridView.OptionsCustomization.AllowColumnMoving = false;
        this.databaseGridView.OptionsCustomization.AllowColumnResizing = false;
        this.databaseGridView.OptionsCustomization.AllowFilter = false;
        this.databaseGridView.OptionsCustomization.AllowGroup = false;
        this.databaseGridView.OptionsCustomization.AllowSort = false;
        this.databaseGridView.OptionsFilter.AllowColumnMRUFilterList = false;
        this.databaseGridView.OptionsFilter.AllowFilterEditor = false;
        this.databaseGridView.OptionsFilter.AllowMRUFilterList = false;
        this.databaseGridView.OptionsLayout.Columns.AddNewColumns = false;
        this.databaseGridView.OptionsLayout.Columns.RemoveOldColumns = false;
        this.databaseGridView.OptionsLayout.Columns.StoreLayout = false;
        this.databaseGridView.OptionsMenu.EnableColumnMenu = false;
        this.databaseGridView.OptionsMenu.EnableFooterMenu = false;
        this.databaseGridView.OptionsMenu.EnableGroupPanelMenu = false;
        this.databaseGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
        this.databaseGridView.OptionsSelection.EnableAppearanceHideSelection = false;
        this.databaseGridView.OptionsSelection.UseIndicatorForSelection = false;
        this.databaseGridView.OptionsView.ColumnAutoWidth = false;
        this.databaseGridView.OptionsView.ShowColumnHeaders = false;
        this.databaseGridView.OptionsView.ShowDetailButtons = false;
        this.databaseGridView.OptionsView.ShowGroupPanel = false;
        this.databaseGridView.OptionsView.ShowHorzLines = false;
        this.databaseGridView.OptionsView.ShowIndicator = false;
        this.databaseGridView.OptionsView.ShowPreviewLines = false;
        this.databaseGridView.OptionsView.ShowVertLines = false;
        this.databaseGridView.SortInfo.AddRange(new GridColumnSortInfo[] {
            new GridColumnSortInfo(this.databaseNameColumn, DevExpress.Data.ColumnSortOrder.Ascending)});
        this.databaseGridView.RowCountChanged += new EventHandler(this.databaseGridView_RowCountChanged);
        this.databaseGridView.KeyDown += new KeyEventHandler(this.databaseGridView_KeyDown);
        this.databaseGridView.CellValueChanging += new CellValueChangedEventHandler(this.DatabaseListChanged);
        this.databaseGridView.CustomDrawCell += new RowCellCustomDrawEventHandler(this.databaseGridView_CustomDrawCell);
        //
        // checkedColumn
        //
        this.checkedColumn.Caption = "Checked";
        this.checkedColumn.FieldName = "Checked";
        this.checkedColumn.Fixed = FixedStyle.Left;
        this.checkedColumn.Name = "Checked";
        this.checkedColumn.Visible = true;
        this.checkedColumn.VisibleIndex = 0;
        this.checkedColumn.Width = 20;
        //
        // iconColumn
        //
        this.iconColumn.Caption = "Icon";
        this.iconColumn.FieldName = "Result";
        this.iconColumn.Fixed = FixedStyle.Left;
        this.iconColumn.Name = "Icon";
        this.iconColumn.OptionsColumn.AllowEdit = false;
        this.iconColumn.OptionsColumn.FixedWidth = true;
        this.iconColumn.Visible = true;
        this.iconColumn.VisibleIndex = 1;
        this.iconColumn.Width = 20;
        //
        // databaseNameColumn
        //
        this.databaseNameColumn.Caption = "Name";
        this.databaseNameColumn.FieldName = "Database";
        this.databaseNameColumn.Name = "DatabaseName";
        this.databaseNameColumn.OptionsColumn.AllowEdit = false;
        this.databaseNameColumn.OptionsColumn.AllowSize = false;
        this.databaseNameColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
        this.databaseNameColumn.UnboundType = DevExpress.Data.UnboundColumnType.String;
        this.databaseNameColumn.Visible = true;
        this.databaseNameColumn.VisibleIndex = 2;
        this.databaseNameColumn.Width = 20;
        //
        // resultSplitContainer
        //
        this.resultSplitContainer.Dock = DockStyle.Fill;
        this.resultSplitContainer.Location = new Point(3, 3);
        this.resultSplitContainer.Name = "splitContainer2";
        this.resultSplitContainer.Panel1.Controls.Add(this.databaseSplitContainer);
        this.resultSplitContainer.Panel1.Controls.Add(this.headerPanel);
        this.resultSplitContainer.Panel2.Controls.Add(this.toolbarLayoutPanel);
        this.resultSplitContainer.Panel2.Controls.Add(this.resultsTabControl);
        this.resultSplitContainer.Size = new Size(902, 576);
        this.resultSplitContainer.SplitterDistance = 366;
        this.resultSplitContainer.TabIndex = 0;
        //
        // headerPanel
        //
        this.headerPanel.Controls.Add(this.scriptSpinnerPanel);
        this.headerPanel.Controls.Add(this.executionInProgressLabel);
        this.headerPanel.Controls.Add(this.titleFlowLayout);
        this.headerPanel.Controls.Add(this.deleteAllButton);
        this.headerPanel.Controls.Add(this.deleteButton);
        this.headerPanel.Dock = DockStyle.Top;
        this.headerPanel.Location = new Point(0, 0);
        this.headerPanel.Name = "panel1";
        this.headerPanel.Size = new Size(366, 54);
        this.headerPanel.TabIndex = 2;
        //
        // scriptSpinnerPanel
        //
        this.scriptSpinnerPanel.Location = new Point(0, 25);
        this.scriptSpinnerPanel.Name = "m_HeadingSpinnerPanel";
        this.scriptSpinnerPanel.Size = new Size(24, 24);
        this.scriptSpinnerPanel.TabIndex = 4;
        this.scriptSpinnerPanel.TabStop = false;
        this.scriptSpinnerPanel.Visible = false;
        //
        // executionInProgressLabel
        //
        this.executionInProgressLabel.Anchor = AnchorStyles.Left;
        this.executionInProgressLabel.AutoSize = true;
        this.executionInProgressLabel.Font = new Font("Tahoma", 11.25F, FontStyle.Bold, GraphicsUnit.Point, (byte) 0);
        this.executionInProgressLabel.Location = new Point(26, 28);
        this.executionInProgressLabel.Name = "m_ExecutionInProgressLabel";
        this.executionInProgressLabel.Size = new Size(233, 18);
        this.executionInProgressLabel.TabIndex = 1;
        this.executionInProgressLabel.Text = "Script execution in progress...";
        this.executionInProgressLabel.Visible = false;
        //
        // titleFlowLayout
        //
        this.titleFlowLayout.AutoSize = true;
        this.titleFlowLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.titleFlowLayout.Location = new Point(0, 0);
        this.titleFlowLayout.Name = "titleFlowLayout";
        this.titleFlowLayout.Size = new Size(0, 0);
        this.titleFlowLayout.TabIndex = 3;
        //
        // deleteAllButton
        //
        this.deleteAllButton.Enabled = false;
        this.deleteAllButton.Location = new Point(81, 0);
        this.deleteAllButton.Name = "m_DeleteAllButton";
        this.deleteAllButton.Size = new Size(75, 23);
        this.deleteAllButton.TabIndex = 1;
        this.deleteAllButton.Text = "Delete &All";
        this.toolTip.SetToolTip(this.deleteAllButton, StringResources.DeleteAllTooltip);
        this.deleteAllButton.UseVisualStyleBackColor = true;
        this.deleteAllButton.Click += new EventHandler(this.deleteAllButton_Click);
        //
        // deleteButton
        //
        this.deleteButton.Enabled = false;
        this.deleteButton.Location = new Point(0, 0);
        this.deleteButton.Name = "m_DeleteButton";
        this.deleteButton.Size = new Size(75, 23);
        this.deleteButton.TabIndex = 0;
        this.deleteButton.Text = "D&elete";
        this.toolTip.SetToolTip(this.deleteButton, StringResources.DeleteTooltip);
        this.deleteButton.UseVisualStyleBackColor = true;
        this.deleteButton.Click += new EventHandler(this.deleteButton_Click);
        //
        // toolbarLayoutPanel
        //
        this.toolbarLayoutPanel.AutoSize = true;
        this.toolbarLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.toolbarLayoutPanel.ColumnCount = 6;
        this.toolbarLayoutPanel.ColumnStyles.Add(new ColumnStyle());
        this.toolbarLayoutPanel.ColumnStyles.Add(new ColumnStyle());
        this.toolbarLayoutPanel.ColumnStyles.Add(new ColumnStyle());
        this.toolbarLayoutPanel.ColumnStyles.Add(new ColumnStyle());
        this.toolbarLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.toolbarLayoutPanel.ColumnStyles.Add(new ColumnStyle());
        this.toolbarLayoutPanel.Controls.Add(this.chkDB, 2, 0);
        this.toolbarLayoutPanel.Controls.Add(this.saveButton, 3, 0);
        this.toolbarLayoutPanel.Controls.Add(this.ihaResultFormat, 5, 0);
        this.toolbarLayoutPanel.Controls.Add(this.comboDisplayMode, 1, 0);
        this.toolbarLayoutPanel.Controls.Add(this.displayLabel, 0, 0);
        this.toolbarLayoutPanel.Dock = DockStyle.Top;
        this.toolbarLayoutPanel.Location = new Point(0, 0);
        this.toolbarLayoutPanel.Name = "tableLayoutPanel1";
        this.toolbarLayoutPanel.RowCount = 1;
        this.toolbarLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        this.toolbarLayoutPanel.Size = new Size(532, 23);
        this.toolbarLayoutPanel.TabIndex = 0;
        //
        // chkDB
        //
        this.chkDB.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
        this.chkDB.AutoSize = true;
        this.chkDB.Checked = true;
        this.chkDB.CheckState = CheckState.Checked;
        this.chkDB.Location = new Point(104, 3);
        this.chkDB.Name = "m_dbNameCheckBox";
        this.chkDB.Size = new Size(184, 17);
        this.chkDB.TabIndex = 1;
        this.chkDB.Text = "&Include database name in results";
        this.chkDB.UseVisualStyleBackColor = true;
        this.chkDB.CheckedChanged += new EventHandler(this.chkDB_CheckedChanged);
        //
        // saveButton
        //
        this.saveButton.Anchor = AnchorStyles.Top;
        this.saveButton.AutoSize = true;
        this.saveButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.saveButton.Enabled = false;
        this.saveButton.Image = ImageResources.Save;
        this.saveButton.Location = new Point(291, 0);
        this.saveButton.Margin = new Padding(0);
        this.saveButton.Name = "m_SaveButton";
        this.saveButton.Size = new Size(69, 23);
        this.saveButton.TabIndex = 1;
        this.saveButton.Text = "Sa&ve...";
        this.saveButton.TextImageRelation = TextImageRelation.ImageBeforeText;
        this.toolTip.SetToolTip(this.saveButton, StringResources.SaveToolTip);
        this.saveButton.UseVisualStyleBackColor = true;
        this.saveButton.Click += new EventHandler(this.SaveButton_Click);
        //
        // ihaResultFormat
        //
        this.ihaResultFormat.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.ihaResultFormat.Cursor = Cursors.Hand;
        this.ihaResultFormat.FormTitleColor = Color.White;
        this.ihaResultFormat.HelpText = null;
        this.ihaResultFormat.Location = new Point(513, 3);
        this.ihaResultFormat.MaximumSize = new Size(16, 16);
        this.ihaResultFormat.MinimumSize = new Size(16, 16);
        this.ihaResultFormat.Name = "m_TitleIHA";
        this.ihaResultFormat.Size = new Size(16, 16);
        this.ihaResultFormat.TabIndex = 2;
        //
        // comboDisplayMode
        //
        this.comboDisplayMode.Anchor = AnchorStyles.Top;
        this.comboDisplayMode.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboDisplayMode.FormattingEnabled = true;
        this.comboDisplayMode.Items.AddRange(new object[] {
            "Grid",
            "Text"});
        this.comboDisplayMode.Location = new Point(45, 1);
        this.comboDisplayMode.Margin = new Padding(0, 1, 0, 0);
        this.comboDisplayMode.Name = "m_DisplayComboBox";
        this.comboDisplayMode.Size = new Size(56, 21);
        this.comboDisplayMode.TabIndex = 0;
        this.comboDisplayMode.SelectedIndexChanged += new EventHandler(this.DisplayMode_SelectedIndexChanged);
        //
        // displayLabel
        //
        this.displayLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
        this.displayLabel.AutoSize = true;
        this.displayLabel.Location = new Point(0, 3);
        this.displayLabel.Margin = new Padding(0, 3, 0, 3);
        this.displayLabel.Name = "m_DisplayLabel";
        this.displayLabel.Size = new Size(45, 17);
        this.displayLabel.TabIndex = 3;
        this.displayLabel.Text = "Display:";
        this.displayLabel.TextAlign = ContentAlignment.MiddleCenter;
        //
        // resultsTabControl
        //
        this.resultsTabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.resultsTabControl.Controls.Add(this.messagesTabPage);
        this.resultsTabControl.Controls.Add(this.resultsTabPage);
        this.resultsTabControl.Location = new Point(0, 34);
        this.resultsTabControl.Name = "m_ResultsTabControl";
        this.resultsTabControl.SetRedrawSuppressed(false);
        this.resultsTabControl.SelectedIndex = 0;
        this.resultsTabControl.Size = new Size(533, 544);
        this.resultsTabControl.TabIndex = 0;
        this.resultsTabControl.Selecting += new TabControlCancelEventHandler(this.resultsTabControl_Selecting);
        this.resultsTabControl.Selected += new TabControlEventHandler(this.ResultTabControlSelected);
        //
        // messagesTabPage
        //
        this.messagesTabPage.Controls.Add(this.selectScriptLabel);
        this.messagesTabPage.Controls.Add(this.noResultsLabel);
        this.messagesTabPage.Location = new Point(4, 22);
        this.messagesTabPage.Name = "messagesTabPage";
        this.messagesTabPage.Size = new Size(525, 518);
        this.messagesTabPage.TabIndex = 3;
        this.messagesTabPage.Text = "Messages";
        this.messagesTabPage.UseVisualStyleBackColor = true;
        //
        // selectScriptLabel
        //
        this.selectScriptLabel.BackColor = Color.Transparent;
        this.selectScriptLabel.Dock = DockStyle.Fill;
        this.selectScriptLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Italic, GraphicsUnit.Point, (byte) 0);
        this.selectScriptLabel.Location = new Point(0, 0);
        this.selectScriptLabel.MinimumSize = new Size(178, 36);
        this.selectScriptLabel.Name = "m_selectScriptLabel";
        this.selectScriptLabel.Size = new Size(525, 518);
        this.selectScriptLabel.TabIndex = 0;
        this.selectScriptLabel.Text = "Select a script to display results or messages";
        this.selectScriptLabel.TextAlign = ContentAlignment.MiddleCenter;
        //
        // noResultsLabel
        //
        this.noResultsLabel.BackColor = Color.Transparent;
        this.noResultsLabel.Dock = DockStyle.Fill;
        this.noResultsLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Italic, GraphicsUnit.Point, (byte) 0);
        this.noResultsLabel.Location = new Point(0, 0);
        this.noResultsLabel.MinimumSize = new Size(178, 36);
        this.noResultsLabel.Name = "m_NoResultsLabel";
        this.noResultsLabel.Size = new Size(525, 518);
        this.noResultsLabel.TabIndex = 25;
        this.noResultsLabel.Text = "No results to display";
        this.noResultsLabel.TextAlign = ContentAlignment.MiddleCenter;
        //
        // resultsTabPage
        //
        this.resultsTabPage.Controls.Add(this.dataGridControl);
        this.resultsTabPage.Controls.Add(this.resultsTextBox);
        this.resultsTabPage.Location = new Point(4, 22);
        this.resultsTabPage.Name = "resultsTabPage";
        this.resultsTabPage.Size = new Size(525, 518);
        this.resultsTabPage.TabIndex = 0;
        this.resultsTabPage.Text = "Results";
        this.resultsTabPage.UseVisualStyleBackColor = true;
        //
        // dataGridControl
        //
        this.dataGridControl.ContextMenuStrip = this.resultsMenu;
        this.dataGridControl.Dock = DockStyle.Fill;
        this.dataGridControl.EmbeddedNavigator.Name = "";
        this.dataGridControl.Location = new Point(0, 0);
        this.dataGridControl.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
        this.dataGridControl.LookAndFeel.UseDefaultLookAndFeel = false;
        this.dataGridControl.LookAndFeel.UseWindowsXPTheme = true;
        this.dataGridControl.MainView = this.dataGridView;
        this.dataGridControl.Name = "m_DataGridControl";
        this.dataGridControl.Size = new Size(525, 518);
        this.dataGridControl.TabIndex = 4;
        this.dataGridControl.ViewCollection.AddRange(new BaseView[] { this.dataGridView });
        this.dataGridControl.DataSourceChanged += new EventHandler(this.dataGridControl_DataSourceChanged);
        //
        // resultsMenu
        //
        this.resultsMenu.Items.AddRange(new ToolStripItem[] {
            this.menuDataCopy,
            this.menuDataSelectAll});
        this.resultsMenu.Name = "contextMenuStrip1";
        this.resultsMenu.Size = new Size(129, 48);
        this.resultsMenu.Opening += new CancelEventHandler(this.resultsMenu_Opening);
        //
        // menuDataCopy
        //
        this.menuDataCopy.Name = "m_copyDatatoolStripMenuItem";
        this.menuDataCopy.Size = new Size(128, 22);
        this.menuDataCopy.Text = "Copy";
        this.menuDataCopy.Click += new EventHandler(this.menuDataCopy_Click);
        //
        // menuDataSelectAll
        //
        this.menuDataSelectAll.Name = "m_selectAllDataToolStripMenuItem";
        this.menuDataSelectAll.Size = new Size(128, 22);
        this.menuDataSelectAll.Text = "Select All";
        this.menuDataSelectAll.Click += new EventHandler(this.menuDataSelectAll_Click);
        //
        // dataGridView
        //
        this.dataGridView.Appearance.EvenRow.BackColor = Color.LightYellow;
        this.dataGridView.Appearance.EvenRow.Options.UseBackColor = true;
        this.dataGridView.GridControl = this.dataGridControl;
        this.dataGridView.Name = "m_DataGridView";
        this.dataGridView.OptionsBehavior.Editable = false;
        this.dataGridView.OptionsBehavior.KeepFocusedRowOnUpdate = false;
        this.dataGridView.OptionsCustomization.AllowColumnMoving = false;
        this.dataGridView.OptionsCustomization.AllowFilter = false;
        this.dataGridView.OptionsCustomization.AllowGroup = false;
        this.dataGridView.OptionsCustomization.AllowSort = false;
        this.dataGridView.OptionsMenu.EnableColumnMenu = false;
        this.dataGridView.OptionsMenu.EnableFooterMenu = false;
        this.dataGridView.OptionsMenu.EnableGroupPanelMenu = false;
        this.dataGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
        this.dataGridView.OptionsSelection.EnableAppearanceHideSelection = false;
        this.dataGridView.OptionsSelection.MultiSelect = true;
        this.dataGridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
        this.dataGridView.OptionsView.ColumnAutoWidth = false;
        this.dataGridView.OptionsView.EnableAppearanceEvenRow = true;
        this.dataGridView.OptionsView.RowAutoHeight = true;
        this.dataGridView.OptionsView.ShowGroupPanel = false;
        this.dataGridView.CustomDrawColumnHeader += new ColumnHeaderCustomDrawEventHandler(this.dataGridView_CustomDrawColumnHeader);
        this.dataGridView.RowCellStyle += new RowCellStyleEventHandler(this.dataGridView_RowStyle);
        this.dataGridView.ColumnWidthChanged += new ColumnEventHandler(this.dataGridView_ColumnWidthChanged);
        //
        // resultsTextBox
        //
        this.resultsTextBox.BackColor = SystemColors.Window;
        this.resultsTextBox.BorderStyle = BorderStyle.None;
        this.resultsTextBox.ContextMenuStrip = this.resultsTextBoxMenu;
        this.resultsTextBox.Dock = DockStyle.Fill;
        this.resultsTextBox.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
        this.resultsTextBox.Location = new Point(0, 0);
        this.resultsTextBox.Name = "m_resultsTextBox";
        this.resultsTextBox.ReadOnly = true;
        this.resultsTextBox.Size = new Size(525, 518);
        this.resultsTextBox.TabIndex = 5;
        this.resultsTextBox.Text = StringResources.ResultsTextBoxText;
        this.resultsTextBox.WordWrap = false;
        //
        // resultsTextBoxMenu
        //
        this.resultsTextBoxMenu.Items.AddRange(new ToolStripItem[] {
            this.menuTextCopy,
            this.menuTextSelectAll});
        this.resultsTextBoxMenu.Name = "m_resultsTextBoxContextMenuStrip";
        this.resultsTextBoxMenu.Size = new Size(129, 48);
        this.resultsTextBoxMenu.Opening += new CancelEventHandler(this.resultsTextBox_Opening);
        //
        // menuTextCopy
        //
        this.menuTextCopy.Name = "m_copyTextToolStripMenuItem";
        this.menuTextCopy.Size = new Size(128, 22);
        this.menuTextCopy.Text = "Copy";
        this.menuTextCopy.Click += new EventHandler(this.menuTextCopy_Click);
        //
        // menuTextSelectAll
        //
        this.menuTextSelectAll.Name = "m_selectAllTextToolStripMenuItem";
        this.menuTextSelectAll.Size = new Size(128, 22);
        this.menuTextSelectAll.Text = "Select All";
        this.menuTextSelectAll.Click += new EventHandler(this.menuTextSelectAll_Click);
        //
        // toolTip
        //
        this.toolTip.AutoPopDelay = 30000;
        this.toolTip.InitialDelay = 500;
        this.toolTip.ReshowDelay = 100;
        //
        // refreshTimer
        //
        this.refreshTimer.Enabled = true;
        this.refreshTimer.Interval = 2000;
        this.refreshTimer.Tick += new EventHandler(this.refreshTimer_Tick);
        //
        // ResultsPanel
        //
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.resultSplitContainer);
        this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
        this.Name = "ResultsPanel";
        this.Padding = new Padding(3);
        this.Size = new Size(908, 582);
        this.Load += new EventHandler(this.ResultsPanel_Load);
        this.Paint += new PaintEventHandler(this.ResultsPanel_Paint);
        databaseListTitlePanel.ResumeLayout(false);
        databaseHeaderPanel.ResumeLayout(false);
        databaseHeaderPanel.PerformLayout();
        this.databaseSplitContainer.Panel1.ResumeLayout(false);
        this.databaseSplitContainer.Panel2.ResumeLayout(false);
        this.databaseSplitContainer.ResumeLayout(false);
        this.scriptsPanel.ResumeLayout(false);
        this.databasesPanel.ResumeLayout(false);
        ((ISupportInitialize) this.databaseGridControl).EndInit();
        ((ISupportInitialize) this.databaseGridView).EndInit();
        this.resultSplitContainer.Panel1.ResumeLayout(false);
        this.resultSplitContainer.Panel2.ResumeLayout(false);
        this.resultSplitContainer.Panel2.PerformLayout();
        this.resultSplitContainer.ResumeLayout(false);
        this.headerPanel.ResumeLayout(false);
        this.headerPanel.PerformLayout();
        ((ISupportInitialize) this.scriptSpinnerPanel).EndInit();
        this.toolbarLayoutPanel.ResumeLayout(false);
        this.toolbarLayoutPanel.PerformLayout();
        this.resultsTabControl.ResumeLayout(false);
        this.messagesTabPage.ResumeLayout(false);
        this.resultsTabPage.ResumeLayout(false);
        ((ISupportInitialize) this.dataGridControl).EndInit();
        this.resultsMenu.ResumeLayout(false);
        ((ISupportInitialize) this.dataGridView).EndInit();
        this.resultsTextBoxMenu.ResumeLayout(false);
        this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Delegates used with Invoke to marshal engine callbacks onto the UI thread; each matches the
    /// method it wraps.
    /// </summary>
    private delegate void DataTableHandler(DataTable data);

    private delegate void FetchingHandler(List<ScriptRecord> scripts, int fetchID, int numDB, bool parse);

    private delegate void ResultSetsHandler(IList<ResultSetInfo> results);

    private delegate void FetchedHandler(int fetchId, ScriptRecord script, Database db, FetchResult result);

    /// <summary>
    /// Signature for executionComplete subscribers, who receive this panel and the finished fetch
    /// id.
    /// </summary>
    public delegate void FetchStateHandler(object sender, int fetchId);
}
