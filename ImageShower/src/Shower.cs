/*
 * Draws the board through Engine2D's Graphics2D. InitImage loads the skin images as surfaces and
 * tiles. The Draw methods then paint the background, timer bar, block tiles, link path and
 * selection highlight. OnDrawEvent must be set before InitImage, which binds it to the engine's
 * OnDraw event. Map must be set before DrawItems runs. ProcessNextFrame advances the engine by one
 * frame.
 */
namespace ImageShower
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using Microsoft.DirectX.DirectDraw;
	using Engine2D;
	using System.Windows.Forms;

	/// <summary>
	/// 绘制图像的类
	/// </summary>
	public class Shower
	{
		private Graphics2D g;
		private Surface backGroundSource;	// 背景
		private Surface timeFullSource;	// 时间指示器(已用)
		private Surface timeEmptySource;	// 时间指示器(未用)
		private Surface selectedSource;	// 元素选中时的图像
		private Tile selectedTile;
		/// <summary>
		/// Both arrays hold one entry per block kind; a map value v in 1..GRAPH_KIND_COUNT selects
		/// tile[v - 1].
		/// </summary>
		private Surface[] itemSource = new Surface[Common.GRAPH_KIND_COUNT];	// 各元素的图像
		private Tile tiles;	// 消子图像集合
		private Tile[] tile = new Tile[Common.GRAPH_KIND_COUNT];
		private int[,] map;	// 对应布局的二维数组
		private Control window;	// 绘图窗口
		private DrawFunc onDrawEvent;
		//皮肤文件名
		private String backGroundFileName = "skin/backGround.jpg";	
		private String itemFileName = "skin/item{0}.gif";	
		private String itemsFileName = "skin/items.gif";	
		private String timeFullFileName = "skin/timeFull.gif";	
		private String timeEmptyFileName = "skin/timeEmpty.gif";	
		private String selectedFileName = "skin/Selected.gif";	

		public Shower(Control window)
		{
			this.window = window;
		}

		// 初始化绘图设备
		public void InitImage()
		{
			g = new Graphics2D(window);
			g.Font = new System.Drawing.Font(FontFamily.GenericSansSerif,15,FontStyle.Bold,GraphicsUnit.Pixel);
			g.FontTransparency=true;
			g.ShowFPS = Common.SHOWFPS;
			// Reading onDrawEvent.Invoke here dereferences the stored delegate, so a null
			// onDrawEvent throws at this point.
			g.OnDraw+=new DrawFunc(onDrawEvent.Invoke);
			// 创建各图像Surface
			backGroundSource = g.CreateSurface(backGroundFileName);
			timeFullSource = g.CreateSurface(timeFullFileName);
			timeEmptySource = g.CreateSurface(timeEmptyFileName);
			selectedSource = g.CreateSurface(selectedFileName);
			selectedTile = new Tile(selectedFileName);
			// The selection image's centre pixel is taken as its transparent colour, on the
			// assumption that the highlight is an outline.
			selectedTile.AlphaColor = selectedTile.ImageData.GetPixel(selectedTile.Width/2, selectedTile.Height/2);
			g.AddTile(selectedTile);
			selectedTile.ColorKey = selectedTile.ImageData.GetPixel(selectedTile.Width/2, selectedTile.Height/2);
			for (int i=0;i<Common.GRAPH_KIND_COUNT;i++) {
				// The kind index fills the name pattern, so i = 2 loads skin/item2.gif.
				itemSource[i] = g.CreateSurface(String.Format(itemFileName, i.ToString()));
				tile[i] = new Tile(String.Format(itemFileName, i.ToString()));
				// Pixel (1,1) of each block image is treated as its background and made
				// transparent.
				tile[i].AlphaColor = tile[i].ImageData.GetPixel(1, 1);
				tile[i].ColorKey = tile[i].ImageData.GetPixel(1, 1);
			}
			g.AddTiles(tile);
		}

		public void ProcessNextFrame()
		{
			g.ProcessNextFrame();
		}

		public DrawFunc OnDrawEvent 
		{
			set
			{
				onDrawEvent = value;
			}
		}

		// 地图（对应布局的矩阵表示）的属性访问方法
		public int[,] Map
		{
			get
			{
				return map;
			}
			set
			{
				map = value;
			}
		}

		// 绘制背景,并绘制CountDown控件
		public void DrawBackGround(int overTime, int itemAmount)
		{
			g.Draw(backGroundSource, new Rectangle(0, 0, Common.SCENE_WIDTH, Common.SCENE_HEIGHT),
				new Rectangle(0, 0, Common.SCENE_WIDTH, Common.SCENE_HEIGHT));
			g.ForeColor = Color.FromArgb(231, 182, 54);
			g.DrawText("倒计时", 8, 395);
			g.Draw(timeEmptySource, 
				new Rectangle(65, 395, 
				timeEmptySource.SurfaceDescription.Width, 
				timeEmptySource.SurfaceDescription.Height),
				new Rectangle(0, 0, 
				timeEmptySource.SurfaceDescription.Width, 
				timeEmptySource.SurfaceDescription.Height));
			// The filled bar sits 14 px right of and 3 px below the empty frame. Its width is the
			// image width times overTime plus 1, so a 4 px image with overTime 10 is stretched to
			// 41 px.
			g.Draw(timeFullSource, 
				new Rectangle(65 + 14, 398, 
				timeFullSource.SurfaceDescription.Width * overTime + 1, 
				timeFullSource.SurfaceDescription.Height),
				new Rectangle(0, 0, 
				timeFullSource.SurfaceDescription.Width, 
				timeFullSource.SurfaceDescription.Height));
			g.DrawText(String.Format("可消方块 {0}", itemAmount.ToString()), 430, 395);
		}

		public void DrawItems()
		{
			for (int i = 0; i < Common.MAP_HEIGHT; i++) {
				// Within each row, columns are drawn from right to left; a cell value of 0 or less
				// is empty and skipped.
				for (int j = Common.MAP_WIDTH - 1; j >= 0; j--) {
					if (map[i, j] > 0) {
						// Neighbouring cells overlap by one border width; with ITEM_WIDTH 40 and
						// border 2, column 3 lands at 3*38+2 = 116.
						g.DrawTile(j * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH_BORDER,
							i * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT_BORDER,
							tile[map[i, j] - 1]);
					}
				}
			}
		}

		// 绘制路径
		public void DrawLine(Common.Position p1, Common.Position p2, Common.Position p3, Common.Position p4)
		{
			g.ForeColor = Color.Black;
			// The path is three segments joining cell centres, p1 to p2 to p3 to p4, with
			// Position.x as the column and y as the row.
			g.DrawLine(p1.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2, 
				p1.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2, 
				p2.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2, 
				p2.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2);
			g.DrawLine(p2.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2, 
				p2.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2, 
				p3.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2, 
				p3.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2);
			g.DrawLine(p3.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2, 
				p3.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2, 
				p4.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2, 
				p4.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2);
		}

		// 绘制选中状态时的单位方块
		public void DrawSelectedRectangle(Rectangle selectedRectangle)
		{
			// Rectangle.Empty means nothing is selected; only the rectangle's X and Y are used,
			// and its size is ignored.
			if (selectedRectangle != Rectangle.Empty) 
				g.DrawTile(selectedRectangle.X, selectedRectangle.Y, selectedTile);
		}
	}
}
