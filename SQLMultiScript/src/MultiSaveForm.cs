using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SQLMultiScript.Properties;

/// <summary>
/// Displays the list of files that can be saved, and allows the user to choose which ones to save.
/// </summary>
sealed internal class MultiSaveForm : Form
{
	#region Fields (9)
	/// <summary>
	/// Full paths, parallel to the list box items: list box item i shows the file name of
	/// m_saveList[i]. The selection methods depend on this index match.
	/// </summary>
	private List<String> m_saveList;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
	private System.Windows.Forms.CheckedListBox m_CheckedListBox;
	private System.Windows.Forms.Button m_Cancel;
	private System.Windows.Forms.Button m_Save;
	private System.Windows.Forms.Label m_TitleLabel;
	private System.Windows.Forms.Button m_SaveNone;
	private System.Windows.Forms.ToolTip m_ToolTip;

	#endregion Fields

	#region Constructors (1)

	/// <summary>
	/// Initial contructor
	/// </summary>
	public MultiSaveForm()
	{
		this.InitializeComponent();

		this.AcceptButton = m_Save;
		this.CancelButton = m_Cancel;

		m_ToolTip.SetToolTip(m_Save, StringResources.SaveToolTip);
		m_ToolTip.SetToolTip(m_SaveNone, StringResources.DontSaveToolTip);
		m_ToolTip.SetToolTip(m_Cancel, StringResources.CancelToolTip);
	}

	#endregion Constructors

	#region Accessors (9)

	/// <summary>
	/// Gets the file list being displayed.
	/// </summary>
	/// <returns>The files to save.</returns>
	public List<String> GetScriptPaths()
	{
		// Returns a copy, so callers cannot change the list that the list box indexes refer to.
		return new List<String>(m_saveList);
	}

	/// <summary>
	/// Sets the file list being displayed.
	/// </summary>
	/// <param name="value">The files to save.</param>
	public void SetScriptPaths(List<String> value)
	{
		// Copies the caller's list so that later changes to it cannot break the index match. A
		// null list throws here.
		m_saveList = new List<String>(value);
		// Removes the designer's placeholder item so that item indexes start at 0 for the first
		// path.
		m_CheckedListBox.Items.Clear();
		for (int listIndex = 0; listIndex < m_saveList.Count; listIndex++)
		{
			m_CheckedListBox.Items.Add(Path.GetFileName(m_saveList[listIndex]));
			// Every file starts checked. Each call raises ItemCheck, which updates the Save button
			// as it goes.
			m_CheckedListBox.SetItemChecked(listIndex, true);
		}

		// Sets the final state after the loop. An empty list leaves Save disabled.
		m_Save.Enabled = m_saveList.Count > 0;
	}

	/// <summary>
	/// Gets the files that are selected in this dialog box.
	/// </summary>
	/// <returns>The selected files.</returns>
	public List<String> GetSelectedScripts()
	{
		List<String> fileNames = new List<string>();
		foreach (int index in m_CheckedListBox.CheckedIndices)
		{
			// Only indexes inside the saved list are returned, so any extra list box item is
			// ignored.
			if (index >= 0 && index < m_saveList.Count) fileNames.Add(m_saveList[index]);
		}

		return fileNames;
	}

	/// <summary>
	/// Gets the file indexes of the selected files.
	/// </summary>
	/// <returns>The selected file indexes.</returns>
	public List<int> GetCheckedIndices()
	{
		var selectedFileIndexes = new List<int>(m_CheckedListBox.CheckedIndices.Count);
		foreach (int index in m_CheckedListBox.CheckedIndices)
			selectedFileIndexes.Add(index);
		return selectedFileIndexes;
	}

	/// <summary>
	/// Gets the title label text.
	/// </summary>
	/// <returns>The title label text.</returns>
	public String GetTitle()
	{
		return m_TitleLabel.Text;
	}

	/// <summary>
	/// Sets the title label text.
	/// </summary>
	/// <param name="value">The title label text.</param>
	public void SetTitle(String value)
	{
		m_TitleLabel.Text = value;
	}

