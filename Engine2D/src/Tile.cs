/*
 * Holds one bitmap, which may be a sprite sheet split into a grid of equal cells. The indexer and
 * NextTile cut cells through GetSubTile into new Tiles with their own bitmaps, naming each one
 * Name plus a two-digit row and column. Graphics2D banks and draws tiles by those names. ColorKey,
 * AlphaColor and AlphaValue rewrite the pixels of ImageData in place.
 */
using System;
using System.Drawing;
using System.IO;//追加

namespace Engine2D//2D 引擎
{
	/// <summary>
	/// 一个类为了2d方法处理
	/// </summary>
	[Serializable()]
	public class Tile : ICloneable//2D Tile画像管理クラス 
	{
		public Bitmap ImageData;//Tile image
		public string Name = "";
		public int TileWidth;//Tile width
		public int TileHeight;//Tile height
		public bool UseColorKey = false;//Use the ColorKey

		public int Width = 0;
		public int Height = 0;
		public int Rows = 1;
		public int Columns = 1;
		/// <summary>
		/// Index of the cell NextTile returned last; the starting value of -1 makes the first call
		/// return cell 0.
		/// </summary>
		public int CurrentSubTile = -1;

		public Tile()
		{
		}

		/// <summary>
		/// a tile for the memory
		/// </summary>
		public Tile(Bitmap bitmap)
		{
			ImageData = bitmap;
			// A single-image tile: one cell the size of the whole bitmap.
			TileWidth = Width = ImageData.Width;
			TileHeight = Height = ImageData.Height;
		}

		public Tile(string filename)
			: this(filename, filename)
		{
		}

		public Tile(string tilename, string filename)
		{
			Name = tilename;
			// The file image is copied into a new Bitmap and then disposed, so the file is not
			// held open.
			using (Image image = Image.FromFile(filename))
				ImageData = new Bitmap(image);
			TileWidth = Width = ImageData.Width;
			TileHeight = Height = ImageData.Height;
		}

		public Tile(string filename, int row, int col)
			: this(filename, filename, row, col)
		{
		}

		public Tile(string tilename, string filename, int row, int col)
		{
			Name = tilename;
			using (Image image = Image.FromFile(filename))
				ImageData = new Bitmap(image);
			Width = ImageData.Width;
			Height = ImageData.Height;
			Rows = row;
			Columns = col;
			// Cell size is an integer quotient, so leftover pixels past the last full cell are
			// never cut; for example, 100 pixels wide in 3 columns gives 33-pixel cells.
			TileWidth = Width / Columns;
			TileHeight = Height / Rows;
		}

		public Tile(string tilename, string filename, Size tileSize)
		{
			Name = tilename;
			using (Image image = Image.FromFile(filename))
				ImageData = new Bitmap(image);
			Width = ImageData.Width;
			Height = ImageData.Height;
			TileWidth = tileSize.Width;
			TileHeight = tileSize.Height;
			// Grid counts are integer quotients; for example, a 100-pixel height with 32-pixel
			// cells gives 3 rows.
			Rows = Height / TileHeight;
			Columns = Width / TileWidth;
		}

