// Stand-in for Managed DirectX's DirectDraw (a renderer, Windows only): a Surface is a
// System.Drawing.Bitmap drawn with GDI+, and the primary surface paints into its window.
// Only the members that Engine2D (both copies), the game and ImageShower call.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectDraw
{
	public enum CooperativeLevelFlags { Normal, FullscreenExclusive }
	public enum ColorKeyFlags { SourceDraw }
	public enum FlipFlags { Wait }
	[Flags] public enum DrawFlags { Wait = 1, DoNotWait = 2, KeySource = 4 }
	[Flags] public enum DrawFastFlags { Wait = 1, DoNotWait = 2, SourceColorKey = 4 }

	/// <summary>
	/// No member of this stub throws either exception, whereas Managed DirectX throws them when a
	/// surface is busy or lost.
	/// </summary>
	public class WasStillDrawingException : Exception { }
	public class SurfaceLostException : Exception { }

	/// <summary>The default key is black.</summary>
	public struct ColorKey { }

	public class SurfaceCaps
	{
		public bool PrimarySurface, Flip, Complex, BackBuffer, OffScreenPlain;
	}

	public class SurfaceDescription
	{
		public SurfaceCaps SurfaceCaps = new SurfaceCaps();
		public int BackBufferCount, Width, Height;
		public void Clear()
		{
			SurfaceCaps = new SurfaceCaps();
			BackBufferCount = Width = Height = 0;
		}
	}

	public class Device
	{
		internal Control Window;
		public void SetCooperativeLevel(Control window, CooperativeLevelFlags flags) { Window = window; }
		/// <summary>
		/// Does nothing here, so the screen mode never changes; DirectDraw switches the display to
		/// the given size and depth.
		/// </summary>
		public void SetDisplayMode(int width, int height, int bitsPerPixel, int refreshRate, bool standardVgaMode) { }
		public void RestoreAllSurfaces() { }
	}

	public class Clipper
	{
		public Clipper(Device device) { }
		public Control Window;
	}

	public class Surface : IDisposable
	{
		private readonly Device device;
		private Bitmap bitmap;
		private Bitmap keyed;	// the bitmap without its colour-key pixels, once SetColorKey is called
		private Graphics dcGraphics;

		public Clipper Clipper;
		public Color ForeColor = Color.White, FillColor = Color.Black, FontBackColor = Color.Black;
		public int DrawWidth = 1, DrawStyle, FillStyle = 1;
		public bool FontTransparency;
		public IntPtr FontHandle;
		private static readonly Font font = new Font(FontFamily.GenericSansSerif, 15, FontStyle.Bold, GraphicsUnit.Pixel);

		/// <summary>The primary surface: what is drawn to it goes to the window.</summary>
		public Surface(SurfaceDescription description, Device device)
		{
			this.device = device;
		}

		public Surface(Bitmap image, SurfaceDescription description, Device device)
		{
			this.device = device;
			bitmap = new Bitmap(image.Width, image.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.DrawImage(image, 0, 0, image.Width, image.Height);
		}

		public SurfaceDescription SurfaceDescription
		{
			get
			{
				SurfaceDescription d = new SurfaceDescription();
				d.Width = bitmap.Width;
				d.Height = bitmap.Height;
				return d;
			}
		}

		/// <summary>The back buffer of a flipping chain has the window's size.</summary>
		public Surface GetAttachedSurface(SurfaceCaps caps)
		{
			Size size = device.Window.ClientSize;
			return new Surface(new Bitmap(size.Width, size.Height), new SurfaceDescription(), device);
		}

		/// <summary>
		/// Ignores both the key and the flags: here black is always the transparent colour, while
		/// DirectDraw uses the colour range of the given key.
		/// </summary>
		public void SetColorKey(ColorKeyFlags flags, ColorKey key)
		{
			keyed = (Bitmap)bitmap.Clone();
			keyed.MakeTransparent(Color.Black);
		}

		private Bitmap Source(bool useKey)
		{
			return useKey && keyed != null ? keyed : bitmap;
		}

		private void Paint(Rectangle destRect, Bitmap source, Rectangle srcRect)
		{
			if (bitmap == null)
			{	// the primary surface: into the window
				Control window = Clipper != null ? Clipper.Window : device.Window;
				if (Clipper != null)
					destRect = window.RectangleToClient(destRect);
				using (Graphics g = window.CreateGraphics())
					Copy(g, destRect, source, srcRect);
				return;
			}
			using (Graphics g = Graphics.FromImage(bitmap))
				Copy(g, destRect, source, srcRect);
		}

		private static void Copy(Graphics g, Rectangle destRect, Bitmap source, Rectangle srcRect)
		{
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
			g.PixelOffsetMode = PixelOffsetMode.Half;
			if (destRect.Size == srcRect.Size)
				g.DrawImage(source, destRect, srcRect, GraphicsUnit.Pixel);
			else	// libgdiplus does not stretch a part of an image: stretch a copy of the part
				using (Bitmap part = source.Clone(srcRect, source.PixelFormat))
					g.DrawImage(part, destRect);
		}

		public void Draw(Surface source, Rectangle srcRect, DrawFlags flags)
		{
			Paint(new Rectangle(Point.Empty, bitmap.Size), source.Source((flags & DrawFlags.KeySource) != 0), srcRect);
		}

		public void Draw(Rectangle destRect, Surface source, Rectangle srcRect, DrawFlags flags)
		{
			Paint(destRect, source.Source((flags & DrawFlags.KeySource) != 0), srcRect);
		}

		/// <summary>
		/// This overload ignores flags, so KeySource still draws the unkeyed bitmap, unlike
		/// DirectDraw.
		/// </summary>
		public void Draw(Rectangle destRect, Surface source, DrawFlags flags)
		{
			Paint(destRect, source.bitmap, new Rectangle(Point.Empty, source.bitmap.Size));
		}

		public void DrawFast(int x, int y, Surface source, DrawFastFlags flags)
		{
			Paint(new Rectangle(x, y, source.bitmap.Width, source.bitmap.Height),
				source.Source((flags & DrawFastFlags.SourceColorKey) != 0), new Rectangle(Point.Empty, source.bitmap.Size));
		}

		/// <summary>Full screen: shows the back buffer in the cooperative window.</summary>
		public void Flip(Surface back, FlipFlags flags)
		{
			// DirectDraw swaps the chain's buffers; here the back bitmap is only copied into the
			// window, and nothing is swapped.
			Paint(new Rectangle(Point.Empty, back.bitmap.Size), back.bitmap, new Rectangle(Point.Empty, back.bitmap.Size));
		}

		public void Dispose()
		{
			if (bitmap != null) bitmap.Dispose();
			if (keyed != null) keyed.Dispose();
		}

		public IntPtr GetDc()
		{
			dcGraphics = Graphics.FromImage(bitmap);
			GC.SuppressFinalize(dcGraphics);	// a context never released must not fail when collected
			return dcGraphics.GetHdc();
		}

		public void ReleaseDc(IntPtr hdc)
		{
			dcGraphics.ReleaseHdc(hdc);
			dcGraphics.Dispose();
		}

		private void Shape(Action<Graphics, Pen> shape, Action<Graphics, Brush> fill)
		{
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Pen pen = new Pen(ForeColor, DrawWidth))
			using (Brush brush = new SolidBrush(FillColor))
			{
				g.SmoothingMode = SmoothingMode.None;
				if (fill != null && FillStyle == 0)
					fill(g, brush);
				shape(g, pen);
			}
		}

		public void DrawText(int x, int y, string text, bool continuous)
		{
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush brush = new SolidBrush(ForeColor))
			{
				if (!FontTransparency)
					using (Brush back = new SolidBrush(FontBackColor))
						g.FillRectangle(back, new RectangleF(new PointF(x, y), g.MeasureString(text, font)));
				g.DrawString(text, font, brush, x, y);
			}
		}

		public void DrawLine(int x1, int y1, int x2, int y2)
		{
			Shape((g, p) => g.DrawLine(p, x1, y1, x2, y2), null);
		}

		public void DrawBox(int left, int top, int right, int bottom)
		{
			Shape((g, p) => g.DrawRectangle(p, left, top, right - left, bottom - top),
				(g, b) => g.FillRectangle(b, left, top, right - left, bottom - top));
		}

		public void DrawRoundedBox(int left, int top, int right, int bottom, int rw, int rh)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddArc(left, top, rw, rh, 180, 90);
			path.AddArc(right - rw, top, rw, rh, 270, 90);
			path.AddArc(right - rw, bottom - rh, rw, rh, 0, 90);
			path.AddArc(left, bottom - rh, rw, rh, 90, 90);
			path.CloseFigure();
			Shape((g, p) => g.DrawPath(p, path), (g, b) => g.FillPath(b, path));
		}

		public void DrawCircle(int x, int y, int radius)
		{
			DrawEllipse(x - radius, y - radius, x + radius, y + radius);
		}

		public void DrawEllipse(int x1, int y1, int x2, int y2)
		{
			Shape((g, p) => g.DrawEllipse(p, x1, y1, x2 - x1, y2 - y1),
				(g, b) => g.FillEllipse(b, x1, y1, x2 - x1, y2 - y1));
		}

		public void ColorFill(Color color)
		{
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(color);
		}
	}
}
