/*
 * Wraps Managed DirectDraw to draw a 2D scene into a back buffer and show it in a window, either
 * through an exclusive full-screen flip chain or by blitting to a clipped primary surface. Tiles
 * are registered once by name, which turns each bitmap into an off-screen surface kept in a
 * hashtable, and are later drawn by name with optional color keying or cropping. ReDraw first
 * presents the back buffer and then raises OnDraw, so handlers draw the next frame.
 * ProcessNextFrame wraps ReDraw with frame timing. Drawing state such as colors and fonts lives on
 * the back surface and persists between calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Ddraw = Microsoft.DirectX.DirectDraw;

namespace Engine2D
{
	/// <summary>
	/// Handler for OnDraw; it receives this instance and draws into its back buffer.
	/// </summary>
	public delegate void DrawFunc( Graphics2D g2d );

	public class Graphics2D
	{
		/// <summary>
		/// Color depth used only when setting the full-screen display mode.
		/// </summary>
		public static int BitPerPixel = 16;

		#region DirectX Objects
		private Ddraw.Device display = null;

		private Ddraw.Surface front = null;

		private Ddraw.Surface back = null;

		private Ddraw.Clipper clip = null;

		/// <summary>
		/// Reused for every surface this class creates, so each use clears it first.
		/// </summary>
		Ddraw.SurfaceDescription description;
		#endregion

		#region Tile
		/// <summary>
		/// Maps Tile.Name to the off-screen surface built from that tile; a name that was never
		/// added looks up as null.
		/// </summary>
		private Hashtable Tiles = new Hashtable(16);
		#endregion

		private string WindowCaption;
		private IntPtr graphicsDc = IntPtr.Zero;	// the back buffer's DC handed out by Graphics

		#region FPS
		/// <summary>
		/// total and count time only the work inside ReDraw and feed FPS; count2 and fps count
		/// frames per wall-clock second.
		/// </summary>
		private float total = 0, count = 0;
		public float FPS = 0;
		private float count2 = 0;
		private float fps = 0;
		private int begin;
		private int end;
		private int second;
		#endregion

		private Font _font;
		private Control Window = null;
		public int ScreenWidth = 800;
		public int ScreenHeight = 600;

		public bool IsFullScreen = false;
		public bool ShowFPS = false;
		public int MaxFPS = 45;

		/// <summary>
		/// Windowed mode: the back buffer takes the control's current client size.
		/// </summary>
		public Graphics2D( Control window )
		{
			Window = window;
			ScreenWidth = Window.ClientSize.Width;
			ScreenHeight = Window.ClientSize.Height;
			InitDirectDraw();
		}

		/// <summary>
		/// Full-screen mode must be flagged before InitDirectDraw runs, because that method picks
		/// the surface layout from IsFullScreen.
		/// </summary>
		public Graphics2D( Control window, int width, int height )
		{
			Window = window;
			ScreenWidth = width;
			ScreenHeight = height;
			IsFullScreen = true;
			InitDirectDraw();
		}

		public event DrawFunc OnDraw;

		private void InitDirectDraw()
		{
			display = new Ddraw.Device();
			description = new Ddraw.SurfaceDescription();

			if( IsFullScreen )
			{
				display.SetCooperativeLevel( Window,
				                             Ddraw.CooperativeLevelFlags.FullscreenExclusive );

				display.SetDisplayMode( ScreenWidth, ScreenHeight, BitPerPixel, 0, false ); 

				// create the primary surface 
				description.SurfaceCaps.PrimarySurface = true;
				// A complex flipping primary with one attached back buffer forms the chain that
				// front.Flip swaps in ReDraw.
				description.SurfaceCaps.Flip = true;
				description.SurfaceCaps.Complex = true;
				description.BackBufferCount = 1;

				front = new Ddraw.Surface( description, display );

				// get a reference to the back buffer 
				Ddraw.SurfaceCaps caps = new Ddraw.SurfaceCaps();
				caps.BackBuffer = true;
				back = front.GetAttachedSurface( caps );

			}
			else
			{
				// Normal level shares the desktop, so the primary surface covers the whole screen
				// and presenting must target the window's rectangle.
				display.SetCooperativeLevel( Window, Ddraw.CooperativeLevelFlags.Normal );

				// create the primary surface		
				description.SurfaceCaps.PrimarySurface = true;
				front = new Ddraw.Surface( description, display );
				// attach a clipper to the primary surface
				// so we don't overlap the parent window
				clip = new Microsoft.DirectX.DirectDraw.Clipper( display );
				clip.Window = Window;
				front.Clipper = clip;

				// create the back surface (offscreen plain)
				description.Clear();
				// The description still carries PrimarySurface from above, hence the Clear before
				// describing the off-screen back buffer.
				description.SurfaceCaps.OffScreenPlain = true;
				// The blank bitmap only sets the surface size to ScreenWidth × ScreenHeight.
				back = new Ddraw.Surface( new Bitmap( ScreenWidth, ScreenHeight ), description, display );
			}

			// The original caption is kept so DrawFPS can append its figures without them piling
			// up.
			WindowCaption = Window.FindForm().Text;
		}

		public void AddTiles( params Tile[] tiles )
		{
			foreach( Tile tile in tiles )
			{
                AddTile( tile );
                // A grid tile is registered whole and also cell by cell: a 2×3 tile named "hero"
                // adds hero and hero0101 through hero0203, each a cropped copy from the indexer.
                if ( tile.Rows > 1 || tile.Columns > 1 )
                {
                    for ( int i = 1; i <= tile.Rows; i++ )
                        for ( int j = 1; j <= tile.Columns; j++ )
                            AddTile( tile[i,j] );
                }
			}
		}

		public void AddTile( Tile tile )
		{
            // A name already present is skipped and keeps its first surface; use ChangeTile to
            // replace it.
            if (Tiles[tile.Name] == null)
                Tiles.Add(tile.Name, CreateSurface(tile));
		}

		public void ChangeTile( Tile tile )
		{
			// Disposes the old surface before replacing it; an unknown name is simply added.
			if ( Tiles[tile.Name] != null )
				( (Ddraw.Surface)Tiles[tile.Name] ).Dispose();
			Tiles[tile.Name] = CreateSurface( tile );
		}

		/// <summary>
		/// Cuts a large map into screen-sized views stepped one tile apart. With an image 1600
		/// wide, screen 800, tile 32: (1600-800+32)/32 = 26 views across. A map of the screen's
		/// size yields one, a smaller map none.
		/// </summary>
		public void AddMapTile( Tile tile )
		{
			int nWidth = ( tile.Width - ScreenWidth + tile.TileWidth ) / tile.TileWidth;
			int nHeight = ( tile.Height - ScreenHeight + tile.TileHeight ) / tile.TileHeight;
			for( int i = 0; i < nWidth; i++ )
			{
				for( int j = 0; j < nHeight; j++ )
				{
					Rectangle rect = new Rectangle( i * tile.TileWidth, j * tile.TileHeight, ScreenWidth, ScreenHeight );
					Tile big_tile = tile.GetSubTile( rect );
					// Names put the row before the column: the view 2 tiles across and 0 down in
					// map "m" becomes m0103.
					big_tile.Name = tile.Name + ( j + 1 ).ToString( "d2" ) + ( i + 1 ).ToString( "d2" );
					this.AddTile( big_tile );
				}
			}
		}

		private Ddraw.Surface CreateSurface( Tile tile )
		{
			description.Clear();
			description.SurfaceCaps.OffScreenPlain = true;
			Ddraw.Surface surface = new Ddraw.Surface( tile.ImageData, description, display );

			// The surface gets its key only when it is created, so UseColorKey must be set before
			// AddTile, or the tile re-registered with ChangeTile, for the keyed draw flags to
			// apply.
			if ( tile.UseColorKey )
			{
				Ddraw.ColorKey key = new Microsoft.DirectX.DirectDraw.ColorKey();
				surface.SetColorKey( Microsoft.DirectX.DirectDraw.ColorKeyFlags.SourceDraw, key );
			}
			return surface;
		}

		/// <summary>
		/// Returns a blank screen-sized off-screen surface that the caller owns and disposes.
		/// </summary>
		public Ddraw.Surface CreateSurface()
		{
			description.Clear();
			description.SurfaceCaps.OffScreenPlain = true;
			Ddraw.Surface surface = new Ddraw.Surface( new Bitmap( ScreenWidth, ScreenHeight ), description, display );
			return surface;
		}

		public Ddraw.Surface CreateSurface( string filename )
		{
			description.Clear();
			description.SurfaceCaps.OffScreenPlain = true;
			// The bitmap is disposed once the surface is built; the returned surface belongs to
			// the caller.
			using ( Bitmap bitmap = new Bitmap(filename) )
				return new Ddraw.Surface( bitmap, description, display );
		}

		/// <summary>
		/// With DoNotWait, a busy blitter raises WasStillDrawingException. When that happens inside
		/// OnDraw, ReDraw swallows it and the rest of that frame's drawing is skipped.
		/// </summary>
		public void Draw( Ddraw.Surface source, Rectangle srcRect )
		{
			back.Draw( source, srcRect, Microsoft.DirectX.DirectDraw.DrawFlags.DoNotWait );
		}

		public void Draw( Ddraw.Surface source, Rectangle destRect, Rectangle srcRect )
		{
			back.Draw( destRect, source, srcRect, Microsoft.DirectX.DirectDraw.DrawFlags.DoNotWait );
		}

		public void DrawImage( Tile image )
		{
			Rectangle rect = new Rectangle( 0, 0, ScreenWidth, ScreenHeight );
			// Stretches the tile's whole registered surface over the full screen; the tile must
			// have been added first.
			back.Draw( rect, (Ddraw.Surface)Tiles[image.Name], image.Rectangle, Ddraw.DrawFlags.DoNotWait );
		}

		public void DrawTile( int x, int y, string tilename )
		{
			// DrawFast copies to (x, y) with no color key; the back buffer has no clipper, so the
			// tile must fit on screen.
			back.DrawFast( x, y, (Ddraw.Surface)Tiles[tilename], Ddraw.DrawFastFlags.DoNotWait );
		}

		public void DrawTile( int x, int y, Tile tile )
		{
			if ( tile.UseColorKey )
				back.DrawFast( x, y, (Ddraw.Surface)Tiles[tile.Name], Ddraw.DrawFastFlags.SourceColorKey | Ddraw.DrawFastFlags.DoNotWait );
			else
				back.DrawFast( x, y, (Ddraw.Surface)Tiles[tile.Name], Ddraw.DrawFastFlags.DoNotWait );
		}

		public void DrawTile( int x, int y, Tile pic, bool docut )
		{
			// Crops by hand against the screen edges because the back buffer has no clipper. A
			// 64×64 tile at (-10, 570) on 800×600 gives source (10,0,54,30) and destination
			// (0,570,54,30). A tile wholly inside the screen falls through to the DrawFast
			// overload.
			int nWidth = pic.Width;
			int nHeight = pic.Height;
			int sx = 0, sy = 0;

			int dx = x, dy = y;
			bool docrop = false;
			if ( x < 0 )
			{
				sx = -x;
				nWidth = pic.Width + x;
				dx = 0;
				docrop = true;
			}
			if ( y < 0 )
			{
				sy = -y;
				nHeight = pic.Height + y;
				dy = 0;
				docrop = true;
			}
			if ( pic.Width > ScreenWidth - x )
			{
				nWidth = ScreenWidth - dx;
				docrop = true;
			}
			if ( pic.Height > ScreenHeight - y )
			{
				nHeight = ScreenHeight - dy;
				docrop = true;
			}
			if ( nWidth <= 0 || nHeight <= 0 )	// wholly off the screen
				return;

			if ( docrop )
			{
				Rectangle srcRect		= new Rectangle( sx, sy, nWidth, nHeight );
				Rectangle destRect	= new Rectangle( dx, dy, nWidth, nHeight );
				if ( pic.UseColorKey )
					back.Draw( destRect, (Ddraw.Surface)Tiles[pic.Name], srcRect, Ddraw.DrawFlags.DoNotWait | Ddraw.DrawFlags.KeySource );
				else
					back.Draw( destRect, (Ddraw.Surface)Tiles[pic.Name], srcRect, Ddraw.DrawFlags.DoNotWait );
			}
			else DrawTile( x, y, pic );
		}

		public void DrawTile( int x, int y, Tile tile, Rectangle rect )
		{
			// Picks the grid cell holding rect's top-left corner. With 32-pixel cells, Left 70 and
			// Top 40 give column 2 and row 1 counted from zero, so cell [2,3]. The indexer builds
			// a cropped copy only to get the cell's name, and that cell must have been registered
			// through AddTiles.
			int j = rect.Left / tile.TileWidth;
			int i = rect.Top / tile.TileHeight;
			back.DrawFast( x, y, (Ddraw.Surface)Tiles[tile[i + 1, j + 1].Name], Ddraw.DrawFastFlags.DoNotWait );
		}

		/// <summary>
		/// Draws through GDI+ on the back buffer's DC so the bitmap's per-pixel alpha is blended.
		/// Only right and bottom overhang is cropped: a tile 100 wide at x 750 on an 800-wide
		/// screen keeps 50.
		/// </summary>
		public void DrawTileAlpha( int x, int y, Tile pic )
		{
			int nWidth = pic.Width;
			int nHeight = pic.Height;
			Bitmap srcImage = pic.ImageData;

			bool docut = false;
			if ( pic.Width > ScreenWidth - x )
			{
				nWidth = ScreenWidth - x;
				docut = true;
			}
			if ( pic.Height > ScreenHeight - y )
			{
				nHeight = ScreenHeight - y;
				docut = true;
			}

			if ( docut )
			{
				Rectangle rect = new Rectangle( 0, 0, nWidth, nHeight );
				srcImage = pic.ImageData.Clone( rect, pic.ImageData.PixelFormat );
			}

			// GetDc locks the back buffer, which must be released before any DirectDraw blit or
			// flip.
			IntPtr hdc = back.GetDc();

			System.Drawing.Graphics g2d = Graphics.FromHdc( hdc );
			g2d.DrawImage( srcImage, x, y );
			g2d.Dispose();
			back.ReleaseDc( hdc );
			// Only the cropped copy is disposed; the tile's own bitmap stays in use.
			if ( docut )
				srcImage.Dispose();
		}

		/// <summary>
		/// Same GDI+ path, but the bitmap is drawn without cropping.
		/// </summary>
		public void DrawTileAlpha( int x, int y, Tile pic, bool docut )
		{
			IntPtr hdc = back.GetDc();
			System.Drawing.Graphics g2d = Graphics.FromHdc( hdc );
			g2d.DrawImage( pic.ImageData, x, y );
			g2d.Dispose();
			back.ReleaseDc( hdc );
		}

		/// <summary>
		/// Each read locks the back buffer with GetDc; the next read or ReDraw releases it, so
		/// what is drawn with it must be done before either.
		/// </summary>
		public System.Drawing.Graphics Graphics
		{
			get
			{
				// Releasing the previous DC first keeps at most one DC outstanding, and ReDraw
				// releases that one before presenting.
				ReleaseGraphicsDc();
				graphicsDc = back.GetDc();
				return Graphics.FromHdc( graphicsDc );
			}
		}

		private void ReleaseGraphicsDc()
		{
			if ( graphicsDc != IntPtr.Zero )
				back.ReleaseDc( graphicsDc );
			// Resetting to zero makes repeated calls harmless.
			graphicsDc = IntPtr.Zero;
		}

		public Color ForeColor
		{
			get
			{
				return back.ForeColor;
			}
			set
			{
				// Writes the surface color only when the ARGB value changes.
				if( back.ForeColor.ToArgb() != value.ToArgb() )
					back.ForeColor = value;
			}
		}

		public Color FillColor
		{
			get
			{
				return back.FillColor;
			}
			set
			{
				back.FillColor = value;
			}
		}

		public int DrawWidth
		{
			get
			{
				return back.DrawWidth;
			}
			set
			{
				back.DrawWidth = value;
			}
		}

		public int DrawStyle
		{
			get
			{
				return back.DrawStyle;
			}
			set
			{
				back.DrawStyle = value;
			}
		}

		public int FillStyle
		{
			get
			{
				return back.FillStyle;
			}
			set
			{
				back.FillStyle = value;
			}
		}

		public System.Drawing.Font Font
		{
			get
			{
				return _font;
			}
			set
			{
				_font = value;
				// The surface keeps only the GDI handle made by ToHfont, so the Font object is
				// stored here for the getter.
				back.FontHandle = value.ToHfont();
			}
		}

		public Color FontBackColor
		{
			get
			{
				return back.FontBackColor;
			}
			set
			{
				back.FontBackColor = value;
			}
		}

		public bool FontTransparency
		{
			get
			{
				return back.FontTransparency;
			}
			set
			{
				back.FontTransparency = value;
			}
		}

		public void SetPixelV( int x, int y, Color color )
		{
			// The dot is a radius-1 circle, and ForeColor stays set to color for later drawing
			// calls.
			back.ForeColor = color;
			back.DrawCircle( x, y, 1 );
		}

		public void DrawText( int x, int y, string text )
		{
			back.DrawText( x, y, text, false );
		}

		/// <summary>
		/// Same as the other overload, with the text first.
		/// </summary>
		public void DrawText( string text, int x, int y )
		{
			back.DrawText( x, y, text, false );
		}

		public void DrawLine( int x1, int y1, int x2, int y2 )
		{
			back.DrawLine( x1, y1, x2, y2 );
		}

		public void DrawBox( Rectangle rect )
		{
			// The surface takes right and bottom edges, not a size, so the Rectangle is converted.
			back.DrawBox( rect.Left, rect.Top, rect.Right, rect.Bottom );
		}

		public void DrawBox( int left, int top, int right, int bottom )
		{
			back.DrawBox( left, top, right, bottom );
		}

		public void DrawRoundedBox( int left, int top, int right, int bottom, int rw, int rh )
		{
			back.DrawRoundedBox( left, top, right, bottom, rw, rh );
		}

		public void DrawCircle( int x, int y, int radius )
		{
			back.DrawCircle( x, y, radius );
		}

		public void DrawEllipse( int x1, int y1, int x2, int y2 )
		{
			back.DrawEllipse( x1, y1, x2, y2 );
		}

		public void Clear( Color color )
		{
			back.ColorFill( color );
		}

		/// <summary>
		/// Call once per loop pass. FPS measures only time spent in ReDraw: 167 frames of 6 ms push
		/// total to 1002 ms and give FPS ≈ 166.7, which can exceed the real frame rate.
		/// </summary>
		public void ProcessNextFrame()
		{
			begin = Environment.TickCount;
			ReDraw();
			end = Environment.TickCount;
			count2 = count2 + 1;
			if( end > second )
			{
				// second marks one second after the current window began, so the divisor is the
				// window's full length: 30 frames with end 10 ms past that mark give 1000×30/1010
				// ≈ 29.7.
				fps = 1000 * count2 / ( end - second + 1000 );
				second = end + 1000;
				count2 = 0;
			}
			total = total + ( end - begin );
			count = count + 1;
			begin = end;
			if( total > 1000 )
			{
				FPS = 1000 * count / total;
				total = 0;
				count = 0;
			}
		}

		private void RestoreSurfaces()
		{
			// Reallocates the memory of lost surfaces, then raises OnDraw so the back buffer is
			// drawn again.
			display.RestoreAllSurfaces();
			if( OnDraw != null ) OnDraw( this );
		}

		/// <summary>
		/// Presents the back buffer first and only then raises OnDraw, so what handlers draw now
		/// appears on the next call. After a full-screen Flip the back buffer holds an older frame,
		/// so handlers should redraw the whole scene.
		/// </summary>
		public void ReDraw()
		{
			if ( front == null ) return;
			// The back buffer cannot be blitted while the DC from the Graphics property holds it,
			// so that DC is released first. Graphics objects from earlier reads are no longer
			// usable after this.
			ReleaseGraphicsDc();

			// Nothing is presented or drawn while the form is minimized.
			if ( Window.FindForm().WindowState == FormWindowState.Minimized ) return;

			// In windowed mode the primary surface spans the desktop, so the client area is
			// located in screen coordinates.
			Rectangle rect = new Rectangle( Window.PointToScreen( new Point( 0, 0 ) ), Window.ClientSize );

			try
			{
				// do the actual drawing
				if ( IsFullScreen )
					front.Flip( back, Microsoft.DirectX.DirectDraw.FlipFlags.Wait );
				else
					front.Draw( rect, back, Microsoft.DirectX.DirectDraw.DrawFlags.DoNotWait );

				// 在当前surface上绘图
				if ( OnDraw != null ) OnDraw( this );
				// Drawn after OnDraw so the figures sit on top of the scene.
				if ( this.ShowFPS ) DrawFPS();
			}
			catch( Microsoft.DirectX.DirectDraw.WasStillDrawingException )
			{
			}
			catch( Microsoft.DirectX.DirectDraw.SurfaceLostException )
			{
				// A lost surface ends this frame with a restore and redraw, while WasStillDrawing
				// simply drops the frame.
				RestoreSurfaces();
			}
		}

		private void DrawFPS()
		{
			// Full screen has no caption, so the FPS is written onto the back buffer, leaving
			// ForeColor green and FontBackColor black for later text. Windowed mode instead shows
			// both FPS and the wall-clock fps in the caption.
			if( IsFullScreen )
			{
				this.FontTransparency = false;
				this.FontBackColor = Color.Black;
				this.ForeColor = Color.Green;
				this.DrawText( 5, 5, "FPS=" + this.FPS.ToString() );
				this.FontTransparency = true;
			}
			else
				Window.FindForm().Text = WindowCaption + "(FPS=" + this.FPS.ToString() + ")(" + fps.ToString() + ")";
		}
	}
}
