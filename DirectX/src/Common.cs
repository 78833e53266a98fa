/*
 * Holds board and scene dimensions, read once from the configuration when the class is first used,
 * plus a grid cell position type and a test for whether two positions name the same cell.
 */
using System;
using DirectX;
using Configuration;

namespace DirectX
{
	/// <summary>
	/// 公共部分。
	/// </summary>
	/// 
	public class Common
	{
		/// <summary>
		/// These values are read only once, during type initialization, so every later reader sees
		/// the same numbers.
		/// </summary>
		public static readonly int GRAPH_KIND_COUNT		= Config.Instance().ItemCount;
		public static readonly int ITEM_WIDTH			= Config.Instance().ItemWidth;
		public static readonly int ITEM_HEIGHT			= Config.Instance().ItemHeight;
		public static readonly int ITEM_WIDTH_BORDER	= Config.Instance().ItemWidthBorder;
		public static readonly int ITEM_HEIGHT_BORDER	= Config.Instance().ItemHeightBorder;
		public static readonly int MAP_HEIGHT			= Config.Instance().UprightItemCount;
		public static readonly int MAP_WIDTH			= Config.Instance().HorizontalItemCount;
		public static readonly int SCENE_WIDTH			= Config.Instance().SceneWidth;
		public static readonly int SCENE_HEIGHT			= Config.Instance().SceneHeight;
		public static readonly string MAPFILE			= Config.Instance().MapFile;

		public Common()
		{

		}

        public static bool EqualPosition(Position p1, Position p2)
		{
			// With integer coordinates the summed distance is below 1 only when it is 0, so this
			// is true only for the identical cell.
			if((Math.Abs(p1.x - p2.x) + Math.Abs(p1.y - p2.y)) < 1)
				return true;
			else
				return false;
		}

		public struct	Position
		{
			public	int	x,y;
			public Position(int px, int py)
			{
				this.x = px;
				this.y = py;
			}
		}
	}
}
