/*
 * Exercises Engine2D against real pixels. Tile cuts a generated sheet into named cells, and colour
 * keys and alpha rewrite a tile's bitmap. Graphics2D registers tiles by name and clips tiles drawn
 * partly off the window. Keyboard and sound classes are driven with xdotool key events and the
 * program's sound files.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Engine2D;
using Xunit;

namespace Tests
{
	public class Engine2DTests
	{
		/// <summary>A sheet of 2 rows and 3 columns of 10 x 10 cells, cell (row r, column c) of colour (r, c, 0) x 40.</summary>
		static string SheetFile()
		{
			string file = Path.Combine(Ui.NewFolder(), "sheet.png");
			using (Bitmap sheet = new Bitmap(30, 20))
			{
				// Red comes from the row and green from the column: pixel (25, 15) lies in row 1,
				// column 2, with colour (80, 120, 0).
				for (int x = 0; x < 30; x++)
					for (int y = 0; y < 20; y++)
						sheet.SetPixel(x, y, Color.FromArgb((y / 10 + 1) * 40, (x / 10 + 1) * 40, 0));
				sheet.Save(file);
			}
			return file;
		}

		[Fact]
		public void TileCellsByIndexerAndByNextTileWithTheirNames()
		{
			Tile sheet = new Tile("sheet", SheetFile(), 2, 3);
			// The indexer counts rows and columns from 1, so [2, 3] is the last cell and sheet[0,
			// 1] is out of range.
			Tile cell = sheet[2, 3];
			Assert.Equal("sheet0203", cell.Name);
			Assert.Equal(Color.FromArgb(80, 120, 0).ToArgb(), cell.ImageData.GetPixel(5, 5).ToArgb());
			Assert.Throws<IndexOutOfRangeException>(() => sheet[0, 1]);
			Assert.Throws<IndexOutOfRangeException>(() => sheet.Rectangles(3, 1));

			// NextTile names count from 0 and wrap after the six cells; TileName(4) is row 4 / 3 =
			// 1, column 4 % 3 = 1.
			string[] names = Enumerable.Range(0, 7).Select(i => sheet.NextTile().Name).ToArray();
			Assert.Equal(new[] { "sheet0000", "sheet0001", "sheet0002", "sheet0100", "sheet0101", "sheet0102", "sheet0000" }, names);
			Assert.Equal("sheet0101", sheet.TileName(4));
			sheet.CurrentSubTile = 3;
			// NextTile moves on before it returns, so after CurrentSubTile = 3 it gives cell 4,
			// which is row 1 column 1 with colour (80, 80, 0).
			Assert.Equal(Color.FromArgb(80, 80, 0).ToArgb(), sheet.NextTile().ImageData.GetPixel(0, 0).ToArgb());
		}

		[Fact]
		public void ColorKeyMovesBlackAsideAndTurnsTheKeyBlackAndAlphaValueSetsEveryPixel()
		{
			Bitmap bitmap = new Bitmap(2, 1);
			bitmap.SetPixel(0, 0, Color.Black);
			bitmap.SetPixel(1, 0, Color.Magenta);
			Tile tile = new Tile(bitmap);
			tile.ColorKey = Color.Magenta;
			Assert.True(tile.UseColorKey);
			// The key is applied to the very bitmap the Tile was built from, because the local
			// bitmap shows the change.
			Assert.Equal(Color.FromArgb(0, 0, 8).ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(1, 0).ToArgb());

			Tile black = new Tile(new Bitmap(1, 1));
			black.ImageData.SetPixel(0, 0, Color.Black);
			black.ColorKey = Color.Black;
			Assert.True(black.UseColorKey);
			Assert.Equal(Color.Black.ToArgb(), black.ImageData.GetPixel(0, 0).ToArgb());

			tile.AlphaValue = 100;
			Assert.Equal(100, bitmap.GetPixel(0, 0).A);
			Assert.Equal(100, bitmap.GetPixel(1, 0).A);
		}

		[Fact]
		public void AddTilesRegistersTheSheetAndEachCellAndClippedTilesLandInTheWindow()
		{
			Tile sheet = new Tile("sheet", SheetFile(), 2, 3);
			using (Form form = new Form())
			{
				form.ClientSize = new Size(100, 80);
				form.Show();
				Graphics2D g = new Graphics2D(form);
				g.AddTiles(sheet);
				Hashtable tiles = Ui.Get<Hashtable>(g, "Tiles");
				// The count is the sheet plus one entry per cell, named sheet0101 to sheet0203
				// with the 1-based numbering of the indexer.
				Assert.Equal(7, tiles.Count);
				Assert.True(tiles.ContainsKey("sheet") && tiles.ContainsKey("sheet0101") && tiles.ContainsKey("sheet0203"));

				for (int frame = 0; frame < 5; frame++)
				{
					g.Clear(Color.White);
					g.DrawTile(-25, -15, sheet, true);	// shows the sheet from (25, 15)
					g.DrawTile(90, 70, sheet, true);	// shows the sheet up to (10, 10)
					g.ReDraw();
					Application.DoEvents();
				}
				// Screen (0, 0) to (4, 4) shows sheet pixels (25, 15) to (29, 19); at x = 5 the
				// 30-pixel-wide sheet has ended.
				Assert.Equal(Color.FromArgb(80, 120, 0).ToArgb(), Ui.OnScreen(form, new Point(0, 0)).ToArgb());
				Assert.Equal(Color.FromArgb(80, 120, 0).ToArgb(), Ui.OnScreen(form, new Point(4, 4)).ToArgb());
				Assert.Equal(Color.White.ToArgb(), Ui.OnScreen(form, new Point(5, 5)).ToArgb());
				// The second draw starts at (90, 70), so screen (99, 79) is sheet pixel (9, 9),
				// colour (40, 40, 0), and x = 89 lies left of it.
				Assert.Equal(Color.FromArgb(40, 40, 0).ToArgb(), Ui.OnScreen(form, new Point(99, 79)).ToArgb());
				Assert.Equal(Color.White.ToArgb(), Ui.OnScreen(form, new Point(89, 79)).ToArgb());


				// a map of the screen's size gives one view, one two cells wider three
				Tile map = new Tile(new Bitmap(g.ScreenWidth + 20, g.ScreenHeight)) { Name = "map", TileWidth = 10, TileHeight = 10 };
				g.AddMapTile(map);
				Assert.Equal(10, tiles.Count);
				Assert.True(tiles.ContainsKey("map0101") && tiles.ContainsKey("map0103"));
				g.AddMapTile(new Tile(new Bitmap(g.ScreenWidth, g.ScreenHeight)) { Name = "screen" });
				Assert.True(tiles.ContainsKey("screen0101"));
			}
		}

		static void Xdotool(string arguments)
		{
			// Waits for xdotool to exit, so the key is sent before the next assertion reads the
			// state.
			using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
				process.WaitForExit();
		}

		[Fact]
		public void KeyboardStateReadsAKeyDownWhileItIsHeld()
		{
			using (Form form = new Form())
			{
				KeyState keys = new KeyboardInput(form).KeyboardState;
				Assert.False(keys[Keys.A]);
				Xdotool("keydown a");
				try
				{
					Assert.True(keys[Keys.A]);
					Assert.False(keys[Keys.B]);
				}
				finally
				{
					Xdotool("keyup a");
				}
				Assert.False(keys[Keys.A]);
			}
		}

		[Fact]
		public void SoundsOpenTheirFilesAndTheGamePlayerLoadsAllOfThem()
		{
			using (Form form = new Form())
			{
				Environment.CurrentDirectory = Ui.ProgramFolder;
				// Clears SoundEffect's private static playing field by reflection, so the Stop
				// below starts with nothing playing.
				typeof(SoundEffect).GetField("playing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
				SoundEffect.Stop();	// nothing played yet: nothing to stop
				SoundPlayer.Player player = new SoundPlayer.Player(form);
				player.InitSound();
				player.PlayBgSound();
				player.PlaySelectedSound();
				SoundEffect.Stop();

				Environment.CurrentDirectory = Ui.NewFolder();
				// In an empty folder the sound files are missing, so loading them throws an I/O
				// exception.
				Assert.ThrowsAny<IOException>(() => new SoundPlayer.Player(form).InitSound());
				Assert.Throws<FileNotFoundException>(() => new MidEffect("none.mid"));
			}
		}
	}
}
