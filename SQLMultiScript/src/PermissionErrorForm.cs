/*
 * A fixed-size warning dialog that shows the path of a file that could not be written. Its buttons
 * close it with a DialogResult of Retry, Yes or Cancel, and callers set FileName before showing
 * it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// Shown when results cannot be written to a file. Its answer drives the save loops of the results
/// panel: Retry writes to the same file again, Yes asks for another file name, Cancel gives up.
/// </summary>
internal sealed class PermissionErrorForm : System.Windows.Forms.Form
{
	private System.ComponentModel.IContainer components = null;
	private PictureBox m_Icon;
	private Label m_Message;
	private Button m_Retry;
	private Button m_SaveAs;
	private Button m_Cancel;
	private string m_FileName;

	public PermissionErrorForm()
	{
		InitializeComponent();

		m_Icon.Image = SystemIcons.Warning.ToBitmap();
		// Enter picks Retry and Escape picks Cancel, so the keyboard gives the same DialogResult
		// as those two buttons.
		AcceptButton = m_Retry;
		CancelButton = m_Cancel;
	}

	/// <summary>
	/// The file that could not be written
	/// </summary>
	public string FileName
	{
		get { return m_FileName; }
		set
		{
			m_FileName = value;
			// This replaces the placeholder text set in InitializeComponent, so the path appears
			// only once FileName is set. The label is anchored on all sides and trims long paths
			// with an ellipsis.
			m_Message.Text = String.Format("SQL Multi Script could not write to the file:\n\n{0}\n\n" +
				"You may not have permission to write there, or the file may be open in another program.", value);
		}
	}

	protected override void Dispose( bool disposing )
	{
		if( disposing && components != null )
			components.Dispose();
		base.Dispose( disposing );
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.m_Icon = new System.Windows.Forms.PictureBox();
		this.m_Message = new System.Windows.Forms.Label();
		this.m_Retry = new System.Windows.Forms.Button();
		this.m_SaveAs = new System.Windows.Forms.Button();
		this.m_Cancel = new System.Windows.Forms.Button();
		((System.ComponentModel.ISupportInitialize)(this.m_Icon)).BeginInit();
		this.SuspendLayout();
		// 
		// m_Icon
		// 
		this.m_Icon.Location = new System.Drawing.Point(12, 12);
		this.m_Icon.Name = "m_Icon";
		this.m_Icon.Size = new System.Drawing.Size(32, 32);
		this.m_Icon.TabIndex = 0;
		this.m_Icon.TabStop = false;
		// 
		// m_Message
		// 
		this.m_Message.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					| System.Windows.Forms.AnchorStyles.Left)
					| System.Windows.Forms.AnchorStyles.Right)));
		this.m_Message.AutoEllipsis = true;
		this.m_Message.Location = new System.Drawing.Point(56, 12);
		this.m_Message.Name = "m_Message";
		this.m_Message.Size = new System.Drawing.Size(336, 96);
		this.m_Message.TabIndex = 1;
		this.m_Message.Text = "SQL Multi Script could not write to the file.";
		// 
		// m_Retry
		// 
		this.m_Retry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.m_Retry.DialogResult = System.Windows.Forms.DialogResult.Retry;
		this.m_Retry.Location = new System.Drawing.Point(155, 120);
		this.m_Retry.Name = "m_Retry";
		this.m_Retry.Size = new System.Drawing.Size(75, 23);
		this.m_Retry.TabIndex = 2;
		this.m_Retry.Text = "&Retry";
		this.m_Retry.UseVisualStyleBackColor = true;
		// 
		// m_SaveAs
		// 
		this.m_SaveAs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.m_SaveAs.DialogResult = System.Windows.Forms.DialogResult.Yes;
		this.m_SaveAs.Location = new System.Drawing.Point(236, 120);
		this.m_SaveAs.Name = "m_SaveAs";
		this.m_SaveAs.Size = new System.Drawing.Size(75, 23);
		this.m_SaveAs.TabIndex = 3;
		this.m_SaveAs.Text = "Save &As...";
		this.m_SaveAs.UseVisualStyleBackColor = true;
		// 
		// m_Cancel
		// 
		this.m_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.m_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.m_Cancel.Location = new System.Drawing.Point(317, 120);
		this.m_Cancel.Name = "m_Cancel";
		this.m_Cancel.Size = new System.Drawing.Size(75, 23);
		this.m_Cancel.TabIndex = 4;
		this.m_Cancel.Text = "Cancel";
		this.m_Cancel.UseVisualStyleBackColor = true;
		// 
		// PermissionErrorForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(404, 155);
		this.Controls.Add(this.m_Icon);
		this.Controls.Add(this.m_Message);
		this.Controls.Add(this.m_Retry);
		this.Controls.Add(this.m_SaveAs);
		this.Controls.Add(this.m_Cancel);
		this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "PermissionErrorForm";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Unable to Save";
		((System.ComponentModel.ISupportInitialize)(this.m_Icon)).EndInit();
		this.ResumeLayout(false);

	}
	#endregion
}
