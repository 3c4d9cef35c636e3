using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// Shows a picture that StartFade fades out into the back colour. FadeCompleted is raised once the
/// picture has gone.
/// </summary>
internal class FadeBox : System.Windows.Forms.Control
{
	/// <summary>
	/// The opacity drops by this much on every timer tick: 40 ticks of 50 ms, two seconds in all.
	/// </summary>
	private const float FadeStep = 0.025F;

	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Timer fadeTimer;
	private Image m_Image;
	private float m_Opacity = 1F;

	public event EventHandler FadeCompleted;

	public FadeBox()
	{
		InitializeComponent();

		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
			ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
	}

	/// <summary>
	/// The picture, drawn to fill the box
	/// </summary>
	public Image Image
	{
		get { return m_Image; }
		set
		{
			m_Image = value;
			Invalidate();
		}
	}

	/// <summary>
	/// Starts fading the picture out from full opacity
	/// </summary>
	public void StartFade()
	{
		m_Opacity = 1F;
		fadeTimer.Enabled = true;
	}

	private void fadeTimer_Tick(object sender, EventArgs e)
	{
		m_Opacity -= FadeStep;
		if (m_Opacity <= 0F)
		{
			m_Opacity = 0F;
			fadeTimer.Enabled = false;
			Invalidate();
			if (FadeCompleted != null)
				FadeCompleted(this, EventArgs.Empty);
			return;
		}
		Invalidate();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		e.Graphics.Clear(BackColor);
		if (m_Image == null || m_Opacity <= 0F)
			return;

		ColorMatrix matrix = new ColorMatrix();
		matrix.Matrix33 = m_Opacity;
		using (ImageAttributes attributes = new ImageAttributes())
		{
			attributes.SetColorMatrix(matrix);
			e.Graphics.DrawImage(m_Image, ClientRectangle, 0, 0, m_Image.Width, m_Image.Height,
				GraphicsUnit.Pixel, attributes);
		}
	}

	protected override void Dispose( bool disposing )
	{
		if( disposing && components != null )
			components.Dispose();
		base.Dispose( disposing );
	}

	#region Component Designer generated code
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.fadeTimer = new System.Windows.Forms.Timer(this.components);
		// 
		// fadeTimer
		// 
		this.fadeTimer.Interval = 50;
		this.fadeTimer.Tick += new System.EventHandler(this.fadeTimer_Tick);
	}
	#endregion
}
