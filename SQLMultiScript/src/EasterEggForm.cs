/*
 * Shows a dialog that is meant to run as a short animation. fadeBox1 covers slider1, since both
 * have the same bounds and fadeBox1 is added first and so sits on top. Ten seconds after the form
 * is created, the timer starts the fade. When the fade ends, fadeBox1 is hidden, and when the
 * slider reports completion a thank-you message box appears.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

internal class EasterEggForm : System.Windows.Forms.Form
{
	private SliderControl slider1;
	private FadeBox fadeBox1;
	private System.Timers.Timer timer1;
	private System.ComponentModel.Container components = null;

	public EasterEggForm()
	{
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing && components != null )
			components.Dispose();
		// The timer is in no container, so a form closed before it fires stops it here.
		if( disposing )
			timer1.Dispose();
		base.Dispose( disposing );
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EasterEggForm));
		this.timer1 = new System.Timers.Timer();
		this.fadeBox1 = new FadeBox();
		this.slider1 = new SliderControl();
		((System.ComponentModel.ISupportInitialize)(this.timer1)).BeginInit();
		this.SuspendLayout();
		// 
		// timer1
		// 
		this.timer1.Enabled = true;
		this.timer1.Interval = 10000;
		this.timer1.SynchronizingObject = this;
		this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
		// 
		// fadeBox1
		// 
		this.fadeBox1.Image = ((System.Drawing.Image)(resources.GetObject("fadeBox1.Image")));
		this.fadeBox1.Location = new System.Drawing.Point(8, 8);
		this.fadeBox1.Name = "fadeBox1";
		this.fadeBox1.Size = new System.Drawing.Size(576, 380);
		this.fadeBox1.TabIndex = 1;
		this.fadeBox1.FadeCompleted += new System.EventHandler(this.fadeBox1_FadeCompleted);
		// 
		// slider1
		// 
		this.slider1.BackColor = System.Drawing.Color.Yellow;
		this.slider1.Image = ((System.Drawing.Image)(resources.GetObject("slider1.Image")));
		this.slider1.Location = new System.Drawing.Point(8, 8);
		this.slider1.Name = "slider1";
		this.slider1.Size = new System.Drawing.Size(576, 380);
		this.slider1.TabIndex = 0;
		this.slider1.SlideComplete += new System.EventHandler(this.slider1_SlideComplete);
		// 
		// EasterEgg
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(594, 398);
		this.Controls.Add(this.fadeBox1);
		this.Controls.Add(this.slider1);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "EasterEgg";
		this.ShowInTaskbar = false;
		this.Text = "SQL Multi Script Team - October 2007";
		this.Load += new System.EventHandler(this.EasterEgg_Load);
		((System.ComponentModel.ISupportInitialize)(this.timer1)).EndInit();
		this.ResumeLayout(false);

	}


	#endregion

	private void slider1_SlideComplete(object sender, System.EventArgs e)
	{
		MessageBox.Show("Everyone at Fabrikam thanks you for using our products.\nPlease let us know if you have any ideas about how we can improve any of our tools!", "Congratulations!");
	}

	private void fadeBox1_FadeCompleted(object sender, System.EventArgs e)
	{
		// Hiding the fade box reveals slider1, which sits in exactly the same bounds beneath it.
		fadeBox1.Hide();			
	}

	/// <summary>
	/// SynchronizingObject is set to this form, so Elapsed runs on the UI thread and can touch
	/// controls directly.
	/// </summary>
	private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		fadeBox1.StartFade();
		// The timer is disabled after the first elapse so the fade starts once rather than every
		// 10 seconds.
		timer1.Enabled = false;
	}

	private void EasterEgg_Load(object sender, System.EventArgs e)
	{
	}
}
