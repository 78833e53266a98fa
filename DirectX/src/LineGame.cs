/*
 * Runs a tile-matching board game in a Windows form. Main sets up the cursor, engine resources,
 * board and a one-second countdown timer, then enters a hand-paced render loop. Each frame redraws
 * the background, countdown bar, any freshly linked path, the items and the selection highlight
 * from shared fields. Mouse clicks become board cells, and the Link object reports matches, a
 * cleared board or a stuck board through events that set the path points, restart the round or
 * shuffle. The timer callback runs on a thread-pool thread and only advances overTime, which the
 * frame drawing reads.
 */
using DirectX;
using DirectX.Structure;

using Engine2D;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using Microsoft.DirectX.DirectDraw;
using Configuration;

using SoundPlayer;

namespace DirectX
{
	/// <summary>
	/// The main game form.
	/// </summary>
	public partial class LineGame : System.Windows.Forms.Form
	{

		/// <summary>
		/// Frames per second cap; the render loop spaces frames 1000 / MaxFPS milliseconds apart,
		/// e.g. 50 gives 20 ms.
		/// </summary>
		public static int MaxFPS = Config.Instance().MaximumFPS;
		/// <summary>
		/// Countdown tick period in milliseconds; each tick adds one to overTime.
		/// </summary>
		private static int TimerInterval = 1000;
		/// <summary>
		/// Largest value overTime reaches; at this point the timer is stopped and the countdown bar
		/// is full.
		/// </summary>
		private const int MaxTime = 330 - 1;

		private System.ComponentModel.Container components = null;

		private Link link;
		private Graphics2D g;
		private Surface backGroundSource;
		private Surface timeFullSource;
		private Surface timeEmptySource;

		private Tile vElecLine,hElecLine;
		private string vElecLineFileName,hElecLineFileName;

		private Tile selectedTile;
		private string backGroundFileName,itemsFileName;
		private Tile tiles;
		private string timeFullFileName,timeEmptyFileName,selectedFileName;
		private Common.Position p1,p2,p3,p4;

		/// <summary>
		/// Frames left to show the last linked path; set to 30 on a link and counted down in
		/// DisplayFrame.
		/// </summary>
		private int drawLineTimes;

		private System.Drawing.Rectangle selectedRectangle;
		private System.Drawing.Rectangle helpSelectedRectangle1;
		private System.Drawing.Rectangle helpSelectedRectangle2;

		private bool isHelp;

		private int[,] map;
		/// <summary>
		/// Seconds elapsed in the current round; also sets the width of the filled countdown bar.
		/// </summary>
		private int overTime;

		private Player soundPlayer;

		private System.Threading.Timer timer;
		private bool isOver;

		private Common.Position lastItem;

		private int ia;

