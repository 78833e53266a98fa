/*
 * A Tile holds a bitmap with a name and an optional grid of equal cells. The 1-based indexer crops
 * a cell into a new Tile named by appending a two-digit row and column, the naming Graphics2D uses
 * to register and find surfaces. The color-key and alpha setters rewrite ImageData's pixels in
 * place.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Engine2D
{
	// 图片单元或大图片
	[Serializable]
	public class Tile : System.ICloneable
	{
		// 要绘制的位图
		public System.Drawing.Bitmap ImageData;

		// 自身名称，大图片需要
		public string Name = "";

		// 列交色
		public bool UseColorKey = false;

		// 图片本身大小
		public int Width = 0;
		public int Height = 0;

		// 图片单元行列数
		public int Rows = 1;
		public int Columns = 1;

		// 图片本身单元大小
		public int TileWidth;
		public int TileHeight;

		/// <summary>
		/// Leaves ImageData null and every size zero.
		/// </summary>
		public Tile(){}

		/// <summary>
		/// Treats the bitmap as a single cell and keeps the same bitmap object.
		/// </summary>
		public Tile( Bitmap bitmap )
		{
			ImageData = bitmap;
			TileWidth = Width = ImageData.Width;
			TileHeight = Height = ImageData.Height;
		}

		public Tile( string filename )
		{
			this.Name = filename;

			// The file image is disposed after its pixels are copied into a new Bitmap, so the
			// file is not left open.
			using ( System.Drawing.Image image = System.Drawing.Image.FromFile( filename ) )
				ImageData = new Bitmap( image );
			TileWidth = Width = ImageData.Width;
			TileHeight = Height = ImageData.Height;
		}

		public Tile( string tilename, string filename )
		{
			Name = tilename;

			using ( System.Drawing.Image image = System.Drawing.Image.FromFile( filename ) )
				ImageData = new Bitmap( image );
			TileWidth = Width = ImageData.Width;
			TileHeight = Height = ImageData.Height;
		}

		public Tile( string filename, int row, int col )
		{
			this.Name = filename;

			using ( System.Drawing.Image image = System.Drawing.Image.FromFile( filename ) )
				ImageData = new Bitmap( image );
			Width = ImageData.Width;
			Height = ImageData.Height;
			Rows = row;
			Columns = col;
			// Integer division: 100 pixels over 3 columns gives 33, leaving the last pixel column
			// outside every cell.
			TileWidth = Width/Columns;
			TileHeight = Height/Rows;
		}

		public Tile( string tilename, string filename, int row, int col )
		{
			Name = tilename;

			using ( System.Drawing.Image image = System.Drawing.Image.FromFile( filename ) )
				ImageData = new Bitmap( image );
			Width = ImageData.Width;
			Height = ImageData.Height;
			Rows = row;
			Columns = col;
			TileWidth = Width/Columns;
			TileHeight = Height/Rows;
		}

		public Tile( string tilename, string filename, Size tileSize)
		{
			Name = tilename;

			using ( System.Drawing.Image image = System.Drawing.Image.FromFile( filename ) )
				ImageData = new Bitmap( image );
			Width = ImageData.Width;
			Height = ImageData.Height;
			TileWidth = tileSize.Width;
			TileHeight = tileSize.Height;
			// Rows and columns round down: a height of 100 with 32-pixel cells gives 3 rows.
			Rows = Height/TileHeight;
			Columns = Width/TileWidth;
		}

		#region ICloneable Members

		public object Clone()
		{
			// Deep copy: the bitmap is cloned and every field carried over, with Width and Height
			// taken from the bitmap.
			Bitmap bitmap = (Bitmap)ImageData.Clone();
			Tile tile = new Tile( bitmap );
			tile.Name = Name;
			tile.Rows = Rows;
			tile.Columns = Columns;
			tile.TileWidth = TileWidth;
			tile.TileHeight = TileHeight;
			tile.UseColorKey = UseColorKey;
			return tile;
		}

		#endregion

		// 获取用行、列做索引的Tile, 其索引从1开始
		public Tile this[int i, int j]
		{
			get
			{
				// For Name "hero", [2,3] gives the rectangle at ((3-1)×TileWidth,
				// (2-1)×TileHeight) and the name hero0203.
				Rectangle rect = this.Rectangles( i, j );
				Tile tile = GetSubTile( rect );
				tile.Name = this.Name + i.ToString( "d2" ) + j.ToString( "d2" );
				return tile;
			}
		}

		public Rectangle Rectangle
		{
			get
			{
				return new Rectangle( 0, 0, Width, Height );
			}
		}

		// 用行列索引获取Tile的矩形区域
		public Rectangle Rectangles( int i, int j )
		{
			if ( i<1 || i>Rows || j<1 || j>Columns ) throw new IndexOutOfRangeException( "Tile index" );
			int left = ( j-1 )*TileWidth;
			int top = ( i-1 )*TileHeight;
			return new Rectangle( left, top, TileWidth, TileHeight );
		}

		// 内部用来获取子Tile
		public Tile GetSubTile( Rectangle rect )
		{
			// The result has an empty name and a single cell, so callers that register it must set
			// Name.
			Bitmap bitmap = this.ImageData.Clone( rect, ImageData.PixelFormat );
			Tile tile = new Tile( bitmap );
			tile.UseColorKey = this.UseColorKey;
			return tile;
		}

		public Color ColorKey
		{
			set
			{
				int nKey = value.ToArgb();
				int nBlack = (Color.Black).ToArgb();
				// Choosing black leaves every pixel untouched and only sets UseColorKey.
				if ( nKey == nBlack ) { this.UseColorKey = true; return;}

				// Existing pure black becomes (0,0,8) and the chosen color becomes black, so
				// afterwards black marks only the chosen color. A tile already added needs
				// ChangeTile to rebuild its surface.
				Color nearBlack = Color.FromArgb( 0, 0, 8 );
				for ( int i = 0; i < ImageData.Width; i++ )
				{
					for ( int j = 0; j < ImageData.Height; j++ )
					{
						int c = ImageData.GetPixel( i, j ).ToArgb();
						if ( c == nBlack ) { ImageData.SetPixel( i, j, nearBlack ); continue; }
						if ( c == nKey )	  ImageData.SetPixel( i, j, Color.Black );
					}
				}
				this.UseColorKey = true;
			}
		}

		public Color AlphaColor
		{
			set
			{
				// Pixels matching value become fully transparent, which shows when drawn through
				// Graphics2D.DrawTileAlpha.
				ImageData.MakeTransparent( value );
			}
		}
		public int AlphaValue
		{
			set
			{
				// Overwrites the alpha of every pixel, including transparency set by AlphaColor;
				// value must be 0–255 for Color.FromArgb.
				for ( int i = 0; i < ImageData.Width; i++ )
				{
					for ( int j = 0; j < ImageData.Height; j++ )
					{
						Color color = ImageData.GetPixel( i, j );
						ImageData.SetPixel( i, j, Color.FromArgb( value, color.R, color.G, color.B ) );
					}
				}
			}
		}
	}
}
