/*
 * A borderless, centred splash window. The caller shows it and then blocks in WaitUntilDone, which
 * pumps messages until the Shown handler sets a flag and then paints the window.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// Shown by Program.Main while the engine and the main window load.
/// </summary>
internal sealed class SplashForm : System.Windows.Forms.Form
{
	private System.ComponentModel.IContainer components = null;
	private Panel borderPanel;
	private Label titleLabel;
	private Label loadingLabel;
	/// <summary>
	/// Set only by SplashForm_Shown; WaitUntilDone spins on it.
	/// </summary>
	private bool m_Shown;

	public SplashForm()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Called after Show. Main runs no message loop yet, so messages are pumped here until the
	/// splash has been shown and painted; then it stays on screen while the main window loads.
	/// </summary>
	public void WaitUntilDone()
	{
		while (!m_Shown)
		{
			// DoEvents lets the window process its show and paint messages. Without it, Shown
			// would never fire on this thread and the loop would not end.
			System.Windows.Forms.Application.DoEvents();
		}
		Update();
	}

	private void SplashForm_Shown(object sender, EventArgs e)
	{
		m_Shown = true;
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
		this.borderPanel = new System.Windows.Forms.Panel();
		this.titleLabel = new System.Windows.Forms.Label();
		this.loadingLabel = new System.Windows.Forms.Label();
		this.borderPanel.SuspendLayout();
		this.SuspendLayout();
		// 
		// borderPanel
		// 
		this.borderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.borderPanel.Controls.Add(this.loadingLabel);
		this.borderPanel.Controls.Add(this.titleLabel);
		this.borderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.borderPanel.Location = new System.Drawing.Point(0, 0);
		this.borderPanel.Name = "borderPanel";
		this.borderPanel.Size = new System.Drawing.Size(360, 120);
		this.borderPanel.TabIndex = 0;
		// 
		// titleLabel
		// 
		this.titleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.titleLabel.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.titleLabel.Location = new System.Drawing.Point(0, 0);
		this.titleLabel.Name = "titleLabel";
		this.titleLabel.Padding = new System.Windows.Forms.Padding(12, 0, 12, 0);
		this.titleLabel.Size = new System.Drawing.Size(358, 86);
		this.titleLabel.TabIndex = 0;
		this.titleLabel.Text = "SQL Multi Script";
		this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// loadingLabel
		// 
		this.loadingLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.loadingLabel.Location = new System.Drawing.Point(0, 86);
		this.loadingLabel.Name = "loadingLabel";
		this.loadingLabel.Padding = new System.Windows.Forms.Padding(12, 0, 12, 0);
		this.loadingLabel.Size = new System.Drawing.Size(358, 32);
		this.loadingLabel.TabIndex = 1;
		this.loadingLabel.Text = "Loading...";
		this.loadingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// SplashForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.BackColor = System.Drawing.SystemColors.Window;
		this.ClientSize = new System.Drawing.Size(360, 120);
		this.ControlBox = false;
		this.Controls.Add(this.borderPanel);
		this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.Name = "SplashForm";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "SQL Multi Script";
		this.Shown += new System.EventHandler(this.SplashForm_Shown);
		this.borderPanel.ResumeLayout(false);
		this.ResumeLayout(false);

	}
	#endregion
}