		private bool iskeydown;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LineGame));
			this.AccessibleDescription = ((System.String)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((System.String)(resources.GetObject("$this.AccessibleName")));
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "LineGame";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LineGame_KeyDown);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LineGame_MouseDown);
			this.SizeChanged += new System.EventHandler(this.LineGame_SizeChanged);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.LineGame_KeyUp);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.EnableVisualStyles();
			// The order matters: InitializeGame creates link and soundPlayer, which InitializeMap
			// uses, and InitializeTime comes after InitializeMap so that the first call finds no
			// timer to restart.
			using(LineGame frm = new LineGame())
			{

				frm.InitializeFrame(); 
				frm.Show();
				
				frm.InitializeCursor();
				frm.InitializeGame();
				frm.InitializeMap();
				frm.InitializeTime();
				frm.RunGame(frm);

			}
		}		

		private void InitializeFrame()
		{
			this.ClientSize = new Size(Common.SCENE_WIDTH,Common.SCENE_HEIGHT);
		}

		/// <summary>
		/// initialize the cursor.
		/// </summary>
		private	void InitializeCursor()
		{
			this.Cursor = new Cursor("windy.cur");
		}

		/// <summary>
		/// initialize the time interval.
		/// </summary>
		private void InitializeTime()
		{
			timer = new System.Threading.Timer(new TimerCallback(TimerEventProcessor),null,TimerInterval,TimerInterval);
		}

		/// <summary>
		/// the time interval is called.
		/// </summary>
		private void TimerEventProcessor(System.Object sender)
		{
			// overTime runs 1 to 329; from 301 on, every third value (303, 306 … 327) plays a
			// warning sound.
			if(overTime < MaxTime)
			{
				overTime ++;

				if(overTime > 300 && overTime % 3 == 0)
					soundPlayer.TimenotifySound();
			}
			else timer.Change(Timeout.Infinite,Timeout.Infinite);
		}

		/// <summary>
		/// initialize the game.
		/// </summary>
		private void InitializeGame()
		{
			// create the object for the sound player.
			soundPlayer = new Player(this);
			soundPlayer.InitSound();

			link = new Link();
			link.Linked += new Link.LinkedHandler(link_Linked);
			link.Pass += new Link.PassHandler(link_Passed);
			link.Dead += new Link.DeadHandler(link_Deaded);

			g = new Graphics2D(this);

			g.Font = new System.Drawing.Font( System.Drawing.FontFamily.GenericSansSerif ,
				15 ,System.Drawing.FontStyle.Bold,System.Drawing.GraphicsUnit.Pixel);
			g.FontTransparency = true;

			g.OnDraw += new DrawFunc(DisplayFrame);

			backGroundSource = g.CreateSurface(backGroundFileName);
			timeFullSource = g.CreateSurface(timeFullFileName);
			timeEmptySource = g.CreateSurface(timeEmptyFileName);

			selectedTile = new Tile(selectedFileName);
			
			selectedTile.AlphaColor = System.Drawing.Color.FromArgb(255,255,255,255);

			vElecLine = new Tile(vElecLineFileName,2,11);
			vElecLine.AlphaColor = Color.FromArgb(255,59,81,122);
			vElecLine.ColorKey = Color.FromArgb(255,59,81,122);

			hElecLine = new Tile(hElecLineFileName,5,5);
			hElecLine.AlphaColor = Color.FromArgb(255,55,77,118);
			hElecLine.ColorKey = Color.FromArgb(255,55,77,118);

			// Preloads the animation frames of both path strips and the item images into the
			// engine so that DrawTile can refer to them later.
			for(int i=0;i<22;i++)
				g.AddTile(vElecLine.NextTile());
			for(int i=0;i<25;i++)
				g.AddTile(hElecLine.NextTile());

			tiles = new Tile(itemsFileName,4,11);
			// The items image's own pixel at (1,1) is used as the transparent colour.
			tiles.AlphaColor = tiles.ImageData.GetPixel(1,1);
			tiles.ColorKey = tiles.ImageData.GetPixel(1,1);
			for(int i=0;i< Common.GRAPH_KIND_COUNT;i++)
				g.AddTile(tiles.NextTile());

			DrawBackGround();

			g.ShowFPS = true;
		}

		/// <summary>
		/// initialize the Map
		/// </summary>
		private void InitializeMap()
		{
			selectedRectangle = System.Drawing.Rectangle.Empty;
			helpSelectedRectangle1 = System.Drawing.Rectangle.Empty;
			helpSelectedRectangle2 = System.Drawing.Rectangle.Empty;

			link.InitializeMap();

			soundPlayer.PlayBgSound();
			soundPlayer.PlayStartSound();
			overTime = 0;
			// A countdown stopped at its end in the last round runs again.
			if(timer != null)
				timer.Change(TimerInterval,TimerInterval);
			isOver = false;
			drawLineTimes = 0;

			map = link.CurrentMap;

		}

		/// <summary>
		/// all the game run is controlled by this method.
		/// </summary>
		private void RunGame(System.Windows.Forms.Control frm)
		{
			int next = 0;
			int nextframe = 0;
			int frames = 0;

			// Busy loop that lives as long as the form exists. Frames are drawn only once
			// nextframe has passed, and DoEvents pumps window messages only after a drawn frame.
			while(frm.Created)
			{
				GameTicks.Ticks = Environment.TickCount;
				
				if(GameTicks.Ticks > nextframe)
				{
					nextframe = (1000 / MaxFPS) + GameTicks.Ticks;
					++frames;
					g.ProcessNextFrame();
					if(GameTicks.Ticks > next)
					{
						// Once a second the frames counter is reset.
						next = 1000 + GameTicks.Ticks;
						frames = 0;
					}
				
					Application.DoEvents();
				}
			}			
			
		}

		/// <summary>
		/// Draw the game background
		/// </summary>
		private void DrawBackGround()
		{
			try
			{
				g.Draw(backGroundSource,
					new System.Drawing.Rectangle(0,0,Common.SCENE_WIDTH,Common.SCENE_HEIGHT),
					new System.Drawing.Rectangle(0,0,Common.SCENE_WIDTH,Common.SCENE_HEIGHT));

				g.ForeColor = System.Drawing.Color.FromArgb(231,182,54);
				g.DrawText("倒计时",8,395);
			}
			catch(Exception e)
			{
				// The message adds the client size and elapsed seconds to help place a drawing
				// failure.
				MessageBox.Show(e.Message + this.ClientSize.Width.ToString() + "_" + this.ClientSize.Height.ToString() + "_" + overTime.ToString());
			}

			g.Draw(timeEmptySource,
				new System.Drawing.Rectangle(65,395,timeEmptySource.SurfaceDescription.Width,
				timeEmptySource.SurfaceDescription.Height),
				new System.Drawing.Rectangle(0,0,timeEmptySource.SurfaceDescription.Width,
				timeEmptySource.SurfaceDescription.Height));

			// The filled bar grows one bar-image width per elapsed second; with a 1-pixel image
			// and overTime 100 it is 101 pixels wide.
			g.Draw(timeFullSource,
				new System.Drawing.Rectangle(79,398,timeFullSource.SurfaceDescription.Width * overTime + 1,
				timeFullSource.SurfaceDescription.Height),
				new System.Drawing.Rectangle(0,0,timeFullSource.SurfaceDescription.Width,
				timeFullSource.SurfaceDescription.Height));

			// The label shows the item count that link keeps.
			g.DrawText(string.Format("可消方块 {0}",link.itemAmount.ToString()),430,395);
		}

		private void DisplayFrame(Engine2D.Graphics2D g)
		{                       		                        
			DrawBackGround();
			
			if(!isOver)
			{
                // The post-decrement shows the path for exactly 30 frames after a link; while
                // isOver is set, the counter is frozen.
                if(drawLineTimes-- > 0)
					DrawLine();
			}

			DrawItems();

			// In help mode the two hint cells are highlighted instead of the player's own
			// selection.
			if(isHelp)
				DrawHelpSelectedRectangle();
			else
				DrawSelectedRectangle();

		}

		/// <summary>
		/// Draw all the items in the screen.
		/// </summary>
		private void DrawItems()
		{
			int[,] map = link.CurrentMap;

			int count = 0;

			for(int y = 0;y < Common.MAP_HEIGHT;y++)
			{
				// Cells step by size minus border, so neighbours overlap. Columns are drawn right
				// to left so that each left cell is drawn over the shared strip. With width 40 and
				// border 5, column 2 starts at x = 75.
				for(int x = Common.MAP_WIDTH - 1;x >= 0;x --)
				{
					// 0 means an empty cell; a value v shows item image v - 1.
					if(map[y,x] > 0)
					{
						g.DrawTile(x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH_BORDER,
							y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT_BORDER,
							tiles.TileName(map[y,x] - 1),tiles.UseColorKey);

						count ++;
					}
				}
			}
		}

		/// <summary>
		/// Draw the electrical circuit between two points.
		/// </summary>
		private void DrawLine()
		{
			// The path is up to three straight segments through four corner points; a segment
			// whose ends coincide draws nothing.
			DrawElecLine(p1,p2);
			DrawElecLine(p2,p3);
			DrawElecLine(p3,p4);

		}

		/// <summary>
		/// Draw the electrical circuit between two points.
		/// </summary>
		private void DrawElecLine(Common.Position p1,Common.Position p2)
		{
			if(p1.x == p2.x)
			{
				if(p1.y == p2.y)return;

				int min = Math.Min(p1.y,p2.y);
				// Length in pixels is laid out in 39-pixel vertical pieces. For example, 80 pixels
				// gives two full pieces and a 2-pixel remainder, drawn through a rectangle only
				// that tall.
				int amount = Math.Abs(p1.y - p2.y) * Common.ITEM_HEIGHT;
				
				while(amount >= 39)
				{					
					g.DrawTile(p1.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2 - 8,
						min * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2,vElecLine.NextTile());

					amount -= 39;
					// Each full piece also moves one row down, so pieces start at successive cell
					// centres.
					min ++;
				}

				if(amount > 0)
				{
					System.Drawing.Rectangle rTo = new Rectangle(
						p1.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2 - 8,
						min * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2 + 2,
						20,amount);

					System.Drawing.Rectangle rSource = new Rectangle(0,0,20,39);

					using(Surface piece = g.CreateSurface(vElecLine.NextTile()))
						g.Draw(piece,rTo,rSource);

				}
			}

			if(p1.y == p2.y)
			{

				if(p1.x == p2.x)return;

				int min = Math.Min(p1.x,p2.x);
				// The horizontal case works the same way with 35-pixel pieces that are 20 pixels
				// high.
				int amount = Math.Abs(p1.x - p2.x) * Common.ITEM_WIDTH;
				
				while(amount >= 35)
				{					
					g.DrawTile(min * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2,
						p1.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2 - 8,hElecLine.NextTile());

					amount -= 35;
					min ++;
				}

				if(amount > 0)
				{
                    System.Drawing.Rectangle rTo = new Rectangle(
						min * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH / 2,
						p1.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT / 2 - 8,
						amount,20);

					System.Drawing.Rectangle rSource = new Rectangle(0,0,35,20);

					using(Surface piece = g.CreateSurface(hElecLine.NextTile()))
						g.Draw(piece,rTo,rSource);
                    
				}
			}
		}


		/// <summary>
		/// Draw the rectangle selected.
		/// </summary>
		private void DrawSelectedRectangle()
		{
			if(selectedRectangle != System.Drawing.Rectangle.Empty)
				g.DrawTileAlpha(selectedRectangle.X,selectedRectangle.Y,selectedTile);
		}

		/// <summary>
		/// Draw the help rectangles.
		/// </summary>
		private void DrawHelpSelectedRectangle()
		{
			if(helpSelectedRectangle1 != System.Drawing.Rectangle.Empty)
				g.DrawTileAlpha(helpSelectedRectangle1.X,helpSelectedRectangle1.Y,selectedTile);
			
			if(helpSelectedRectangle2 != System.Drawing.Rectangle.Empty)
				g.DrawTileAlpha(helpSelectedRectangle2.X,helpSelectedRectangle2.Y,selectedTile);
		}

		/// <summary>
		/// Process the Mouse down event.
		/// </summary>
		private void LineGame_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Clicks above or below the grid area are ignored.
			if(e.Y < Common.ITEM_HEIGHT_BORDER ||
				e.Y >= (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) * Common.MAP_HEIGHT + Common.ITEM_HEIGHT_BORDER)
				return;

			if(e.X < Common.ITEM_WIDTH_BORDER ||
				e.X >= (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) * Common.MAP_WIDTH + Common.ITEM_WIDTH_BORDER * 2)
				return;

			// Turns the pixel position into a column and row by dividing by the cell step (size
			// minus border).
			int x = (e.X - Common.ITEM_WIDTH_BORDER * 2) / (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER);
			int y = (e.Y - Common.ITEM_HEIGHT_BORDER) / (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER);

			soundPlayer.PlaySelectedSound();

			// A click leaves help mode, so the player's own selection rectangle is drawn again.
			isHelp = false;
			Selected(x,y);
		}

		/// <summary>
		/// select the rectangle.
		/// </summary>
		private void Selected(int x,int y)
		{
			ChangeState(new Common.Position(x,y));

		}

		/// <summary>
		/// process while the two rectangle can be linked.
		/// </summary>
		private void link_Linked(object sender, LinkEventArgs e)
		{
			// The four corner points are kept for DrawLine, which draws during the next 30 frames.
			p1 = e.P1;
			p2 = e.P2;
			p3 = e.P3;
			p4 = e.P4;

			drawLineTimes = 30;
			soundPlayer.PlayLinkedSound();
		}

		/// <summary>
		/// proess the event while the map is passed.
		/// </summary>
		private void link_Passed(object sender,System.EventArgs e)
		{
			// Stops path drawing until InitializeMap clears the flag again. The message box
			// blocks, and then the same call resets the board, the time and the timer.
			isOver = true;

			soundPlayer.PlayEndSound();

			MessageBox.Show("Pass Event");

			InitializeMap();
		}

		private void link_Deaded(object sender,System.EventArgs e)
		{
			MessageBox.Show("Dead Event");
			// The board is rearranged when the Link object signals the Dead event.
			link.Shuffle();
		}

		private void LineGame_SizeChanged(object sender, System.EventArgs e)
		{
			// Pins the client area to the scene size after any resize.
			this.ClientSize = new System.Drawing.Size(Common.SCENE_WIDTH,Common.SCENE_HEIGHT);
		}

		private void LineGame_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			iskeydown = false;
		}
		
	}
}
