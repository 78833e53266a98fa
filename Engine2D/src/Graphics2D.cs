/*
 * Wraps DirectDraw for 2D drawing into a control. Construction builds a primary surface and a back
 * buffer: a flip chain in full screen, or an offscreen surface plus a clipper in a window. Every
 * drawing call writes to the back buffer. Images are uploaded once into a bank of surfaces keyed
 * by Tile.Name and are then drawn by name. Each frame the caller draws, then calls
 * ProcessNextFrame or ReDraw, which presents the back buffer, runs the OnDraw handlers and reports
 * frame rates. The Graphics property hands out a device context of the back buffer, and ReDraw
 * releases it before presenting.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX.DirectDraw;

namespace Engine2D //2D 引擎
{
	/// <summary>
	/// Callback run by ReDraw after each presentation and by RestoreSurfaces after a restore; it
	/// receives this instance so it can draw into the back buffer.
	/// </summary>
	public delegate void DrawFunc(Graphics2D g2d);

	public class Graphics2D
	{
		/// <summary>
		/// Colour depth passed to SetDisplayMode; it is read only during full-screen construction,
		/// so any change must come before the constructor runs.
		/// </summary>
		public static int BitPerPixel = 16;
		/// <summary>
		/// Shared by InitDirectDraw and every CreateSurface overload; each clears it first so caps
		/// set earlier, such as PrimarySurface or Flip, do not leak into the next surface.
		/// </summary>
		private Microsoft.DirectX.DirectDraw.SurfaceDescription description; //画面描述サーフェス
		/// <summary>
		/// Form title captured at start-up; DrawFPS builds the caption from this saved text rather
		/// than the current one, so the rates do not pile up on each frame.
		/// </summary>
		private string WindowCaption;
		private System.Drawing.Font _font;
		//意外なところで勉強になるイベントハンドラの定義
		private DrawFunc drawHandler;
		private IntPtr graphicsDc = IntPtr.Zero;	// the back buffer's DC handed out by Graphics
		/// <summary>
		/// Both accessors run under a lock on this instance, so handlers added or removed from
		/// different threads are not lost.
		/// </summary>
		public event DrawFunc OnDraw
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				drawHandler = (DrawFunc) System.Delegate.Combine(drawHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				drawHandler = (DrawFunc) System.Delegate.Remove(drawHandler, value);
			}
		}

		private Control Window = null;
		private Device display = null;     //表示サーフェス
		private Surface front = null;      //プライマリサーフェス
		private Surface back = null;       //サブサーフェス
		private Clipper clip = null;       //Windows中
		/// <summary>
		/// Tick counts used by ProcessNextFrame: begin and end bracket one ReDraw, and second is
		/// the tick after which the caption rate is recomputed.
		/// </summary>
		private int begin;
		private int end;
		private int second;
		public int ScreenWidth = 800;      //最大横
		public int ScreenHeight = 600;     //最大縦
		public bool IsFullScreen = false;  //フルスクリーンか？
		public bool ShowFPS = false;       //FPSを表示するか？
		/// <summary>
		/// Rate measured over time spent inside ReDraw only, recomputed each time that time passes
		/// one second.
		/// </summary>
		public float FPS = 0;              //Frame per second

        /// <summary>
        /// Maps tile names to their surfaces; looking up an absent name yields null.
        /// </summary>
        private System.Collections.Hashtable Tiles = new System.Collections.Hashtable(16);  //PictureBank

		//Contructor
		public Graphics2D(Control window)	//Windowモード
		{
			// Windowed mode sizes the back buffer from the client area at this moment; resizing
			// the control later leaves the buffer unchanged.
			Window = window;
			ScreenWidth = Window.ClientSize.Width;
			ScreenHeight = Window.ClientSize.Height;
			InitDirectDraw();
		}
		//Contructor
		public Graphics2D(Control window, int width, int height)//フルスクリーンモード
		{
			Window = window;
			// Full screen switches the display to width by height at BitPerPixel, so the pair must
			// name a mode the display supports.
			ScreenWidth = width;
			ScreenHeight = height;
			IsFullScreen = true;
			InitDirectDraw();
		}

		/// <summary>
		/// The DirextDraw Environment Setup
		/// </summary>
		private void InitDirectDraw()
		{
			// The cooperative level is set before the display mode or any surface is created, as
			// DirectDraw requires.
			display = new Microsoft.DirectX.DirectDraw.Device();
			description = new Microsoft.DirectX.DirectDraw.SurfaceDescription();
			if (IsFullScreen)
			{	//全画面表示
				// Exclusive full screen: a primary surface with one attached back buffer forms a
				// flip chain, and back is fetched from that chain through the BackBuffer cap.
				display.SetCooperativeLevel(Window, CooperativeLevelFlags.FullscreenExclusive);
				display.SetDisplayMode(ScreenWidth, ScreenHeight, BitPerPixel, 0, false);
				description.SurfaceCaps.PrimarySurface = true;
				description.SurfaceCaps.Flip = true;
				description.SurfaceCaps.Complex = true; //Back buffer
				description.BackBufferCount = 1;
				front = new Microsoft.DirectX.DirectDraw.Surface(description, display);
				SurfaceCaps caps = new SurfaceCaps();
				caps.BackBuffer = true;
				back = front.GetAttachedSurface(caps);
			}
			else
			{	//Window表示
				// Windowed: the primary covers the whole desktop, so a clipper bound to the
				// control keeps blits inside its visible area, and back is a separate offscreen
				// surface built from a blank bitmap of the screen size.
				display.SetCooperativeLevel(Window, CooperativeLevelFlags.Normal);
				description.SurfaceCaps.PrimarySurface = true;
				front = new Microsoft.DirectX.DirectDraw.Surface(description, display);
				clip=new Clipper(display);
				clip.Window=Window;
				front.Clipper=clip;
				// Cleared so the PrimarySurface cap set above does not carry over into the back
				// buffer.
				description.Clear();
				description.SurfaceCaps.OffScreenPlain = true;
				back = new Microsoft.DirectX.DirectDraw.Surface(new Bitmap(ScreenWidth, ScreenHeight), description, display);
			}
			// FindForm returns null for a control that is not on a form, and that would throw
			// here; ReDraw and DrawFPS also call FindForm.
			WindowCaption = Window.FindForm().Text;
		}

		// Add picture to the BANK
		public void AddTiles(params Tile[] tiles)
		{
			// Each tile is banked whole and, when it is a grid, also cell by cell through the
			// 1-based indexer, whose names append a two-digit row and column. For example, a 2 x 3
			// sheet named hero adds hero plus hero0101 through hero0203, seven surfaces in all.
			foreach (Tile tile in tiles)
			{
				AddTile(tile);
				if (tile.Rows > 1 || tile.Columns > 1)
				{
					for (int i = 1; i <= tile.Rows; ++i)
					{
						for (int j = 1; j <= tile.Columns; ++j)
							AddTile(tile[i, j]);
					}
				}
			}
		}

		public void AddTile(Tile tile)			//PictureBankに格納
		{
			// A name that is already banked is left as it is, so the first tile with a given name
			// wins; ChangeTile replaces an existing one.
			if (Tiles[tile.Name] == null)
				Tiles.Add(tile.Name, CreateSurface(tile));
		}

		public void ChangeTile(Tile tile)			//Update PictureBank
		{
			// The old surface is disposed before the new one takes its key, so any Surface
			// reference obtained earlier must not be used afterwards.
			if (Tiles[tile.Name] != null)
				((Surface)Tiles[tile.Name]).Dispose();
			Tiles[tile.Name] = CreateSurface(tile);
		}

		public void AddMapTile(Tile tile)
		{
			// Counts screen-sized windows stepped by one tile; e.g. a 1600-wide map, 800-wide
			// screen and 32-wide tiles give 26 columns, a screen-sized map one.
			int MapWidth = (tile.Width - ScreenWidth + tile.TileWidth) / tile.TileWidth;
			int MapHeight = (tile.Height - ScreenHeight + tile.TileHeight) / tile.TileHeight;
			for (int i = 0; i < MapWidth; i++)
				for (int j = 0; j < MapHeight; j++)
				{
					// Each window starts one tile step further along. The name appends the 1-based
					// row (j) and then the column (i), each as two digits, the same pattern the
					// Tile indexer uses.
					Rectangle Map = new Rectangle(i * tile.TileWidth, j * tile.TileHeight,
						ScreenWidth, ScreenHeight);
					Tile map = tile.GetSubTile(Map);
					map.Name = tile.Name + (j + 1).ToString("d2") + (i + 1).ToString("d2");
					AddTile(map);
				}
		}

		//用目的に合わせて描画領域を作ってる感じ
		public Surface CreateSurface(Tile tile)		//サーフェスを作成するメソッド
		{
			// Clearing the shared description drops caps left by earlier calls, and the tile's
			// bitmap becomes an offscreen plain surface.
			description.Clear();
			description.SurfaceCaps.OffScreenPlain = true;
			Surface surface = new Surface(
				tile.ImageData, description, display);
			if (tile.UseColorKey)
			{
				// When the tile asks for a colour key, a default ColorKey is set as the source
				// key; DrawTile's SourceColorKey and KeySource blits honour that key.
				ColorKey key = new ColorKey();
				surface.SetColorKey(ColorKeyFlags.SourceDraw, key);
			}
			return surface;
		}
		
		public Surface CreateSurface()				//サーフェスを作成するメソッド
		{
			// Builds a blank offscreen surface the size of the back buffer.
			description.Clear();
			description.SurfaceCaps.OffScreenPlain = true;
			Surface surface = new Surface(
				new Bitmap(ScreenWidth,ScreenHeight), description, display);
			return surface;
		}

		public Surface CreateSurface(string filename)				//サーフェスを作成するメソッド
		{
			description.Clear();
			description.SurfaceCaps.OffScreenPlain = true;
			// The bitmap is disposed when the using block ends, right after the surface is built
			// from it.
			using (Bitmap bitmap = new Bitmap(filename))
				return new Surface(bitmap, description, display);
		}
		
		//画像を切り抜いて取る処理
		public void Draw(Surface source, System.Drawing.Rectangle srcRect)		//ソースサーフェスの描画Rectangle指定メソッド
		{
			// Every blit passes DrawFlags.Wait, so a busy blitter makes the call wait rather than
			// fail with WasStillDrawing.
			back.Draw(source, srcRect, DrawFlags.Wait);
		}
		public void Draw(Surface source, Rectangle destRect, Rectangle srcRect)		//ソースサーフェスの描画Rectangle指定メソッド
		{
			back.Draw(destRect, source, srcRect, DrawFlags.Wait);
		}
		public void Draw(Surface source, Rectangle destRect, Rectangle srcRect, bool flag)		//ソースサーフェスの描画Rectangle指定メソッド
		{
			back.Draw(destRect, source, srcRect, DrawFlags.Wait);
		}
		//pictureの描画
		public void DrawImage(Tile image)		//ソースサーフェスの描画Rectangle指定メソッド
		{
			// Stretches the tile's full rectangle over the whole back buffer; the tile must
			// already be banked under its name.
			Rectangle dest=new Rectangle(0, 0, ScreenWidth, ScreenHeight);
			back.Draw(dest, (Surface)Tiles[image.Name], image.Rectangle, DrawFlags.Wait); 
		}

		//PictureBankPictureの描画する
		public void DrawTile(int x, int y, string tilename, bool useColorKey)
		{
			// DrawFast copies the banked surface unscaled to x, y; SourceColorKey leaves the
			// destination untouched wherever source pixels match the surface's colour key.
			if (useColorKey)
				back.DrawFast(x, y, (Surface)Tiles[tilename], DrawFastFlags.SourceColorKey | DrawFastFlags.Wait);
			else
				back.DrawFast(x, y, (Surface)Tiles[tilename], DrawFastFlags.Wait);
		}
		public void DrawTile(int x, int y, Tile tile)
		{
			DrawTile(x, y, tile.Name, tile.UseColorKey);
		}

		public void DrawTile(int x, int y, Tile pic, bool docut)
		{
			// Clips the tile to the screen by hand before blitting. For a 50 x 40 tile at x = -10
			// on an 800-wide screen: left = 10, picwidth = 40 and cutx = 0, so source columns
			// 10..49 land at 0..39. At x = 780 instead, picwidth = 800 - 780 = 20.
			int picwidth = pic.Width, picheigh = pic.Height;
			int left = 0, top = 0;
			int cutx = x, cuty = y;
			bool over = false;
			if (x < 0)
			{
				left = -x;
				picwidth = pic.Width + x;
				cutx = 0;
				over = true;
			}
			if (y < 0)
			{
				top = -y;
				picheigh = pic.Height + y;
				cuty = 0;
				over = true;
			}
			if (pic.Width > (ScreenWidth - x))
			{
				picwidth = ScreenWidth - cutx;
				over = true;
			}
			if (pic.Height > (ScreenHeight - y))
			{
				picheigh = ScreenHeight - cuty;
				over = true;
			}
			if (picwidth <= 0 || picheigh <= 0)	// wholly off the screen
				return;
			// Only a clipped tile goes through Draw with explicit rectangles; a tile that fits
			// fully on screen takes the DrawFast path.
			if (over)
			{
				Rectangle source = new Rectangle(left, top, picwidth, picheigh);
				Rectangle dest = new Rectangle(cutx, cuty, picwidth, picheigh);
				if (pic.UseColorKey)
					back.Draw(dest, (Surface)Tiles[pic.Name], source,
						DrawFlags.Wait | DrawFlags.KeySource);
				else
					back.Draw(dest, (Surface)Tiles[pic.Name], source, DrawFlags.Wait);
			}
			else
				DrawTile(x, y, pic);
		}

		//PictureBankTileを描画する
		public void DrawTile(int x, int y, Tile tile, Rectangle rect)
		{
			// Converts the rectangle's pixel position into a 0-based cell, and the 1-based indexer
			// then supplies the banked name; for example, rect.Left 64 with 32-wide cells is
			// column 3. The indexer cuts a new sub-bitmap just to build that name, and the cell
			// must already have been banked by AddTiles.
			int col = rect.Left / tile.TileWidth;
			int row = rect.Top / tile.TileHeight;
			back.DrawFast(x, y, (Surface)Tiles[tile[row + 1, col + 1].Name], DrawFastFlags.Wait);
		}

		/// <summary>
		/// Draws through GDI+ on the back buffer's DC instead of blitting, so per-pixel alpha in
		/// ImageData is blended and the surface bank is not used. A tile that runs past the right
		/// or bottom edge is drawn from a cropped copy.
		/// </summary>
		public void DrawTileAlpha(int x, int y, Tile pic)
		{
			int picwidth = pic.Width, picheigh = pic.Height;
			Bitmap bmp = pic.ImageData;
			bool over = false;
			if (pic.Width > (ScreenWidth - x))
			{
				picwidth = ScreenWidth - x;
				over = true;
			}
			if (pic.Height > (ScreenHeight - y))
			{
				picheigh = ScreenHeight - y;
				over = true;
			}
			if (over)
			{
				Rectangle clone = new Rectangle(0, 0, picwidth, picheigh);
				bmp = pic.ImageData.Clone(clone, pic.ImageData.PixelFormat);
			}
			// The DC is released before returning, because the back buffer cannot be blitted or
			// flipped while a DC is held on it.
			IntPtr dc = back.GetDc();
			Graphics g = Graphics.FromHdc(dc);
			g.DrawImage(bmp, x, y);
			g.Dispose();
			back.ReleaseDc(dc);
			// Only the cropped copy is disposed; otherwise bmp is the tile's own image.
			if (over)
				bmp.Dispose();
		}
		public void DrawTileAlpha(int x, int y, Tile pic, bool docut)
		{
			// Uses the same GDI+ path without cropping and relies on the DC's own clipping at the
			// surface edges.
			IntPtr dc = back.GetDc();
			Graphics g = Graphics.FromHdc(dc);
			g.DrawImage(pic.ImageData, x, y);
			g.Dispose();
			back.ReleaseDc(dc);
		}

		// --- Standard graphics member ---
		public System.Drawing.Graphics Graphics 
		{
			get
			{
				// The DC taken here is released by the next read of this property or by ReDraw,
				// before the back buffer is shown.
				ReleaseGraphicsDc();
				graphicsDc = back.GetDc();
				// Callers should finish with and dispose the returned Graphics before reading this
				// property again or calling ReDraw, since its DC is released at either point.
				return Graphics.FromHdc(graphicsDc);
			}
		}
		private void ReleaseGraphicsDc()
		{
			if (graphicsDc != IntPtr.Zero)
				back.ReleaseDc(graphicsDc);
			graphicsDc = IntPtr.Zero;
		}
		public System.Drawing.Color ForeColor 
		{
			get { return back.ForeColor; }
			// Compares packed ARGB values so an unchanged colour does not reassign the surface's
			// fore colour.
			set { if (back.ForeColor.ToArgb() != value.ToArgb()) back.ForeColor = value; }
		}
		public System.Drawing.Color FillColor
		{
			get { return back.FillColor; }
			set { back.FillColor = value; }
		}
		public int DrawWidth
		{
			get { return back.DrawWidth; }
			set { back.DrawWidth = value; }
		}
		public int DrawStyle
		{
			get { return back.DrawStyle; }
			set { back.DrawStyle = value; }
		}
		public int FillStyle
		{
			get { return back.FillStyle; }
			set { back.FillStyle = value; }
		}
		public System.Drawing.Font Font
		{
			get { return _font; }
			// The surface draws text with a GDI font handle, so each set creates one from the
			// value; a null value throws here.
			set { _font = value; back.FontHandle = value.ToHfont(); }
		}
		public System.Drawing.Color FontBackColor
		{
			get { return back.FontBackColor; }
			set { back.FontBackColor = value; }
		}
		public bool FontTransparency
		{
			get { return back.FontTransparency; }
			set { back.FontTransparency = value; }
		}

		public void SetPixelV(int x, int y, System.Drawing.Color color)
		{
			// Plots the point by drawing a radius-1 circle, and leaves ForeColor set to this
			// colour afterwards.
			back.ForeColor = color;
			back.DrawCircle(x, y, 1);
		}
		//独自の描画メソッド
		public void DrawText(int x, int y, string text)
		{
			back.DrawText(x, y, text, false);
		}
		public void DrawText(string text, int x, int y)
		{
			back.DrawText(x, y, text, false);
		}
		public void DrawLine(int x1, int y1, int x2, int y2)
		{
			back.DrawLine(x1, y1, x2, y2);
		}
		public void DrawBox(Rectangle rect)
		{
			// The surface takes corner coordinates, so the rectangle's Right and Bottom are passed
			// rather than its width and height.
			back.DrawBox(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}
		public void DrawBox(int left, int top, int right, int bottom)
		{
			back.DrawBox(left, top, right, bottom);
		}
		public void DrawRoundedBox(int left, int top, int right, int bottom, int rw, int rh)
		{
			back.DrawRoundedBox(left, top, right, bottom, rw, rh);
		}
		public void DrawCircle(int x, int y, int radius)
		{
			back.DrawCircle(x, y, radius);
		}
		public void DrawEllipse(int x1, int y1, int x2, int y2)
		{
			back.DrawEllipse(x1, y1, x2, y2);
		}
		public void Clear(System.Drawing.Color color)
		{
			// ColorFill with no rectangle fills the whole back buffer.
			back.ColorFill(color);
		}

		/// <summary>
		/// FPS の計算を行うために処理のタイミングを計算している
		/// FPSの取得、改造可能
		/// </summary>
		public void ProcessNextFrame()
		{
			// Keeps two rates. FPS counts frames per second of ReDraw time only: 100 frames of 11
			// ms each bring total to 1100 > 1000, giving 1000 * 100 / 1100 ≈ 90.9. fps counts
			// frames per wall-clock second: second is set one second ahead, and when end passes it
			// 10 ms late after 45 frames, fps = 45000 / 1010 ≈ 44.6.
			begin = System.Environment.TickCount;
			ReDraw();   //ここで描画
			end = System.Environment.TickCount;
			count2 += 1;
			if (end > second)
			{
				fps = 1000f * count2 / (end - second + 1000);
				second = end + 1000;
				count2 = 0;
			}
			total += end - begin;
			count += 1;
			begin = end;
			if (total > 1000)
			{
				FPS = 1000f * count / total;
				total = 0;
				count = 0;
			}
		}

		//場合によってはサーフェスを回復不能の場合があるので、回復させるためのメソッドを用意
		private void RestoreSurfaces()	//サーフェスの回復＋ユーザーの処理
		{
			//Restore
			display.RestoreAllSurfaces();
			// RestoreAllSurfaces brings back every surface of the device, but without their
			// contents, so the OnDraw handlers run to repaint.
			DrawFunc handler = drawHandler;
			if (handler != null)
				handler.Invoke(this);
		}

		public void ReDraw()			//バックサーフェスからプライマリへの転送
		{
			if (front == null)
				return;
			// The DC handed out by Graphics is released first, because a surface holding a DC
			// cannot be flipped or blitted; this happens even when the form is minimized.
			ReleaseGraphicsDc();
			if (Window.FindForm().WindowState == FormWindowState.Minimized)
				return;
			// Windowed blits target the control's client area in screen coordinates, because the
			// primary surface covers the whole desktop.
			Rectangle rModDst = new Rectangle(Window.PointToScreen(new System.Drawing.Point(0, 0)),
				Window.ClientSize);
			// If the hardware is still busy, the frame is dropped silently; if a surface is lost,
			// the surfaces are restored and repainted instead of being presented.
			try
			{
				// Full screen flips, swapping front and back, so the handlers then draw into the
				// new back buffer.
				if (IsFullScreen)
					front.Flip(back, FlipFlags.Wait);
				else
					front.Draw(rModDst, back, DrawFlags.Wait);
				// Handlers run after presentation, so what they draw appears on the next ReDraw.
				DrawFunc handler = drawHandler;
				if (handler != null)				//描画時に行うユーザーの処理
					handler(this);
				if (ShowFPS)				//FPSの表示
					DrawFPS();
			}
			catch (Microsoft.DirectX.DirectDraw.WasStillDrawingException)	//描画に時間がかかってるかも
			{ }
			catch (Microsoft.DirectX.DirectDraw.SurfaceLostException)		//サーフェスを回復させる
			{
				RestoreSurfaces();
			}
		}

		/// <summary>
		/// Counters for ProcessNextFrame: total holds milliseconds spent in ReDraw, count the
		/// frames in that total, and count2 the frames since the wall-clock rate was last reset.
		/// </summary>
		private float total = 0;
		private float count = 0;
		private float count2 = 0;
		private float fps = 0;
		public int MaxFPS = 45;
		private void DrawFPS()	//FPSの描画
		{
			// In full screen the rate is written into the back buffer after the flip, so it shows
			// on the next frame, and the font settings changed here stay changed. In a window, the
			// caption shows FPS and then the wall-clock fps.
			if (IsFullScreen)
			{
				FontTransparency = false;
				FontBackColor = System.Drawing.Color.Black;
				ForeColor = System.Drawing.Color.Green;
				DrawText(5, 5, "FPS=" + FPS.ToString());
				FontTransparency = true;
			}
			else
			{
				Window.FindForm().Text = WindowCaption + "(FPS=" + FPS + ")(" + fps + ")";
			}
		}
	}
}
