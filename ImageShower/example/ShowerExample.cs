/*
 * Builds one frame of the game's look without the game: a window of the scene's size, a board with
 * a 3 by 8 block of tiles, and a draw callback that Shower calls each frame to paint the
 * background, tiles, a selection frame and a path. A loop then pumps frames and window messages
 * until the window closes.
 */
namespace ImageShower
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Engine2D;

	/// <summary>
	/// Shows one scene with Shower: background and countdown, a small board, a selected cell and a
	/// path between two cells.
	/// </summary>
	public class ShowerExample
	{
		[STAThread]
		static void Main()
		{
			Form form = new Form();
			form.Text = "ShowerExample";
			form.ClientSize = new Size(Common.SCENE_WIDTH, Common.SCENE_HEIGHT);
			form.Show();

			int[,] map = new int[Common.MAP_HEIGHT, Common.MAP_WIDTH];
			// Covers rows 2 to 4 and columns 2 to 9. The code (x + y) mod the kind count, plus 1,
			// is never 0, so every cell holds a tile.
			for (int y = 2; y < 5; y++)
				for (int x = 2; x < 10; x++)
					map[y, x] = (x + y) % Common.GRAPH_KIND_COUNT + 1;

			Shower shower = new Shower(form);
			shower.Map = map;
			shower.OnDrawEvent = delegate(Graphics2D g)
			{
				shower.DrawBackGround(120, 24);
				shower.DrawItems();
				shower.DrawSelectedRectangle(new Rectangle(
					3 * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH_BORDER,
					2 * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT_BORDER,
					Common.ITEM_WIDTH, Common.ITEM_HEIGHT));
				// Runs from (2, 2) up to row 1, across to column 9 and down to (9, 2): a path with
				// two turns.
				shower.DrawLine(new Common.Position(2, 2), new Common.Position(2, 1),
					new Common.Position(9, 1), new Common.Position(9, 2));
			};
			shower.InitImage();

			while (form.Created)
			{
				shower.ProcessNextFrame();
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}
	}
}
