/*
 * Checks the Configuration library on real files: the shared GameConfig from the program's config,
 * a save-and-load round trip through ConfigHelper, binary storage of map collections by BinFile,
 * text writes by TxtFile, and the counting and ordering of MapCollection.
 */
using System.IO;
using System.Linq;
using Configuration;
using Xunit;

namespace Tests
{
	public class ConfigurationTests
	{
		[Fact]
		public void ConfigInstanceReadsTheShippedGameConfigOnce()
		{
			GameConfig config = Config.Instance();
			Assert.Equal(39, config.ItemWidth);
			Assert.Equal(43, config.ItemHeight);
			Assert.Equal("map.dat", config.MapFile);
			Assert.True(config.ShowFPS);
			// The second call gives the same object, so Instance keeps the first config it built.
			Assert.Same(config, Config.Instance());
		}

		[Fact]
		public void ConfigHelperSavesAndLoadsAndAMissingFileThrows()
		{
			string file = Path.Combine(Ui.NewFolder(), "Game.config");
			GameConfig config = new GameConfig();
			config.ItemCount = 7;
			config.ItemFile = "skin/items.gif";
			ConfigHelper.Save(file, config);
			GameConfig loaded = (GameConfig)ConfigHelper.Load(file, typeof(GameConfig));
			Assert.Equal(7, loaded.ItemCount);
			Assert.Equal("skin/items.gif", loaded.ItemFile);
			Assert.Throws<FileNotFoundException>(() => ConfigHelper.Load(file + ".none", typeof(GameConfig)));
		}

		[Fact]
		public void BinFileKeepsAMapCollectionAnEmptyFileIsNullAMissingOneThrows()
		{
			string folder = Ui.NewFolder();
			Map map = new Map();
			map.Name = "one";
			map.MapArray = new int[,] { { 0, 1 }, { 1, 0 } };
			map.EachItemAmount = new int[] { 1 };
			map.ItemAmount = 2;
			string file = Path.Combine(folder, "maps.dat");
			// The test class is not marked serializable, so the binary write fails with the
			// formatter's exception.
			Assert.Throws<System.Runtime.Serialization.SerializationException>(() => BinFile.Write(file, this));
			BinFile.Write(file, new MapCollection(new Map[] { map }));	// the failed write closed the file

			MapCollection read = (MapCollection)BinFile.Read(file);
			Assert.Equal(1, read.MapAmount);
			Assert.Equal("one", read[0].Name);
			Assert.Equal(1, read[0].MapArray[1, 0]);
			Assert.Equal(2, read[0].ItemAmount);

			File.WriteAllText(Path.Combine(folder, "empty.dat"), "");
			// An empty file reads as null rather than throwing; only a missing file throws.
			Assert.Null(BinFile.Read(Path.Combine(folder, "empty.dat")));
			Assert.Throws<FileNotFoundException>(() => BinFile.Read(Path.Combine(folder, "none.dat")));
		}

		[Fact]
		public void TxtFileWritesReplacesAndAppends()
		{
			string file = Path.Combine(Ui.NewFolder(), "a.txt");
			TxtFile.Write(file, "old");
			TxtFile.Write(file, "first");
			TxtFile.Append(file, "second");
			// The second Write replaced "old" entirely, and Append added to the end with no
			// separator; a single line break closes the text.
			Assert.Equal("firstsecond" + System.Environment.NewLine, TxtFile.Read(file));
		}

		[Fact]
		public void MapCollectionCountsAddsRangesRemovesAndEnumerates()
		{
			Map a = new Map(), b = new Map(), c = new Map();
			MapCollection maps = new MapCollection();
			maps.Add(a);
			maps.AddRange(new Map[] { b, c });
			Assert.Equal(3, maps.MapAmount);
			maps.Remove(b);
			Assert.Equal(2, maps.MapAmount);
			MapCollection copy = new MapCollection();
			copy.AddRange(maps);
			Assert.Equal(2, copy.MapAmount);
			// Remove keeps the rest in order, and AddRange takes another collection as well as an
			// array.
			Assert.Equal(new[] { a, c }, copy.Cast<Map>().ToArray());
			foreach (Map m in copy)
				Assert.NotNull(m);
		}
	}
}
