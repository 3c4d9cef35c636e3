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
	private PictureBox pictureBox1;
	private Label loadingLabel;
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
		this.pictureBox1 = new System.Windows.Forms.PictureBox();
		this.loadingLabel = new System.Windows.Forms.Label();
		((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
		this.SuspendLayout();
		// 
		// pictureBox1
		// 
		this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
		this.pictureBox1.Image = ((System.Drawing.Image)(SQLMultiScript.Properties.ImageResources.About));
		this.pictureBox1.Location = new System.Drawing.Point(0, 0);
		this.pictureBox1.Name = "pictureBox1";
		this.pictureBox1.Size = new System.Drawing.Size(424, 208);
		this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.pictureBox1.TabIndex = 0;
		this.pictureBox1.TabStop = false;
		// 
		// loadingLabel
		// 
		this.loadingLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.loadingLabel.Location = new System.Drawing.Point(0, 208);
		this.loadingLabel.Name = "loadingLabel";
		this.loadingLabel.Padding = new System.Windows.Forms.Padding(12, 0, 12, 0);
		this.loadingLabel.Size = new System.Drawing.Size(424, 32);
		this.loadingLabel.TabIndex = 1;
		this.loadingLabel.Text = "SQL Multi Script is loading...";
		this.loadingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// SplashForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.BackColor = System.Drawing.SystemColors.Window;
		this.ClientSize = new System.Drawing.Size(424, 240);
		this.ControlBox = false;
		this.Controls.Add(this.loadingLabel);
		this.Controls.Add(this.pictureBox1);
		this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.Name = "SplashForm";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "SQL Multi Script";
		this.Shown += new System.EventHandler(this.SplashForm_Shown);
		((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
		this.ResumeLayout(false);

	}
	#endregion
}