	/// <summary>
	/// Sets the save tooltip text.
	/// </summary>
	/// <param name="value">The save tooltip text.</param>
	public void SetSaveToolTip(String value)
	{
		m_ToolTip.SetToolTip(m_Save, value);
	}

	/// <summary>
	/// Sets the don't save tooltip text.
	/// </summary>
	/// <param name="value">The don't save tooltip text.</param>
	public void SetDontSaveToolTip(String value)
	{
		m_ToolTip.SetToolTip(m_SaveNone, value);
	}

	/// <summary>
	/// Sets the cancel tooltip text.
	/// </summary>
	/// <param name="value">The cancel tooltip text.</param>
	public void SetCancelToolTip(String value)
	{
		m_ToolTip.SetToolTip(m_Cancel, value);
	}

	#endregion Accessors

	#region Methods (6)

	// Private Methods (5) 

	/// <summary>
	/// Handles the Click event of the Save_Click control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
	private void Save_Click(object sender, System.EventArgs e)
	{
		this.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.Close();
	}

	/// <summary>
	/// Handles the Click event of the Cancel_Click control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
	private void Cancel_Click(object sender, System.EventArgs e)
	{
		this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.Close();
	}

	/// <summary>
	/// Handles the Click event of the SaveNone_Click control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
	private void SaveNone_Click(object sender, System.EventArgs e)
	{
		// Returns OK with nothing checked, so GetSelectedScripts yields an empty list. Setting
		// DialogResult on a modal form is enough to close it.
		this.DialogResult = System.Windows.Forms.DialogResult.OK;
		foreach (int index in GetCheckedIndices())
		{
			m_CheckedListBox.SetItemChecked(index, false);
		}
	}

