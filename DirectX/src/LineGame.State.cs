using Configuration;

namespace DirectX
{
	/// <summary>
	/// The game form's constructor and its select, link and help handling.
	/// </summary>
	public partial class LineGame
	{
		public LineGame()
		{
			InitializeComponent();

			backGroundFileName = "skin/backGround.jpg";
			itemsFileName = Config.Instance().ItemFile;
			timeFullFileName = "skin/timeFull.gif";
			timeEmptyFileName = "skin/timeEmpty.gif";
			selectedFileName = "skin/Selected.gif";
			vElecLineFileName = "skin/vElecLine.gif";
			hElecLineFileName = "skin/hElecLine.gif";
		}

		/// <summary>
		/// Where DrawItems draws the cell p.
		/// </summary>
		private System.Drawing.Rectangle CellRectangle(Common.Position p)
		{
			return new System.Drawing.Rectangle(p.x * (Common.ITEM_WIDTH - Common.ITEM_WIDTH_BORDER) + Common.ITEM_WIDTH_BORDER,
				p.y * (Common.ITEM_HEIGHT - Common.ITEM_HEIGHT_BORDER) + Common.ITEM_HEIGHT_BORDER,
				Common.ITEM_WIDTH,Common.ITEM_HEIGHT);
		}

		/// <summary>
		/// An empty cell does nothing; a first tile is selected; the selected tile again is
		/// deselected; another tile is linked with the selected one, or selected instead.
		/// </summary>
		private void ChangeState(Common.Position p)
		{
			if(map[p.y,p.x] == 0)
				return;

			if(selectedRectangle == System.Drawing.Rectangle.Empty)
			{
				lastItem = p;
				selectedRectangle = CellRectangle(p);
			}
			else if(Common.EqualPosition(lastItem,p))
				selectedRectangle = System.Drawing.Rectangle.Empty;
			else if(link.IsLink(lastItem,p))
				selectedRectangle = System.Drawing.Rectangle.Empty;
			else
			{
				lastItem = p;
				selectedRectangle = CellRectangle(p);
			}
		}

		/// <summary>
		/// Help: a key press, once until the key is released, shows a pair that can be linked.
		/// </summary>
		private void LineGame_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(iskeydown)
				return;
			iskeydown = true;

			Common.Position h1,h2;
			if(link.CanLinked(out h1,out h2))
			{
				helpSelectedRectangle1 = CellRectangle(h1);
				helpSelectedRectangle2 = CellRectangle(h2);
				isHelp = true;
			}
		}
	}
}
