using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// A sliding puzzle: the picture is cut into tiles, one left out, and the tiles are shuffled. A
/// click on a tile next to the gap slides it into the gap; SlideComplete is raised when the picture
/// is whole again. The back colour shows through the gap.
/// </summary>
internal class SliderControl : System.Windows.Forms.Control
{
	private const int Columns = 4;
	private const int Rows = 4;
	/// <summary>
	/// The tile left out of the picture, the last one
	/// </summary>
	private const int Gap = Columns * Rows - 1;

	private Image m_Image;
	/// <summary>
	/// The tile at each position; the picture is whole when every tile is at its own position.
	/// </summary>
	private int[] m_Tiles = new int[Columns * Rows];

	public event EventHandler SlideComplete;

	public SliderControl()
	{
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
			ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);

		for (int position = 0; position < m_Tiles.Length; position++)
			m_Tiles[position] = position;
		Shuffle(new Random());
	}

	/// <summary>
	/// The picture the tiles are cut from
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
	/// Shuffles by sliding random tiles into the gap, so the puzzle can always be solved.
	/// </summary>
	private void Shuffle(Random random)
	{
		do
		{
			for (int move = 0; move < 200; move++)
			{
				int gap = Array.IndexOf(m_Tiles, Gap);
				int position;
				switch (random.Next(4))
				{
					case 0: position = gap - Columns; break;
					case 1: position = gap + Columns; break;
					case 2: position = gap % Columns > 0 ? gap - 1 : -1; break;
					default: position = gap % Columns < Columns - 1 ? gap + 1 : -1; break;
				}
				if (position >= 0 && position < m_Tiles.Length)
					Swap(position, gap);
			}
		} while (IsSolved());
	}

	private void Swap(int first, int second)
	{
		int tile = m_Tiles[first];
		m_Tiles[first] = m_Tiles[second];
		m_Tiles[second] = tile;
	}

	private bool IsSolved()
	{
		for (int position = 0; position < m_Tiles.Length; position++)
		{
			if (m_Tiles[position] != position)
				return false;
		}
		return true;
	}

	private Rectangle TileBounds(int position)
	{
		int width = ClientSize.Width / Columns;
		int height = ClientSize.Height / Rows;
		return new Rectangle((position % Columns) * width, (position / Columns) * height, width, height);
	}

	protected override void OnMouseClick(MouseEventArgs e)
	{
		base.OnMouseClick(e);

		int width = ClientSize.Width / Columns;
		int height = ClientSize.Height / Rows;
		if (width == 0 || height == 0 || e.X >= width * Columns || e.Y >= height * Rows)
			return;

		int position = (e.Y / height) * Columns + e.X / width;
		int gap = Array.IndexOf(m_Tiles, Gap);
		bool besideGap = (position / Columns == gap / Columns && Math.Abs(position - gap) == 1) ||
			Math.Abs(position - gap) == Columns;
		if (!besideGap)
			return;

		Swap(position, gap);
		Invalidate();

		if (IsSolved() && SlideComplete != null)
			SlideComplete(this, EventArgs.Empty);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		e.Graphics.Clear(BackColor);

		for (int position = 0; position < m_Tiles.Length; position++)
		{
			int tile = m_Tiles[position];
			if (tile == Gap)
				continue;

			Rectangle bounds = TileBounds(position);
			if (m_Image != null)
			{
				int width = m_Image.Width / Columns;
				int height = m_Image.Height / Rows;
				Rectangle source = new Rectangle((tile % Columns) * width, (tile / Columns) * height, width, height);
				e.Graphics.DrawImage(m_Image, bounds, source, GraphicsUnit.Pixel);
			}
			// The number of each tile's place, so the puzzle can be solved whatever the picture.
			TextRenderer.DrawText(e.Graphics, (tile + 1).ToString(), Font, bounds, SystemColors.GrayText,
				TextFormatFlags.Left | TextFormatFlags.Top);
			ControlPaint.DrawBorder3D(e.Graphics, bounds, Border3DStyle.Raised);
		}
	}
}