	/// <summary>
	/// Handles the ItemCheck event of the m_CheckedListBox control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.Forms.ItemCheckEventArgs"/> instance containing the event data.</param>
	private void m_CheckedListBox_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
	{
		// ItemCheck fires before the state changes, so CheckedIndices still has the old count. For
		// example, with one item checked and then unchecked, 1 - 1 = 0 and Save is disabled. Any
		// state other than Checked counts as a decrement.
		int checkCount = m_CheckedListBox.CheckedIndices.Count;

		if (e.NewValue == CheckState.Checked)
		{
			checkCount++;
		}
		else
		{
			checkCount--;
		}

		m_Save.Enabled = checkCount > 0;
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

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.Windows.Forms.FlowLayoutPanel buttonsFlowLayout;
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiSaveForm));
		this.m_Cancel = new System.Windows.Forms.Button();
		this.m_SaveNone = new System.Windows.Forms.Button();
		this.m_Save = new System.Windows.Forms.Button();
		this.m_TitleLabel = new System.Windows.Forms.Label();
		this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
		this.m_CheckedListBox = new System.Windows.Forms.CheckedListBox();
		this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
		buttonsFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
		buttonsFlowLayout.SuspendLayout();
		this.tableLayoutPanel1.SuspendLayout();
		this.SuspendLayout();
		// 
		// buttonsFlowLayout
		// 
		buttonsFlowLayout.AutoSize = true;
		buttonsFlowLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		buttonsFlowLayout.Controls.Add(this.m_Cancel);
		buttonsFlowLayout.Controls.Add(this.m_SaveNone);
		buttonsFlowLayout.Controls.Add(this.m_Save);
		buttonsFlowLayout.Dock = System.Windows.Forms.DockStyle.Fill;
		buttonsFlowLayout.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
		buttonsFlowLayout.Location = new System.Drawing.Point(0, 184);
		buttonsFlowLayout.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
		buttonsFlowLayout.Name = "buttonsFlowLayout";
		buttonsFlowLayout.Size = new System.Drawing.Size(332, 29);
		buttonsFlowLayout.TabIndex = 2;
		// 
		// m_Cancel
		// 
		this.m_Cancel.Location = new System.Drawing.Point(254, 3);
		this.m_Cancel.Name = "m_Cancel";
		this.m_Cancel.Size = new System.Drawing.Size(75, 23);
		this.m_Cancel.TabIndex = 1;
		this.m_Cancel.Text = "Cancel";
		this.m_Cancel.UseVisualStyleBackColor = true;
		this.m_Cancel.Click += new System.EventHandler(this.Cancel_Click);
		// 
		// m_SaveNone
		// 
		this.m_SaveNone.AutoSize = true;
		this.m_SaveNone.Location = new System.Drawing.Point(133, 3);
		this.m_SaveNone.Name = "m_SaveNone";
		this.m_SaveNone.Size = new System.Drawing.Size(115, 23);
		this.m_SaveNone.TabIndex = 2;
		this.m_SaveNone.Text = "&Don\'t Save Changes";
		this.m_SaveNone.UseVisualStyleBackColor = true;
		this.m_SaveNone.Click += new System.EventHandler(this.SaveNone_Click);
		// 
		// m_Save
		// 
		this.m_Save.Location = new System.Drawing.Point(52, 3);
		this.m_Save.Name = "m_Save";
		this.m_Save.Size = new System.Drawing.Size(75, 23);
		this.m_Save.TabIndex = 0;
		this.m_Save.Text = "Save";
		this.m_Save.UseVisualStyleBackColor = true;
		this.m_Save.Click += new System.EventHandler(this.Save_Click);
		// 
		// m_TitleLabel
		// 
		this.m_TitleLabel.AutoSize = true;
		this.m_TitleLabel.Location = new System.Drawing.Point(3, 3);
		this.m_TitleLabel.Margin = new System.Windows.Forms.Padding(3);
		this.m_TitleLabel.Name = "m_TitleLabel";
		this.m_TitleLabel.Size = new System.Drawing.Size(163, 13);
		this.m_TitleLabel.TabIndex = 0;
		this.m_TitleLabel.Text = "Select items to save changes to:";
		// 
		// tableLayoutPanel1
		// 
		this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.tableLayoutPanel1.ColumnCount = 1;
		this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.tableLayoutPanel1.Controls.Add(this.m_TitleLabel, 0, 0);
		this.tableLayoutPanel1.Controls.Add(this.m_CheckedListBox, 0, 1);
		this.tableLayoutPanel1.Controls.Add(buttonsFlowLayout, 0, 2);
		this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 9);
		this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
		this.tableLayoutPanel1.Name = "tableLayoutPanel1";
		this.tableLayoutPanel1.RowCount = 3;
		this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanel1.Size = new System.Drawing.Size(332, 213);
		this.tableLayoutPanel1.TabIndex = 0;
		// 
		// m_CheckedListBox
		// 
		this.m_CheckedListBox.CheckOnClick = true;
		this.m_CheckedListBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_CheckedListBox.FormattingEnabled = true;
		this.m_CheckedListBox.IntegralHeight = false;
		this.m_CheckedListBox.Items.AddRange(new object[] {
            "script1.sql"});
		this.m_CheckedListBox.Location = new System.Drawing.Point(3, 22);
		this.m_CheckedListBox.Name = "m_CheckedListBox";
		this.m_CheckedListBox.Size = new System.Drawing.Size(326, 156);
		this.m_CheckedListBox.TabIndex = 1;
		this.m_CheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.m_CheckedListBox_ItemCheck);
		// 
		// m_ToolTip
		// 
		this.m_ToolTip.AutoPopDelay = 30000;
		this.m_ToolTip.InitialDelay = 500;
		this.m_ToolTip.ReshowDelay = 100;
		// 
		// MultiSaveForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(356, 231);
		this.ControlBox = false;
		this.Controls.Add(this.tableLayoutPanel1);
		this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximumSize = new System.Drawing.Size(616, 836);
		this.MinimumSize = new System.Drawing.Size(330, 164);
		this.Name = "MultiSaveForm";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "SQL Multi Script";
		buttonsFlowLayout.ResumeLayout(false);
		buttonsFlowLayout.PerformLayout();
		this.tableLayoutPanel1.ResumeLayout(false);
		this.tableLayoutPanel1.PerformLayout();
		this.ResumeLayout(false);

	}

	#endregion Methods
}
