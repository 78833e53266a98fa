/*
 * Draws a small map through Shower on a form the size of the scene, lets several frames reach the
 * screen, then reads back screen pixels and compares them with the skin's background and item
 * pictures.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ImageShower;
using Xunit;

namespace Tests
{
	public class ShowerTests
	{
		[Fact]
		public void AFrameShowsEachPlacedCellsPictureAtItsPlaceAndTheBackgroundElsewhere()
		{
			Environment.CurrentDirectory = Ui.ProgramFolder;
			using (Form form = new Form())
			{
				form.ClientSize = new Size(Common.SCENE_WIDTH, Common.SCENE_HEIGHT);
				form.Show();
				int[,] map = new int[Common.MAP_HEIGHT, Common.MAP_WIDTH];
				map[1, 1] = 1;
				map[1, 2] = 2;
				map[3, 5] = Common.GRAPH_KIND_COUNT;
				Shower shower = new Shower(form);
				shower.Map = map;
				// The draw handler paints the background first and then the items over it.
				shower.OnDrawEvent = delegate { shower.DrawBackGround(0, 3); shower.DrawItems(); };
				shower.InitImage();
				for (int frame = 0; frame < 10; frame++)
				{
					shower.ProcessNextFrame();
					Application.DoEvents();
					// Drawing needs the message loop and some time to reach the screen, so ten
					// frames run with DoEvents and a pause between them.
					System.Threading.Thread.Sleep(20);
				}

				using (Bitmap background = new Bitmap("skin/backGround.jpg"))
					for (int y = 0; y < Common.MAP_HEIGHT; y++)
						for (int x = 0; x < Common.MAP_WIDTH; x++)
						{
							// Cells step by the picture size less its border and start one border
							// in, so neighbouring pictures overlap by the border width.
							Point cell = new Point(x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH_BORDER,
								y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT_BORDER);
							Point centre = cell + new Size(Common.ITEM_WIDTH / 2, Common.ITEM_HEIGHT / 2);
							Color expected = background.GetPixel(centre.X, centre.Y);
							if (map[y, x] > 0)
							{
								// A map value v uses item{v-1}.gif, so value 1 shows item0 and
								// GRAPH_KIND_COUNT shows the last picture.
								using (Bitmap item = new Bitmap(string.Format("skin/item{0}.gif", map[y, x] - 1)))
									expected = item.GetPixel(Common.ITEM_WIDTH / 2, Common.ITEM_HEIGHT / 2);
								// the picture's corner colour is keyed out
								Point corner = cell + new Size(1, 1);
								Assert.Equal(background.GetPixel(corner.X, corner.Y).ToArgb(), Ui.OnScreen(form, corner).ToArgb());
							}
							Assert.Equal(expected.ToArgb(), Ui.OnScreen(form, centre).ToArgb());
						}
			}
		}
	}
}
