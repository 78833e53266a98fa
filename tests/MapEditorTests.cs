/*
 * Drives the map editor form by calling its private handlers and reading its private fields
 * through reflection, then checks the maps it holds, the pictures on its grid, the files it writes
 * and a file read back by the game's loader. Each test starts from NewEditor, places tiles with
 * Click, and answers or dismisses the windows an action opens through Ui.CloseDialogs. The count
 * of windows that call returns shows whether a message box appeared. SavedEditor builds the shared
 * case: four tiles in two kinds, saved under a given name and file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Configuration;
using Xunit;
using Editor = MapEditor.MapEditor;
using EditorCommon = MapEditor.Common;

namespace Tests
{
	/// <summary>The map editor through its own form and handlers, and its maps in the game.</summary>
	public class MapEditorTests
	{
		static Editor NewEditor()
		{
			// Set before the editor is built, so that anything it loads by relative path comes
			// from the folder holding the game's files.
			Environment.CurrentDirectory = Ui.ProgramFolder;
			Editor editor = new Editor();
			editor.Show();
			Ui.Call(editor, "NewFile");
			return editor;
		}

		static MapCollection Maps(Editor editor) { return Ui.Get<MapCollection>(editor, "mapCollection"); }
		static int Current(Editor editor) { return Ui.Get<int>(editor, "currentMapId"); }
		static TextBox Box(Editor editor, string name) { return Ui.Get<TextBox>(editor, name); }

		static PictureBox Cell(Editor editor, int x, int y)
		{
			// Cell names put the row before the column, two digits each: Cell(editor, 5, 3) looks
			// up "PictureBox0305".
			return (PictureBox)Ui.Get<Panel>(editor, "panelMainGround").Controls[string.Format("PictureBox{0:00}{1:00}", y, x)];
		}

		static void Click(Editor editor, int x, int y, MouseButtons button = MouseButtons.Left)
		{
			// The handler is given the cell as sender, and the button decides the outcome: left
			// places a tile, the others clear it.
			Ui.Call(editor, "pictureBox_MouseDown", Cell(editor, x, y), new MouseEventArgs(button, 1, 1, 1, 0));
		}

		static void Enter(Editor editor, string number)
		{
			Box(editor, "tbxCurrentMap").Text = number;
			Ui.Call(editor, "tbxCurrentMap_KeyDown", editor, new KeyEventArgs(Keys.Enter));
		}

		/// <summary>Fills SelectItem's boxes with counts (kind 1 first) and presses its button.</summary>
		static void Assign(Form dialog, params string[] counts)
		{
			// Boxes are named TextBox00, TextBox01 and so on, so counts[0] fills kind 1; boxes
			// beyond counts keep their text.
			for (int i = 0; i < counts.Length; i++)
				dialog.Controls["TextBox" + i.ToString("00")].Text = counts[i];
			Ui.Find<Button>(dialog).PerformClick();
		}

		/// <summary>New, four tiles, two kinds assigned through the editor's SelectItem, the name, and a file name.</summary>
		static Editor SavedEditor(string file, string name)
		{
			Editor editor = NewEditor();
			// Tiles land at [1,1], [1,2], [3,5] and [7,1] as [row, column], which are the cells
			// the game test checks.
			Click(editor, 1, 1); Click(editor, 2, 1); Click(editor, 5, 3); Click(editor, 1, 7);
			// With four tiles, counts 1 and 1 are accepted, so each count covers a pair of tiles;
			// exactly one window, SelectItem, must appear.
			Assert.Equal(1, Ui.CloseDialogs(() => Ui.Call(editor, "btnSelectItem_Click", editor, EventArgs.Empty), d => Assign(d, "1", "1")));
			Box(editor, "tbxMapName").Text = name;
			Ui.Set(editor, "saveFileName", file);
			Ui.Call(editor, "SaveFile");
			return editor;
		}

		static int Open(Editor editor, string file)
		{
			return Ui.CloseDialogs(() => Ui.Call(editor, "OpenFile"), dialog =>
			{
				// Other windows, such as the error message after a bad file, are left to the
				// timer, which still counts them, so a failed open returns 2.
				if (dialog.Text != "Open") return;
				dialog.Controls.OfType<ComboBox>().ElementAt(1).Text = file;	// Mono's file name box
				Ui.Find<Button>(dialog, "Open").PerformClick();
			});
		}

		[Fact]
		public void NewThenLeftClicksPlaceAndOtherClicksClearTiles()
		{
			using (Editor editor = NewEditor())
			{
				Assert.Equal(EditorCommon.MAP_HEIGHT * EditorCommon.MAP_WIDTH, Ui.Get<Panel>(editor, "panelMainGround").Controls.Count);
				Click(editor, 2, 1);
				// A second left click on a placed cell changes nothing, so three clicks on two
				// cells give ItemAmount 2, and map is indexed [row, column].
				Click(editor, 2, 1);
				Click(editor, 3, 1);
				Assert.Equal(1, Ui.Get<int[,]>(editor, "map")[1, 2]);
				Assert.Equal(2, Maps(editor)[0].ItemAmount);
				Assert.NotNull(Cell(editor, 2, 1).Image);
				Click(editor, 2, 1, MouseButtons.Right);
				// Likewise, a second right click on the now empty cell does not lower ItemAmount
				// below the one tile left.
				Click(editor, 2, 1, MouseButtons.Right);
				Assert.Equal(0, Maps(editor)[0].MapArray[1, 2]);
				Assert.Equal(1, Maps(editor)[0].ItemAmount);
				Assert.Null(Cell(editor, 2, 1).Image);

				Assert.Equal(1, Ui.CloseDialogs(() => Ui.Call(editor, "Exit")));	// unsaved changes: not saved
				Assert.True(editor.IsDisposed);
			}
		}

		[Fact]
		public void KindsAreAssignedOnlyToAnEvenPositiveTileCount()
		{
			using (Editor editor = NewEditor())
			{
				// With no tiles, and then with one, the button shows a message instead of
				// SelectItem; two tiles, an even count, open it.
				Assert.Equal(1, Ui.CloseDialogs(() => Ui.Call(editor, "btnSelectItem_Click", editor, EventArgs.Empty), d => Assert.IsNotType<MapEditor.SelectItem>(d)));
				Click(editor, 1, 1);
				Assert.Equal(1, Ui.CloseDialogs(() => Ui.Call(editor, "btnSelectItem_Click", editor, EventArgs.Empty), d => Assert.IsNotType<MapEditor.SelectItem>(d)));
				Click(editor, 2, 1);
				Assert.Equal(1, Ui.CloseDialogs(() => Ui.Call(editor, "btnSelectItem_Click", editor, EventArgs.Empty), d => Assign(d, "1")));
				Assert.Equal(1, Maps(editor)[0].EachItemAmount[0]);
				Assert.True(editor.Enabled);
				// Forcing the flag to true shows that closing SelectItem without pressing its
				// button leaves isModified as it was.
				Ui.Set(editor, "isModified", true);
				Assert.Equal(1, Ui.CloseDialogs(() => Ui.Call(editor, "btnSelectItem_Click", editor, EventArgs.Empty)));	// closed unchanged
				Assert.True(Ui.Get<bool>(editor, "isModified"));
			}
		}

		[Fact]
		public void SelectItemRefusesANonNumberAndCountsThatDoNotAddUp()
		{
			Environment.CurrentDirectory = Ui.ProgramFolder;
			Map map = new Map();
			map.ItemAmount = 4;
			using (MapEditor.SelectItem dialog = new MapEditor.SelectItem(map))
			{
				dialog.Show();
				Assert.Equal(EditorCommon.GRAPH_KIND_COUNT, dialog.Controls.OfType<PictureBox>().Count());
				// With four tiles, a non-number and 1 + 2 = 3 pairs each bring one message and
				// leave the dialog open; 1 + 1 = 2 pairs closes it with no message.
				Assert.Equal(1, Ui.CloseDialogs(() => Assign(dialog, "1", "x")));
				Assert.False(dialog.IsDisposed);
				Assert.Equal(1, Ui.CloseDialogs(() => Assign(dialog, "1", "2")));
				Assert.False(dialog.IsDisposed);
				Assert.Equal(0, Ui.CloseDialogs(() => Assign(dialog, "1", "1")));
				Assert.True(dialog.IsDisposed);
				Assert.Equal(new[] { 1, 1 }, map.EachItemAmount.Take(2));
				Assert.True(dialog.IsModified);
			}
		}

		[Fact]
		public void SaveWritesTheFileAndOpenReadsItBack()
		{
			string file = Path.Combine(Ui.NewFolder(), "maps.dat");
			using (Editor editor = NewEditor())
			{
				Ui.Set(editor, "saveFileName", file);
				Assert.Equal(1, Ui.CloseDialogs(() => Ui.Call(editor, "SaveFile")));
				Assert.False(File.Exists(file));
			}
			using (SavedEditor(file, "first")) { }
			MapCollection saved = (MapCollection)BinFile.Read(file);
			Assert.Equal("first", saved[0].Name);
			Assert.Equal(4, saved[0].ItemAmount);

			using (Editor editor = NewEditor())
			{
				Open(editor, file);
				Assert.Equal("first", Box(editor, "tbxMapName").Text);
				Assert.False(Ui.Get<bool>(editor, "isModified"));
				Assert.NotNull(Cell(editor, 5, 3).Image);
				Assert.Null(Cell(editor, 6, 3).Image);

				File.WriteAllText(file, "");
				// An empty file and text that is not a saved collection both fail; the 2 is the
				// file dialog plus one error message.
				Assert.Equal(2, Open(editor, file));
				File.WriteAllText(file, "not a map file");
				Assert.Equal(2, Open(editor, file));
				Assert.Equal("first", Maps(editor)[0].Name);	// the maps on screen stay
				Click(editor, 6, 3);
				Assert.Equal(5, Maps(editor)[0].ItemAmount);
			}
		}

		[Fact]
		public void AddDeleteAndSwitchMapsKeepGridNameAndScreenTogether()
		{
			string file = Path.Combine(Ui.NewFolder(), "maps.dat");
			using (Editor editor = SavedEditor(file, "first"))
			{
				Ui.Call(editor, "AddMap");
				Box(editor, "tbxMapName").Text = "second";
				// The typed map number counts from one while currentMapId counts from zero, so
				// entering 1 shows the map at index 0.
				Assert.Equal(1, Current(editor));
				Assert.Equal(1, Ui.CloseDialogs(() => Enter(editor, "1")));	// unsaved changes: not saved
				Assert.Equal("first", Box(editor, "tbxMapName").Text);
				Assert.True(Ui.Get<bool>(editor, "isModified"));
				// 0, a non-number, a lone minus and -2 each bring one message; -2 passes IsNumber,
				// so it is refused for its value, and map 0 stays current.
				Assert.Equal(1, Ui.CloseDialogs(() => Enter(editor, "0")));
				Assert.Equal(1, Ui.CloseDialogs(() => Enter(editor, "x")));
				Assert.Equal(1, Ui.CloseDialogs(() => Enter(editor, "-")));
				Assert.Equal(1, Ui.CloseDialogs(() => Enter(editor, "-2")));
				Assert.True(EditorCommon.IsNumber("-2"));
				Assert.Equal(0, Current(editor));

				// Add while the first of two maps is on screen: the new, third map is shown and edited
				PictureBox shown = Cell(editor, 1, 1);
				Ui.Call(editor, "AddMap");
				// AddMap rebuilds the grid, disposing the old picture boxes, and appends the new
				// map at index 2 even though map 0 was on screen.
				Assert.True(shown.IsDisposed);
				Assert.Equal(3, Maps(editor).Count);
				Assert.Equal(2, Current(editor));
				Assert.Equal("", Box(editor, "tbxMapName").Text);
				Click(editor, 4, 4);
				Assert.Equal(1, Maps(editor)[2].MapArray[4, 4]);
				Assert.Equal(1, Maps(editor)[2].ItemAmount);
				Assert.Equal(4, Maps(editor)[0].ItemAmount);

				// Delete: the first map is shown and edited
				Ui.Call(editor, "DeleteMap");
				Assert.Equal(2, Maps(editor).Count);
				Assert.Equal("first", Box(editor, "tbxMapName").Text);
				Click(editor, 6, 6);
				Assert.Equal(1, Maps(editor)[0].MapArray[6, 6]);
				Assert.Equal(5, Maps(editor)[0].ItemAmount);
				Assert.NotNull(Cell(editor, 6, 6).Image);
			}
		}

		[Fact]
		public void TheGamePlaysAFileTheEditorSaved()
		{
			string folder = Ui.NewFolder();
			using (SavedEditor(Path.Combine(folder, DirectX.Common.MAPFILE), "first")) { }
			Environment.CurrentDirectory = folder;
			DirectX.Link link = new DirectX.Link();
			Ui.Call(link, "GetMap");
			int[,] board = link.CurrentMap;
			// Kinds follow the order of placement: the first two tiles get kind 1 and the next two
			// kind 2, matching counts 1 and 1.
			Assert.Equal(new[] { 1, 1, 2, 2 }, new[] { board[1, 1], board[1, 2], board[3, 5], board[7, 1] });
			Assert.Equal(4, board.Cast<int>().Count(c => c != 0));
			Assert.Equal(4, link.itemAmount);
		}
	}
}
