using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZalriLio.Licensing.Client;

internal sealed class AboutForm : System.Windows.Forms.Form
{
	private System.ComponentModel.IContainer components;
	private PictureBox pictureBox1;
	private Button okButton;
	private Label copyrightLabel;
	private Label versionLabel;
	private System.Windows.Forms.Timer timer1;
	private Label m_SerialNumber;

	public AboutForm()
	{
		InitializeComponent();

		// Setting OK as both accept and cancel button lets Enter and Esc both close the dialog.
		AcceptButton = okButton;
		CancelButton = okButton;
	}

	private void okButton_Click(object sender, System.EventArgs e)
	{
		Close();
	}

	private void AboutForm_Load(object sender, System.EventArgs e)
	{
		copyrightLabel.Text = AssemblyInfo.AssemblyCopyright;
		this.versionLabel.Text = "SQL Multi Script " + AssemblyInfo.AssemblyVersion;

		//show the licence info
		ZalriLio.Licensing.Client.Licence licence = Program.Licence;
		// Program.Licence loads the licence on first use, so this read can trigger that load.
		if (licence.Activated)
		{
			m_SerialNumber.Text = string.Format("Serial Number: {0}", licence.SerialNumber);
		}
		else
		{
			m_SerialNumber.Text = "Unlicensed trial";
		}
	}

	private void AboutForm_HelpRequested(object sender, HelpEventArgs hlpevent)
	{
		ZalriLio.SQL.Controls.Help.HelpSystem.ShowHelp(sender as Control, 5010);
	}

	private void timer1_Tick(object sender, System.EventArgs e)
	{
		// The timer is disabled before ShowDialog because the modal loop keeps pumping messages. A
		// timer left enabled would tick again every 30 seconds and open more dialogs.
		timer1.Enabled = false;

		using (EasterEggForm easterEgg = new EasterEggForm())
		{
			easterEgg.ShowDialog(this);
		}
	}

	protected override void Dispose( bool disposing )
	{
		// timer1 was created in the components container, so disposing the container stops it as
		// well.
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
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
		this.pictureBox1 = new System.Windows.Forms.PictureBox();
		this.okButton = new System.Windows.Forms.Button();
		this.copyrightLabel = new System.Windows.Forms.Label();
		this.versionLabel = new System.Windows.Forms.Label();
		this.timer1 = new System.Windows.Forms.Timer(this.components);
		this.m_SerialNumber = new System.Windows.Forms.Label();
		((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
		this.SuspendLayout();
		// 
		// pictureBox1
		// 
		this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
		this.pictureBox1.Image = ((System.Drawing.Image)(SQLMultiScript.Properties.ImageResources.About));
		this.pictureBox1.Location = new System.Drawing.Point(0, 0);
		this.pictureBox1.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
		this.pictureBox1.Name = "pictureBox1";
		this.pictureBox1.Size = new System.Drawing.Size(424, 208);
		this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.pictureBox1.TabIndex = 0;
		this.pictureBox1.TabStop = false;
		// 
		// okButton
		// 
		this.okButton.Location = new System.Drawing.Point(337, 241);
		this.okButton.Name = "okButton";
		this.okButton.Size = new System.Drawing.Size(75, 23);
		this.okButton.TabIndex = 1;
		this.okButton.Text = "OK";
		this.okButton.UseVisualStyleBackColor = true;
		this.okButton.Click += new System.EventHandler(this.okButton_Click);
		// 
		// copyrightLabel
		// 
		this.copyrightLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
		this.copyrightLabel.Location = new System.Drawing.Point(12, 211);
		this.copyrightLabel.Name = "copyrightLabel";
		this.copyrightLabel.Size = new System.Drawing.Size(212, 20);
		this.copyrightLabel.TabIndex = 2;
		this.copyrightLabel.Text = "(c) Fabrikam 2007";
		this.copyrightLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// versionLabel
		// 
		this.versionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.versionLabel.Location = new System.Drawing.Point(218, 211);
		this.versionLabel.Name = "versionLabel";
		this.versionLabel.Size = new System.Drawing.Size(194, 20);
		this.versionLabel.TabIndex = 3;
		this.versionLabel.Text = "SQL Multi Script 1.0.0.0";
		this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		// 
		// timer1
		// 
		this.timer1.Enabled = true;
		this.timer1.Interval = 30000;
		this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
		// 
		// m_SerialNumber
		// 
		this.m_SerialNumber.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
					| System.Windows.Forms.AnchorStyles.Right)));
		this.m_SerialNumber.Location = new System.Drawing.Point(12, 241);
		this.m_SerialNumber.Name = "m_SerialNumber";
		this.m_SerialNumber.Size = new System.Drawing.Size(319, 23);
		this.m_SerialNumber.TabIndex = 4;
		this.m_SerialNumber.Text = "016-001-012345-6789";
		this.m_SerialNumber.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// AboutForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(424, 268);
		this.Controls.Add(this.m_SerialNumber);
		this.Controls.Add(this.versionLabel);
		this.Controls.Add(this.copyrightLabel);
		this.Controls.Add(this.okButton);
		this.Controls.Add(this.pictureBox1);
		this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "AboutForm";
		this.ShowInTaskbar = false;
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "About SQL Multi Script";
		this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.AboutForm_HelpRequested);
		this.Load += new System.EventHandler(this.AboutForm_Load);
		((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion
}