		//===复制方法===
		public object Clone()
		{
			// The clone gets its own copy of the bitmap, and its CurrentSubTile starts again at
			// -1.
			Bitmap retBmp = (Bitmap)ImageData.Clone();
			Tile ret = new Tile(retBmp);
			ret.Name = Name;
			ret.Rows = Rows;
			ret.Columns = Columns;
			ret.TileWidth = TileWidth;
			ret.TileHeight = TileHeight;
			ret.UseColorKey = UseColorKey;
			return ret;
		}
		public Tile this[int i, int j]
		{
			get
			{
				// Indices are 1-based; for example, cell [2, 3] of a sheet with 32 x 32 cells is
				// the rectangle at (64, 32), named Name + 02 + 03.
				Rectangle rect = Rectangles(i, j);
				Tile ret = GetSubTile(rect);
				ret.Name = Name + i.ToString("d2") + j.ToString("d2");
				return ret;
			}
		}
		/// <summary>
		/// tile全体の矩形
		/// </summary>
		public Rectangle Rectangle
		{
			get
			{
				return new Rectangle(0, 0, Width, Height);
			}
		}
		/// <summary>
		/// 具体矩形参数
		/// </summary>
		public Rectangle Rectangles(int i, int j)
		{
			if (i < 1 || i > Rows || j < 1 || j > Columns)
				throw new IndexOutOfRangeException("Tile index");
			int x = (j - 1) * TileWidth;
			int y = (i - 1) * TileHeight;
			return new Rectangle(x, y, TileWidth, TileHeight);
		}
		/// <summary>
		/// 部分Tile作成方法
		/// </summary>
		public Tile GetSubTile(Rectangle rect)
		{
			// Bitmap.Clone copies the region into a new bitmap and throws when rect lies outside
			// the image; the result is a single-cell tile without a name of its own.
			Bitmap retBmp = ImageData.Clone(rect, ImageData.PixelFormat);
			Tile ret = new Tile(retBmp);
			ret.UseColorKey = UseColorKey;
			return ret;
		}
		//（2）透明部分の主张
		public Color ColorKey
		{
			set//元の黒を（0，0，8）に、指定色を黒にする
			{
				// Choosing black only sets the flag. For any other colour, existing black pixels
				// first become the near-black (0, 0, 8), and then pixels of the chosen colour
				// become black, so afterwards exactly the former chosen-colour pixels are black.
				// Matching uses full ARGB, so partly transparent pixels never match.
				int c = value.ToArgb();
				int black = Color.Black.ToArgb();
				if (c == black)
					UseColorKey = true;
				else
				{
					Color nearBlack = Color.FromArgb(0, 0, 8);
					for (int i = 0; i < ImageData.Width; i++)
						for (int j = 0; j < ImageData.Height; j++)
						{
							int color = ImageData.GetPixel(i, j).ToArgb();
							if (color == black)
								ImageData.SetPixel(i, j, nearBlack);
							else if (color == c)
								ImageData.SetPixel(i, j, Color.Black);
						}
					UseColorKey = true;
				}
			}
		}
		public Color AlphaColor
		{
			set
			{
				// Bitmap.MakeTransparent makes every pixel of this colour fully transparent, which
				// the GDI+ drawing in DrawTileAlpha then blends.
				ImageData.MakeTransparent(value);
			}
		}
		public int AlphaValue
		{
			set
			{
				// Replaces the alpha of every pixel with value while keeping RGB, so any earlier
				// transparency is lost; values outside 0 to 255 make Color.FromArgb throw.
				for (int i = 0; i < ImageData.Width; i++)
					for (int j = 0; j < ImageData.Height; j++)
					{
						Color c = ImageData.GetPixel(i, j);
						ImageData.SetPixel(i, j, Color.FromArgb(value, c.R, c.G, c.B));
					}
			}
		}
		public Tile NextTile()
		{
			// Steps cyclically through the cells in row-major order. For example, with 2 rows and
			// 3 columns, index 4 is row 1, column 1, and after index 5 it wraps back to 0. Names
			// here use 0-based row and column, unlike the 1-based indexer.
			CurrentSubTile++;
			CurrentSubTile %= Rows * Columns;
			int row = CurrentSubTile / Columns;
			int column = CurrentSubTile % Columns;
			Rectangle rect = new Rectangle(column * TileWidth, row * TileHeight,
				TileWidth, TileHeight);
			Tile ret = GetSubTile(rect);
			ret.Name = String.Format("{0}{1}{2}", Name, row.ToString("00"), column.ToString("00"));
			return ret;
		}
		public string TileName(int currentTile)
		{
			// Builds the same 0-based name that NextTile gives for index currentTile, without
			// cutting a bitmap.
			int row = currentTile / Columns;
			int column = currentTile % Columns;
			return String.Format("{0}{1}{2}", Name, row.ToString("00"), column.ToString("00"));
		}
	}
}
