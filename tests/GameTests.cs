/*
 * Checks Link, the game's rules, by building boards directly in its private fields or loading map
 * files, then asserting what linking, passing, dead ends and help do. After each change,
 * AssertConsistent checks that the board, the per-kind stacks and the counts agree.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Configuration;
using DirectX;
using Xunit;

namespace Tests
{
	/// <summary>The game's rules (Link) on the shipped Game.config, and the game window.</summary>
	public class GameTests
	{
		static Common.Position P(int x, int y) { return new Common.Position(x, y); }

		/// <summary>A Link holding the board drawn in rows: '.' empty, a digit the tile's map code.</summary>
		static Link Board(params string[] rows)
		{
			Link link = new Link();
			int[,] map = new int[Common.MAP_HEIGHT, Common.MAP_WIDTH];
			Common.Position[][] stack = new Common.Position[Common.GRAPH_KIND_COUNT][];
			int[] items = new int[Common.GRAPH_KIND_COUNT];
			// A digit d marks map code d, which is kind d - 1, so kind k collects the cells
			// written as '1' + k, in reading order.
			for (int kind = 0; kind < Common.GRAPH_KIND_COUNT; kind++)
				stack[kind] = Enumerable.Range(0, rows.Length).SelectMany(y => Enumerable.Range(0, rows[y].Length)
					.Where(x => rows[y][x] == (char)('1' + kind)).Select(x => P(x, y))).ToArray();
			for (int y = 0; y < rows.Length; y++)
				for (int x = 0; x < rows[y].Length; x++)
					map[y, x] = rows[y][x] == '.' ? 0 : rows[y][x] - '0';
			// Private fields are set by reflection; each stack is exactly as long as its count,
			// with no (-1, -1) filler entries.
			Ui.Set(link, "map", map);
			Ui.Set(link, "itemStack", stack);
			Ui.Set(link, "items", stack.Select(s => s.Length).ToArray());
			link.itemAmount = stack.Sum(s => s.Length);
			return link;
		}

		/// <summary>Each kind's cells on the board are the cells its stack holds, and itemAmount counts them.</summary>
		static void AssertConsistent(Link link)
		{
			int[,] map = link.CurrentMap;
			int[] items = Ui.Get<int[]>(link, "items");
			Common.Position[][] stack = Ui.Get<Common.Position[][]>(link, "itemStack");
			for (int kind = 0; kind < Common.GRAPH_KIND_COUNT; kind++)
			{
				// Only the first items[kind] entries of a stack count. The sort key y * 100 + x
				// orders both sides the same way, in reading order, on any board under 100 columns
				// wide.
				var onBoard = Enumerable.Range(0, Common.MAP_HEIGHT).SelectMany(y => Enumerable.Range(0, Common.MAP_WIDTH)
					.Where(x => map[y, x] == kind + 1).Select(x => P(x, y)));
				Assert.Equal(onBoard.OrderBy(p => p.y * 100 + p.x), stack[kind].Take(items[kind]).OrderBy(p => p.y * 100 + p.x));
			}
			Assert.Equal(items.Sum(), link.itemAmount);
		}

		static bool IsLink(Link link, Common.Position p1, Common.Position p2)
		{
			bool linked = false;
			// Linking may open a message box, so the call runs inside Ui.CloseDialogs, which
			// closes any that appear.
			Ui.CloseDialogs(() => linked = link.IsLink(p1, p2));
			return linked;
		}

		[Fact]
		public void LoadingAndShufflingTheShippedMapKeepEachKindsCount()
		{
			Environment.CurrentDirectory = Ui.ProgramFolder;
			Map stored = ((MapCollection)BinFile.Read(Common.MAPFILE))[0];
			Link link = new Link();
			link.InitializeMap();

			AssertConsistent(link);
			Assert.Equal(stored.ItemAmount, link.itemAmount);
			// EachItemAmount counts pairs, so each kind fills twice that many cells.
			for (int kind = 0; kind < Common.GRAPH_KIND_COUNT; kind++)
				Assert.Equal(stored.EachItemAmount[kind] * 2, link.CurrentMap.Cast<int>().Count(c => c == kind + 1));
			for (int y = 0; y < Common.MAP_HEIGHT; y++)
				for (int x = 0; x < Common.MAP_WIDTH; x++)
					Assert.Equal(stored.MapArray[y, x] != 0, link.CurrentMap[y, x] != 0);
		}

		[Fact]
		public void StoredMapCellsGetTheirKindsInReadingOrder()
		{
			string folder = Ui.NewFolder();
			Map map = new Map();
			map.MapArray = new int[Common.MAP_HEIGHT, Common.MAP_WIDTH];
			// Sets four cells, in reading order (1, 1), (5, 1), (3, 2) and (2, 4) as (x, y), with
			// one pair of kind 0 and one of kind 2. The first two get code 1 and the last two code
			// 3; kind 1 is skipped because it has no pairs.
			map.MapArray[1, 1] = map.MapArray[1, 5] = map.MapArray[2, 3] = map.MapArray[4, 2] = 1;
			map.EachItemAmount = new int[Common.GRAPH_KIND_COUNT];
			map.EachItemAmount[0] = map.EachItemAmount[2] = 1;
			map.ItemAmount = 4;
			BinFile.Write(Path.Combine(folder, Common.MAPFILE), new MapCollection(new[] { map }));
			Link link = new Link();
			Ui.Call(link, "GetMap");

			Assert.Equal(1, link.CurrentMap[1, 1]);
			Assert.Equal(1, link.CurrentMap[1, 5]);
			Assert.Equal(3, link.CurrentMap[2, 3]);
			Assert.Equal(3, link.CurrentMap[4, 2]);
			AssertConsistent(link);
		}

		[Fact]
		public void AMapWithNoGridIsMadeByCreateMap()
		{
			string folder = Ui.NewFolder();
			Map map = new Map();
			map.EachItemAmount = new int[Common.GRAPH_KIND_COUNT];
			BinFile.Write(Path.Combine(folder, Common.MAPFILE), new MapCollection(new[] { map }));
			Link link = new Link();
			link.InitializeMap();

			int[,] board = link.CurrentMap;
			// CreateMap fills the whole inner board, (MAP_HEIGHT - 2) * (MAP_WIDTH - 2) cells,
			// when that number is even, since its halving and doubling keeps only whole pairs.
			Assert.Equal((Common.MAP_HEIGHT - 2) * (Common.MAP_WIDTH - 2), link.itemAmount);
			for (int y = 0; y < Common.MAP_HEIGHT; y++)
				for (int x = 0; x < Common.MAP_WIDTH; x++)
				{
					bool ring = y == 0 || x == 0 || y == Common.MAP_HEIGHT - 1 || x == Common.MAP_WIDTH - 1;
					Assert.Equal(ring, board[y, x] == 0);
				}
			// CreateMap gives cells their kinds in pairs (k / 2), so every kind's count ends even.
			for (int kind = 1; kind <= Common.GRAPH_KIND_COUNT; kind++)
				Assert.Equal(0, board.Cast<int>().Count(c => c == kind) % 2);
			AssertConsistent(link);
		}

		[Fact]
		public void TilesOfOneKindLinkInAStraightLineWithOneTurnOrWithTwo()
		{
			Environment.CurrentDirectory = Ui.NewFolder();
			// Both tiles are on the same row with nothing between: a straight line.
			Assert.True(IsLink(Board("", ".1..1"), P(1, 1), P(4, 1)));
			// The corner (3, 1) is empty, so one turn is enough.
			Assert.True(IsLink(Board("", ".1", "", "...1"), P(1, 1), P(3, 3)));
			// the corners of both one-turn paths are taken: the path goes round through row 2
			Assert.True(IsLink(Board("", ".112", "", ".2.33"), P(3, 1), P(1, 3)));
		}

		[Fact]
		public void BlockedTilesAndTilesOfDifferentKindsDoNotLink()
		{
			Environment.CurrentDirectory = Ui.NewFolder();
			Link link = Board("", ".112", ".2222", ".2.33");
			// Row 2 is now full, and every path with at most two turns meets a tile.
			Assert.False(IsLink(link, P(3, 1), P(1, 3)));
			Assert.False(IsLink(link, P(2, 1), P(3, 1)));
			Assert.False(IsLink(link, P(1, 2), P(1, 2)));	// a tile with itself
			// No link happened, and all ten tiles are still there (3 + 4 + 3).
			Assert.Equal(10, link.itemAmount);
			AssertConsistent(link);
		}

		[Fact]
		public void ALinkRemovesBothTilesFromBoardAndStackAndLowersItemAmount()
		{
			Environment.CurrentDirectory = Ui.NewFolder();
			Link link = Board("", ".112", "..22", ".2.33");
			LinkEventArgs linked = null;
			link.Linked += (s, e) => linked = e;
			Assert.True(IsLink(link, P(3, 1), P(3, 2)));

			Assert.Equal(0, link.CurrentMap[1, 3]);
			Assert.Equal(0, link.CurrentMap[2, 3]);
			// Eight tiles less the linked pair.
			Assert.Equal(6, link.itemAmount);
			// The event's P1 lies on the first tile's row and P4 on the second's.
			Assert.Equal(1, linked.P1.y);
			Assert.Equal(2, linked.P4.y);
			AssertConsistent(link);
		}

		[Fact]
		public void TheLastPairRaisesPass()
		{
			Environment.CurrentDirectory = Ui.NewFolder();
			Link link = Board("", ".1..1");
			int passed = 0, dead = 0;
			link.Pass += (s, e) => passed++;
			link.Dead += (s, e) => dead++;
			Assert.Equal(1, Ui.CloseDialogs(() => link.IsLink(P(1, 1), P(4, 1))));
			Assert.Equal(1, passed);
			Assert.Equal(0, dead);
			Assert.Equal(0, link.itemAmount);
		}

		[Fact]
		public void ABoardWithNoPairLeftRaisesDeadAndCanLinkedFindsNone()
		{
			Environment.CurrentDirectory = Ui.NewFolder();
			// After the 1s go, the 2s and 3s cross diagonally, each pair sitting on the other's
			// one-turn corners, so no pair is left.
			Link link = Board("", ".1.1", "", ".23", ".32");
			int dead = 0;
			link.Dead += (s, e) => dead++;
			Common.Position p1, p2;
			Assert.True(link.CanLinked(out p1, out p2));
			Assert.Equal(1, Ui.CloseDialogs(() => link.IsLink(p1, p2)));
			Assert.Equal(1, dead);
			Assert.True(link.IsDead());
			Assert.False(link.CanLinked(out p1, out p2));
			// With no pair left, CanLinked gives positions with x = -1.
			Assert.Equal(-1, p1.x);
		}

		[Fact]
		public void CanLinkedFindsAPairThatLinks()
		{
			Environment.CurrentDirectory = Ui.NewFolder();
			Link link = Board("", ".2.1", "", ".1.3", "...2", ".3");
			Common.Position p1, p2;
			Assert.True(link.CanLinked(out p1, out p2));
			// The pair found is of one kind and really links.
			Assert.Equal(link.CurrentMap[p1.y, p1.x], link.CurrentMap[p2.y, p2.x]);
			Assert.False(link.IsDead());
			Assert.True(IsLink(link, p1, p2));
		}
	}
}
