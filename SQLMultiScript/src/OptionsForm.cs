/*
 * Edits ApplicationOptions in a dialog: LoadOptions copies an options object into the controls,
 * and BuildOptions reads the controls back into a new object. The batch separator and display
 * format have no control here; they are kept in fields between the two calls and passed through,
 * so LoadOptions must run before BuildOptions. Restore Defaults reloads ApplicationOptions.Default
 * through the same LoadOptions path. Closing the form for any reason saves its layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ZalriLio.SQLMultiScript.Engine;
using ZalriLio.SQL.Controls.InteractiveHelp;
using SQLMultiScript.Properties;

/// <summary>
/// UI interface to all of the options used by SQL Multi Script
/// </summary>
sealed internal class OptionsForm : Form
{
	#region Fields (17)

	/// <summary>
	/// Only set by LoadOptions and read by BuildOptions; no control edits it.
	/// </summary>
	private String batchSeparator;
	/// <summary>
	/// Passed through unchanged from LoadOptions to BuildOptions.
	/// </summary>
	private DisplayFormat displayFormat;
	private IContainer components;
	private NumericUpDown m_MaximumParallelServers;
	private FlowLayoutPanel flowLayoutPanel1;
	private Button m_RestoreDefaults;
	private Button m_Cancel;
	private Button m_OK;
	private ComboBox m_MaxXMLData;
	private NumericUpDown m_MaxNonXMLData;
	private NumericUpDown m_ExecutionTimeout;
	private InteractiveHelpAnchor m_ParallelExecutionIHA;
	private RadioButton m_UseParallelExecution;
	private NumericUpDown m_MaxCharsPerColumn;
	private FlowLayoutPanel optimizationFlowLayout;
	private RadioButton m_UseSerialExecution;
	private Label m_ServerCountLabel;

	#endregion Fields
	
	#region Constructors (1)

	/// <summary>
	/// Constructor
	/// </summary>
	public OptionsForm()
	{
		this.InitializeComponent();
		//Set the interactive help string from the string resource object
		m_ParallelExecutionIHA.HelpText = StringResources.ParallelExecutionHelp;

		AcceptButton = this.m_OK;
		CancelButton = this.m_Cancel;
	}

	#endregion Constructors

	#region Methods (8)

	// Public Methods (2)

	/// <summary>
	/// Used to pass the Application Options object to the Options form
	/// </summary>
	/// <param name="options">The options - <see cref="ZalriLio.SQLMultiScript.Engine.ApplicationOptions"/></param>
	public void LoadOptions(ApplicationOptions options)
	{
		// NumericUpDown throws ArgumentOutOfRangeException for a value outside its range: timeout
		// 0–32000, characters per column 30–8192, non-XML data 30–65535, parallel servers 2–25.
		m_ExecutionTimeout.Value = options.ExecutionTimeout;
		batchSeparator = options.BatchSeparator;
		m_MaxCharsPerColumn.Value = options.MaximumCharactersPerColumn;
		m_MaxNonXMLData.Value = options.MaximumNonXMLDataRetrieved;
		// Maps a byte count to a combo entry (1048576 is 1024×1024, shown as 1MB). Any value not
		// listed shares the 2MB case, so 3000000 selects index 1 and is saved back as 2097152.
		switch (options.MaximumXMLDataRetrieved)
		{
			case 1048576:
				m_MaxXMLData.SelectedIndex = 0;
				break;
			case 2097152:
			default:
				m_MaxXMLData.SelectedIndex = 1;
				break;
			case 5242880:
				m_MaxXMLData.SelectedIndex = 2;
				break;
			case (int.MaxValue):
				m_MaxXMLData.SelectedIndex = 3;
				break;
		}
		displayFormat = options.DisplayFormat;
		// Checking one radio button clears the other in the same group and raises
		// ExecutionModeChanged, which enables or disables the server count.
		if (options.UseParallelExecution)
		{
			this.m_UseParallelExecution.Checked = true;
		}
		else
		{
			this.m_UseSerialExecution.Checked = true;
		}
		// Loaded even in serial mode, where the control stays disabled but keeps its value.
		this.m_MaximumParallelServers.Value = options.MaximumParallelServers;
	}

	/// <summary>
	/// A new <see cref="ApplicationOptions"/> object with the user configured options
	/// </summary>
	public ApplicationOptions BuildOptions()
	{
		ApplicationOptions options = new ApplicationOptions();
		// Trim needs batchSeparator to be set by an earlier LoadOptions call.
		options.BatchSeparator = batchSeparator.Trim();
		options.ExecutionTimeout = Decimal.ToInt32(this.m_ExecutionTimeout.Value);

		options.MaximumCharactersPerColumn = Decimal.ToInt32(this.m_MaxCharsPerColumn.Value);

		options.MaximumNonXMLDataRetrieved = Decimal.ToInt32(this.m_MaxNonXMLData.Value);
		// Inverse of the mapping in LoadOptions; index 3 and an unselected combo (-1) both give
		// int.MaxValue.
		switch (this.m_MaxXMLData.SelectedIndex)
		{
			case 0:
				options.MaximumXMLDataRetrieved = 1048576;
				break;
			case 1:
				options.MaximumXMLDataRetrieved = 2097152;
				break;
			case 2:
				options.MaximumXMLDataRetrieved = 5242880;
				break;
			default:
				options.MaximumXMLDataRetrieved = int.MaxValue;
				break;
		}
		options.DisplayFormat = displayFormat;
		options.UseParallelExecution = m_UseParallelExecution.Checked;
		// The cast cannot lose digits, since the control holds whole numbers from 2 to 25.
		options.MaximumParallelServers = (int)this.m_MaximumParallelServers.Value;
		return options;
	}

	// Private Methods (5) 

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
            System.Windows.Forms.TabControl theTabControl;
            System.Windows.Forms.TabPage theTabPage;
            System.Windows.Forms.GroupBox textResultsGroup;
            System.Windows.Forms.Label label9;
            System.Windows.Forms.GroupBox maxCharactersRetrievedGroup;
            System.Windows.Forms.Label label8;
            System.Windows.Forms.Label label6;
            System.Windows.Forms.GroupBox ExecutionGroup;
            System.Windows.Forms.Label optimizationLabel;
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label label3;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
            this.m_MaxCharsPerColumn = new System.Windows.Forms.NumericUpDown();
            this.m_MaxXMLData = new System.Windows.Forms.ComboBox();
            this.m_MaxNonXMLData = new System.Windows.Forms.NumericUpDown();
            this.optimizationFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.m_ParallelExecutionIHA = new ZalriLio.SQL.Controls.InteractiveHelp.InteractiveHelpAnchor();
            this.m_ExecutionTimeout = new System.Windows.Forms.NumericUpDown();
            this.m_UseSerialExecution = new System.Windows.Forms.RadioButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_ServerCountLabel = new System.Windows.Forms.Label();
            this.m_MaximumParallelServers = new System.Windows.Forms.NumericUpDown();
            this.m_UseParallelExecution = new System.Windows.Forms.RadioButton();
            this.m_RestoreDefaults = new System.Windows.Forms.Button();
            this.m_Cancel = new System.Windows.Forms.Button();
            this.m_OK = new System.Windows.Forms.Button();
            theTabControl = new System.Windows.Forms.TabControl();
            theTabPage = new System.Windows.Forms.TabPage();
            textResultsGroup = new System.Windows.Forms.GroupBox();
            label9 = new System.Windows.Forms.Label();
            maxCharactersRetrievedGroup = new System.Windows.Forms.GroupBox();
            label8 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            ExecutionGroup = new System.Windows.Forms.GroupBox();
            optimizationLabel = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            theTabControl.SuspendLayout();
            theTabPage.SuspendLayout();
            textResultsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_MaxCharsPerColumn)).BeginInit();
            maxCharactersRetrievedGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_MaxNonXMLData)).BeginInit();
            ExecutionGroup.SuspendLayout();
            this.optimizationFlowLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ExecutionTimeout)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_MaximumParallelServers)).BeginInit();
            this.SuspendLayout();
            // 
            // theTabControl
            // 
            theTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            theTabControl.Controls.Add(theTabPage);
            theTabControl.Location = new System.Drawing.Point(-35, -42);
            theTabControl.Name = "theTabControl";
            theTabControl.SelectedIndex = 0;
            theTabControl.Size = new System.Drawing.Size(464, 418);
            theTabControl.TabIndex = 0;
            theTabControl.TabStop = false;
            // 
            // theTabPage
            // 
            theTabPage.Controls.Add(textResultsGroup);
            theTabPage.Controls.Add(maxCharactersRetrievedGroup);
            theTabPage.Controls.Add(ExecutionGroup);
            theTabPage.Location = new System.Drawing.Point(4, 22);
            theTabPage.Name = "theTabPage";
            theTabPage.Padding = new System.Windows.Forms.Padding(3);
            theTabPage.Size = new System.Drawing.Size(456, 392);
            theTabPage.TabIndex = 1;
            theTabPage.Text = "tabPage2";
            theTabPage.UseVisualStyleBackColor = true;
            // 
            // textResultsGroup
            // 
            textResultsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            textResultsGroup.Controls.Add(label9);
            textResultsGroup.Controls.Add(this.m_MaxCharsPerColumn);
            textResultsGroup.Location = new System.Drawing.Point(43, 301);
            textResultsGroup.Name = "textResultsGroup";
            textResultsGroup.Size = new System.Drawing.Size(370, 75);
            textResultsGroup.TabIndex = 2;
            textResultsGroup.TabStop = false;
            textResultsGroup.Text = "Text results";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(18, 20);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(230, 13);
            label9.TabIndex = 0;
            label9.Text = "&Maximum characters displayed in each column:";
            // 
            // m_MaxCharsPerColumn
            // 
            this.m_MaxCharsPerColumn.Location = new System.Drawing.Point(123, 40);
            this.m_MaxCharsPerColumn.Maximum = new decimal(new int[] {
            8192,
            0,
            0,
            0});
            this.m_MaxCharsPerColumn.Minimum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.m_MaxCharsPerColumn.Name = "m_MaxCharsPerColumn";
            this.m_MaxCharsPerColumn.Size = new System.Drawing.Size(120, 21);
            this.m_MaxCharsPerColumn.TabIndex = 1;
            this.m_MaxCharsPerColumn.Value = new decimal(new int[] {
            256,
            0,
            0,
            0});
            // 
            // maxCharactersRetrievedGroup
            // 
            maxCharactersRetrievedGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            maxCharactersRetrievedGroup.Controls.Add(this.m_MaxXMLData);
            maxCharactersRetrievedGroup.Controls.Add(label8);
            maxCharactersRetrievedGroup.Controls.Add(this.m_MaxNonXMLData);
            maxCharactersRetrievedGroup.Controls.Add(label6);
            maxCharactersRetrievedGroup.Location = new System.Drawing.Point(43, 188);
            maxCharactersRetrievedGroup.Name = "maxCharactersRetrievedGroup";
            maxCharactersRetrievedGroup.Size = new System.Drawing.Size(370, 100);
            maxCharactersRetrievedGroup.TabIndex = 1;
            maxCharactersRetrievedGroup.TabStop = false;
            maxCharactersRetrievedGroup.Text = "Maximum characters retrieved";
            // 
            // m_MaxXMLData
            // 
            this.m_MaxXMLData.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_MaxXMLData.FormattingEnabled = true;
            this.m_MaxXMLData.Items.AddRange(new object[] {
            "1MB",
            "2MB",
            "5MB",
            "Unlimited"});
            this.m_MaxXMLData.Location = new System.Drawing.Point(123, 55);
            this.m_MaxXMLData.Name = "m_MaxXMLData";
            this.m_MaxXMLData.Size = new System.Drawing.Size(120, 21);
            this.m_MaxXMLData.TabIndex = 3;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(62, 58);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(55, 13);
            label8.TabIndex = 2;
            label8.Text = "&XML data:";
            // 
            // m_MaxNonXMLData
            // 
            this.m_MaxNonXMLData.Location = new System.Drawing.Point(123, 29);
            this.m_MaxNonXMLData.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.m_MaxNonXMLData.Minimum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.m_MaxNonXMLData.Name = "m_MaxNonXMLData";
            this.m_MaxNonXMLData.Size = new System.Drawing.Size(120, 21);
            this.m_MaxNonXMLData.TabIndex = 1;
            this.m_MaxNonXMLData.Value = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(40, 31);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(77, 13);
            label6.TabIndex = 0;
            label6.Text = "&Non XML data:";
            // 
            // ExecutionGroup
            // 
            ExecutionGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            ExecutionGroup.Controls.Add(this.optimizationFlowLayout);
            ExecutionGroup.Controls.Add(label3);
            ExecutionGroup.Controls.Add(this.m_ExecutionTimeout);
            ExecutionGroup.Controls.Add(label1);
            ExecutionGroup.Controls.Add(this.m_UseSerialExecution);
            ExecutionGroup.Controls.Add(this.flowLayoutPanel1);
            ExecutionGroup.Controls.Add(this.m_UseParallelExecution);
            ExecutionGroup.Location = new System.Drawing.Point(43, 27);
            ExecutionGroup.Name = "ExecutionGroup";
            ExecutionGroup.Size = new System.Drawing.Size(370, 150);
            ExecutionGroup.TabIndex = 0;
            ExecutionGroup.TabStop = false;
            ExecutionGroup.Text = "Execution";
            // 
            // optimizationFlowLayout
            // 
            this.optimizationFlowLayout.AutoSize = true;
            this.optimizationFlowLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.optimizationFlowLayout.Controls.Add(optimizationLabel);
            this.optimizationFlowLayout.Controls.Add(this.m_ParallelExecutionIHA);
            this.optimizationFlowLayout.Location = new System.Drawing.Point(21, 49);
            this.optimizationFlowLayout.Margin = new System.Windows.Forms.Padding(0);
            this.optimizationFlowLayout.Name = "optimizationFlowLayout";
            this.optimizationFlowLayout.Size = new System.Drawing.Size(95, 22);
            this.optimizationFlowLayout.TabIndex = 3;
            // 
            // optimizationLabel
            // 
            optimizationLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            optimizationLabel.AutoSize = true;
            optimizationLabel.Location = new System.Drawing.Point(0, 4);
            optimizationLabel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            optimizationLabel.Name = "optimizationLabel";
            optimizationLabel.Size = new System.Drawing.Size(70, 13);
            optimizationLabel.TabIndex = 0;
            optimizationLabel.Text = "Optimization:";
            // 
            // m_ParallelExecutionIHA
            // 
            this.m_ParallelExecutionIHA.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_ParallelExecutionIHA.Cursor = System.Windows.Forms.Cursors.Hand;
            this.m_ParallelExecutionIHA.FormTitleColor = System.Drawing.Color.White;
            this.m_ParallelExecutionIHA.HelpText = null;
            this.m_ParallelExecutionIHA.Location = new System.Drawing.Point(76, 3);
            this.m_ParallelExecutionIHA.MaximumSize = new System.Drawing.Size(16, 16);
            this.m_ParallelExecutionIHA.MinimumSize = new System.Drawing.Size(16, 16);
            this.m_ParallelExecutionIHA.Name = "m_ParallelExecutionIHA";
            this.m_ParallelExecutionIHA.Size = new System.Drawing.Size(16, 16);
            this.m_ParallelExecutionIHA.TabIndex = 1;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(171, 25);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(46, 13);
            label3.TabIndex = 2;
            label3.Text = "seconds";
            // 
            // m_ExecutionTimeout
            // 
            this.m_ExecutionTimeout.Location = new System.Drawing.Point(77, 23);
            this.m_ExecutionTimeout.Maximum = new decimal(new int[] {
            32000,
            0,
            0,
            0});
            this.m_ExecutionTimeout.Name = "m_ExecutionTimeout";
            this.m_ExecutionTimeout.Size = new System.Drawing.Size(88, 21);
            this.m_ExecutionTimeout.TabIndex = 1;
            this.m_ExecutionTimeout.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(18, 25);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(53, 13);
            label1.TabIndex = 0;
            label1.Text = "&Time-out:";
            // 
            // m_UseSerialExecution
            // 
            this.m_UseSerialExecution.AutoSize = true;
            this.m_UseSerialExecution.Location = new System.Drawing.Point(43, 74);
            this.m_UseSerialExecution.Name = "m_UseSerialExecution";
            this.m_UseSerialExecution.Size = new System.Drawing.Size(143, 17);
            this.m_UseSerialExecution.TabIndex = 4;
            this.m_UseSerialExecution.TabStop = true;
            this.m_UseSerialExecution.Text = "&Serial execution (slower)";
            this.m_UseSerialExecution.UseVisualStyleBackColor = true;
            this.m_UseSerialExecution.CheckedChanged += new System.EventHandler(this.ExecutionModeChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.m_ServerCountLabel);
            this.flowLayoutPanel1.Controls.Add(this.m_MaximumParallelServers);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(71, 114);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(292, 33);
            this.flowLayoutPanel1.TabIndex = 6;
            // 
            // m_ServerCountLabel
            // 
            this.m_ServerCountLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_ServerCountLabel.AutoSize = true;
            this.m_ServerCountLabel.Location = new System.Drawing.Point(0, 7);
            this.m_ServerCountLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_ServerCountLabel.Name = "m_ServerCountLabel";
            this.m_ServerCountLabel.Size = new System.Drawing.Size(228, 13);
            this.m_ServerCountLabel.TabIndex = 0;
            this.m_ServerCountLabel.Text = "D&atabases to execute against simultaneously:";
            // 
            // m_MaximumParallelServers
            // 
            this.m_MaximumParallelServers.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_MaximumParallelServers.Location = new System.Drawing.Point(231, 3);
            this.m_MaximumParallelServers.Maximum = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.m_MaximumParallelServers.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.m_MaximumParallelServers.Name = "m_MaximumParallelServers";
            this.m_MaximumParallelServers.Size = new System.Drawing.Size(43, 21);
            this.m_MaximumParallelServers.TabIndex = 1;
            this.m_MaximumParallelServers.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // m_UseParallelExecution
            // 
            this.m_UseParallelExecution.AutoSize = true;
            this.m_UseParallelExecution.Location = new System.Drawing.Point(43, 97);
            this.m_UseParallelExecution.Name = "m_UseParallelExecution";
            this.m_UseParallelExecution.Size = new System.Drawing.Size(109, 17);
            this.m_UseParallelExecution.TabIndex = 5;
            this.m_UseParallelExecution.TabStop = true;
            this.m_UseParallelExecution.Text = "&Parallel execution";
            this.m_UseParallelExecution.UseVisualStyleBackColor = true;
            this.m_UseParallelExecution.CheckedChanged += new System.EventHandler(this.ExecutionModeChanged);
            // 
            // m_RestoreDefaults
            // 
            this.m_RestoreDefaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_RestoreDefaults.Location = new System.Drawing.Point(12, 385);
            this.m_RestoreDefaults.Name = "m_RestoreDefaults";
            this.m_RestoreDefaults.Size = new System.Drawing.Size(108, 23);
            this.m_RestoreDefaults.TabIndex = 1;
            this.m_RestoreDefaults.Text = "&Restore Defaults";
            this.m_RestoreDefaults.UseVisualStyleBackColor = true;
            this.m_RestoreDefaults.Click += new System.EventHandler(this.m_RestoreDefaults_Click);
            // 
            // m_Cancel
            // 
            this.m_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_Cancel.Location = new System.Drawing.Point(303, 385);
            this.m_Cancel.Name = "m_Cancel";
            this.m_Cancel.Size = new System.Drawing.Size(79, 23);
            this.m_Cancel.TabIndex = 3;
            this.m_Cancel.Text = "Cancel";
            this.m_Cancel.UseVisualStyleBackColor = true;
            // 
            // m_OK
            // 
            this.m_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_OK.Location = new System.Drawing.Point(218, 385);
            this.m_OK.Name = "m_OK";
            this.m_OK.Size = new System.Drawing.Size(79, 23);
            this.m_OK.TabIndex = 2;
            this.m_OK.Text = "OK";
            this.m_OK.UseVisualStyleBackColor = true;
            this.m_OK.Click += new System.EventHandler(this.m_OK_Click);
            // 
            // OptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(394, 417);
            this.Controls.Add(theTabControl);
            this.Controls.Add(this.m_OK);
            this.Controls.Add(this.m_Cancel);
            this.Controls.Add(this.m_RestoreDefaults);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Application Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OptionsForm_FormClosing);
            theTabControl.ResumeLayout(false);
            theTabPage.ResumeLayout(false);
            textResultsGroup.ResumeLayout(false);
            textResultsGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_MaxCharsPerColumn)).EndInit();
            maxCharactersRetrievedGroup.ResumeLayout(false);
            maxCharactersRetrievedGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_MaxNonXMLData)).EndInit();
            ExecutionGroup.ResumeLayout(false);
            ExecutionGroup.PerformLayout();
            this.optimizationFlowLayout.ResumeLayout(false);
            this.optimizationFlowLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ExecutionTimeout)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_MaximumParallelServers)).EndInit();
            this.ResumeLayout(false);

	}

	/// <summary>
	/// Handles the Click event of the m_OK control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
	private void m_OK_Click(object sender, EventArgs e)
	{
		// Cancel needs no handler because the designer sets its DialogResult directly.
		this.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.Close();	
	}

	/// <summary>
	/// Handles the FormClosing event of the OptionsForm control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
	private void OptionsForm_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Runs on every close, whether by OK, Cancel or Escape.
		Program.SaveFormLayout(this, false);
	}

	/// <summary>
	/// Handles the Click event of the m_RestoreDefaults control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
	private void m_RestoreDefaults_Click(object sender, EventArgs e)
	{
		// Overwrites the controls and both held fields; nothing leaves the form until BuildOptions
		// is called.
		LoadOptions(ApplicationOptions.Default);
	}

	/// <summary>
	/// Handles the CheckedChanged event of the ExecutionModeChanged control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
	private void ExecutionModeChanged(object sender, EventArgs e)
	{
		// Both radio buttons use this handler, so the label and count follow whichever button is
		// now checked.
		this.m_ServerCountLabel.Enabled = this.m_MaximumParallelServers.Enabled = this.m_UseParallelExecution.Checked;
	}

	/// <summary>
	/// See <see cref="M:System.Windows.Forms.Control.Dispose(System.Boolean)"/>
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#endregion Methods
}
