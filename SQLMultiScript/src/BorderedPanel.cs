using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

/// <summary>
/// A panel that draws its single-line border in a configurable colour
/// </summary>
internal sealed class BorderedPanel : Panel
{
	#region DLL imports

	/// <summary>
	/// Gets the device context for a window
	/// </summary>
	/// <param name="hWnd">Window handle</param>
	/// <returns>A handle to the device context for the window</returns>
	[DllImport("user32.dll")]
	private static extern IntPtr GetWindowDC(IntPtr hWnd);

	/// <summary>
	/// Releases a device context
	/// </summary>
	/// <param name="hWnd">Window handle</param>
	/// <param name="hDC">Device context handle</param>
	/// <returns>Success indicator</returns>
	[DllImport("user32.dll")]
	private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

	#endregion

	/// <summary>Windows message sent when the non-client area needs painting</summary>
	private const int WM_NCPAINT = 0x85;

	private Color lineColor = Color.Gray;

	public Color BorderColor
	{
		get { return lineColor; }
		// Invalidating triggers OnPaint, which redraws the border in the new colour.
		set { lineColor = value; Invalidate(); }
	}

	/// <summary>
	/// Constructor
	/// </summary>
	public BorderedPanel()
	{
		SetStyle(ControlStyles.DoubleBuffer, true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, false);
		SetStyle(ControlStyles.ResizeRedraw, true);
		SetStyle(ControlStyles.UserPaint, true);
		SetStyle(ControlStyles.SupportsTransparentBackColor, true);
	}

	/// <summary>
	/// OnPaint event handler
	/// </summary>
	/// <param name="e">Event arguments</param>
	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		if (BorderStyle == BorderStyle.FixedSingle)
		{
			// The window DC covers the non-client area, so the border is drawn over the standard
			// one. Each GetWindowDC must be matched by ReleaseDC.
			IntPtr hDC = GetWindowDC(Handle);

			using (Graphics g = Graphics.FromHdc(hDC))
			{
				// Window coordinates, so 0,0 with the full Width and Height traces the outer edge.
				ControlPaint.DrawBorder(g, new Rectangle(0, 0, Width, Height), lineColor, ButtonBorderStyle.Solid);
			}

			ReleaseDC(Handle, hDC);
		}
	}

	/// <summary>
	/// Windows message handler
	/// </summary>
	/// <param name="m">The Windows message to process</param>
	protected override void WndProc(ref Message m)
	{
		if (m.Msg == WM_NCPAINT)
		{
			// Windows paints its own border on this message. Queuing a repaint makes OnPaint draw
			// over it afterwards, and false leaves child controls unrepainted.
			Invalidate(false);
		}

		base.WndProc(ref m);
	}
}
