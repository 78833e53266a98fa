/*
 * Drives the real game window. PlayMain starts LineGame.Main with the program folder as working
 * directory, and a one-shot timer inside Main's frame loop runs a test body against the live form
 * and its Link, then closes the window. Mouse and key handlers are called by reflection, and
 * private fields are read back to check selection, help, the countdown, pass and reshuffle.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DirectX;
using Xunit;

namespace Tests
{
	public class GameWindowTests
	{
		static Point CellCentre(Common.Position p)
		{
			// Gives the centre of the rectangle that LineGame.CellRectangle returns for p.
			return new Point(p.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH_BORDER + Common.ITEM_WIDTH / 2,
				p.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT_BORDER + Common.ITEM_HEIGHT / 2);
		}

		static void Click(LineGame game, Common.Position p)
		{
			Point at = CellCentre(p);
			Ui.Call(game, "LineGame_MouseDown", game, new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
		}

		/// <summary>Main runs; a timer ticking inside its frame loop plays, then closes the window.</summary>
		static void PlayMain(Action<LineGame, Link> play)
		{
			Environment.CurrentDirectory = Ui.ProgramFolder;
			Exception failure = null;
			using (Timer timer = new Timer())
			{
				timer.Interval = 1500;
				timer.Tick += delegate
				{
					// Stopped first, so the body runs only once even if it takes longer than the
					// interval.
					timer.Stop();
					LineGame game = Application.OpenForms.OfType<LineGame>().Single();
					// A failure is kept and rethrown after Main returns, rather than thrown inside
					// the tick.
					try { play(game, Ui.Get<Link>(game, "link")); }
					catch (Exception e) { failure = e; }
					game.Close();
				};
				timer.Start();
				Ui.Call(typeof(LineGame), "Main");
			}
			if (failure != null)
				throw new Exception("play failed", failure);
		}

		[Fact]
		public void TheGameShowsTheBoardAndTwoClicksLinkTwoTiles()
		{
			PlayMain((game, link) =>
			{
				Common.Position p1, p2;
				Assert.True(link.CanLinked(out p1, out p2));
				int kind = link.CurrentMap[p1.y, p1.x] - 1;
				using (Bitmap sheet = new Bitmap(Configuration.Config.Instance().ItemFile))
				{
					// The item sheet holds 11 tiles a row, so kind k is at column k % 11, row k /
					// 11; its centre pixel must appear on screen at the cell's centre.
					Color tile = sheet.GetPixel(kind % 11 * Common.ITEM_WIDTH + Common.ITEM_WIDTH / 2, kind / 11 * Common.ITEM_HEIGHT + Common.ITEM_HEIGHT / 2);
					Assert.Equal(tile.ToArgb(), Ui.OnScreen(game, CellCentre(p1)).ToArgb());
				}
				int before = link.itemAmount;

				Click(game, p1);
				Assert.NotEqual(Rectangle.Empty, Ui.Get<Rectangle>(game, "selectedRectangle"));
				Click(game, p2);

				Assert.Equal(0, link.CurrentMap[p1.y, p1.x]);
				Assert.Equal(0, link.CurrentMap[p2.y, p2.x]);
				Assert.Equal(before - 2, link.itemAmount);
				// A link sets drawLineTimes to 30 right away.
				Assert.Equal(30, Ui.Get<int>(game, "drawLineTimes"));
				Assert.Equal(Rectangle.Empty, Ui.Get<Rectangle>(game, "selectedRectangle"));
			});
		}
		[Fact]
		public void SelectionDeselectionOtherKindsAndHelp()
		{
			PlayMain((game, link) =>
			{
				Common.Position p1, p2;
				link.CanLinked(out p1, out p2);
				Rectangle cell1 = new Rectangle(CellCentre(p1) - new Size(Common.ITEM_WIDTH / 2, Common.ITEM_HEIGHT / 2),
					new Size(Common.ITEM_WIDTH, Common.ITEM_HEIGHT));
				Common.Position other = new Common.Position(1, 1);
				// Scans row 1 rightward from column 1 for a cell whose code differs from p1's.
				while (link.CurrentMap[other.y, other.x] == link.CurrentMap[p1.y, p1.x])
					other.x++;

				// (0, 0) holds no tile, so ChangeState returns at once and nothing is selected.
				Click(game, new Common.Position(0, 0));
				Assert.Equal(Rectangle.Empty, Ui.Get<Rectangle>(game, "selectedRectangle"));
				Click(game, p1);
				Assert.Equal(cell1, Ui.Get<Rectangle>(game, "selectedRectangle"));
				Click(game, p1);
				Assert.Equal(Rectangle.Empty, Ui.Get<Rectangle>(game, "selectedRectangle"));
				Click(game, p1);
				Click(game, other);
				// A tile of another kind cannot link, so ChangeState selects it instead and p1
				// stays on the board.
				Assert.Equal(other, Ui.Get<Common.Position>(game, "lastItem"));
				Assert.NotEqual(0, link.CurrentMap[p1.y, p1.x]);

				Ui.Call(game, "LineGame_KeyDown", game, new KeyEventArgs(Keys.H));
				Assert.True(Ui.Get<bool>(game, "isHelp"));
				// On the unchanged board CanLinked gives the same p1 as before.
				Assert.Equal(cell1, Ui.Get<Rectangle>(game, "helpSelectedRectangle1"));
				Assert.NotEqual(Rectangle.Empty, Ui.Get<Rectangle>(game, "helpSelectedRectangle2"));
				Ui.Set(game, "isHelp", false);
				// The key is still held: iskeydown is still set, so a second KeyDown is ignored
				// until KeyUp clears it.
				Ui.Call(game, "LineGame_KeyDown", game, new KeyEventArgs(Keys.H));
				Assert.False(Ui.Get<bool>(game, "isHelp"));
				Ui.Call(game, "LineGame_KeyUp", game, new KeyEventArgs(Keys.H));
				Ui.Call(game, "LineGame_KeyDown", game, new KeyEventArgs(Keys.H));
				Assert.True(Ui.Get<bool>(game, "isHelp"));
				Click(game, other);
				Assert.False(Ui.Get<bool>(game, "isHelp"));
			});
		}
		[Fact]
		public void TheCountdownStopsAt329AndAResizeIsUndone()
		{
			PlayMain((game, link) =>
			{
				Ui.Set(game, "overTime", 328);
				Ui.Call(game, "TimerEventProcessor", new object[] { null });
				Ui.Call(game, "TimerEventProcessor", new object[] { null });
				// Two ticks from 328 reach only 329, so the countdown stops there.
				Assert.Equal(329, Ui.Get<int>(game, "overTime"));

				game.ClientSize = new Size(300, 200);
				// The window puts its client size back to the scene's size.
				Assert.Equal(new Size(Common.SCENE_WIDTH, Common.SCENE_HEIGHT), game.ClientSize);
			});
		}

		[Fact]
		public void PassStartsANewRoundFromTheMapFileAndDeadReshuffles()
		{
			PlayMain((game, link) =>
			{
				Common.Position p1, p2;
				link.CanLinked(out p1, out p2);
				Click(game, p1);
				Click(game, p2);
				Ui.Set(game, "overTime", 329);
				Ui.Call(game, "TimerEventProcessor", new object[] { null });	// the countdown ends and stops
				Assert.Equal(1, Ui.CloseDialogs(() => Ui.Call(game, "link_Passed", link, EventArgs.Empty)));
				// The new round restarts the countdown near 0, and 1.6 seconds later it has moved
				// on by one or two.
				Assert.InRange(Ui.Get<int>(game, "overTime"), 0, 1);
				System.Threading.Thread.Sleep(1600);
				Assert.InRange(Ui.Get<int>(game, "overTime"), 1, 2);	// and runs again in the new round
				// itemAmount matches the occupied cells of the new board, which is 98 for the
				// shipped map.
				Assert.Equal(Common.MAP_HEIGHT * Common.MAP_WIDTH - link.CurrentMap.Cast<int>().Count(c => c == 0), link.itemAmount);
				Assert.Equal(98, link.itemAmount);

				int[,] before = (int[,])link.CurrentMap.Clone();
				Assert.Equal(1, Ui.CloseDialogs(() => Ui.Call(game, "link_Deaded", link, EventArgs.Empty)));
				Assert.Equal(98, link.itemAmount);
				// A dead end reshuffles the board: the same codes appear in another arrangement,
				// and no tile is lost.
				Assert.NotEqual(before.Cast<int>(), link.CurrentMap.Cast<int>());
				Assert.Equal(before.Cast<int>().OrderBy(c => c), link.CurrentMap.Cast<int>().OrderBy(c => c));
			});
		}
	}
}
