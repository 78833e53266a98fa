namespace DirectX
{
	/// <summary>
	/// How the tiles of each kind are laid on the board and taken off it.
	/// </summary>
	public partial class Link
	{
		/// <summary>
		/// Gives each placed cell (1 in the stored map) a kind, code kind + 1, so that kind i gets
		/// items[i] cells, and records each cell in that kind's stack.
		/// </summary>
		private void InitializeItems()
		{
			if(map == null)
				return;

			int itemArrayOrder = NextItemArrayOrder(-1);
			int placed = 0;
			for(int y = 0;y < Common.MAP_HEIGHT;y++)
			{
				for(int x = 0;x < Common.MAP_WIDTH;x++)
				{
					if(map[y,x] == 0)
						continue;
					if(placed == items[itemArrayOrder])
					{
						itemArrayOrder = NextItemArrayOrder(itemArrayOrder);
						placed = 0;
					}
					map[y,x] = itemArrayOrder + 1;
					AppendItemStack(itemArrayOrder,new Common.Position(x,y));
					placed++;
				}
			}
		}

		/// <summary>
		/// A board of pairs in every cell inside the empty outer ring, the kinds in turn.
		/// </summary>
		private void CreateMap()
		{
			map = new int[Common.MAP_HEIGHT,Common.MAP_WIDTH];
			int innerWidth = Common.MAP_WIDTH - 2;
			itemAmount = (Common.MAP_HEIGHT - 2) * innerWidth / 2 * 2;

			for(int i = 0;i < Common.GRAPH_KIND_COUNT;i++)
				items[i] = 0;
			for(int k = 0;k < itemAmount;k++)
			{
				map[k / innerWidth + 1,k % innerWidth + 1] = 1;
				items[k / 2 % Common.GRAPH_KIND_COUNT]++;
			}
			for(int i = 0;i < Common.GRAPH_KIND_COUNT;i++)
			{
				itemStack[i] = new Common.Position[items[i]];
				for(int m = 0;m < items[i];m++)
					itemStack[i][m] = new Common.Position(-1,-1);
			}
			InitializeItems();
		}

		/// <summary>
		/// Takes entry arrayIndex out of the stack of the tile with map code code (kind code - 1),
		/// keeping the rest contiguous.
		/// </summary>
		private void RemovePositionFromStack(int code,int arrayIndex)
		{
			int kind = code - 1;
			for(int i = arrayIndex;i < items[kind] - 1;i++)
				itemStack[kind][i] = itemStack[kind][i + 1];
			items[kind]--;
			itemStack[kind][items[kind]] = new Common.Position(-1,-1);
			itemAmount--;
		}
	}
}
