/*
 * Holds the game's layout constants and a grid position type. Each constant is read once from the
 * Config singleton when the class is first used. Other classes use them to size arrays and turn
 * grid cells into pixel positions.
 */
namespace ImageShower
{
	using System;
	using Configuration;

	/// <summary>
	/// 记录相关数据
	/// </summary>
	public class Common
	{
		public Common()
		{
		}

		// 记录位置的结构
		public struct Position
		{
			public int x;
			public int y;
			public Position(int px, int py)	
			{
				x=px;y=py;
			}
		}

		// 判断两个位置是否重合
		public static bool EqualPosition(Position p1, Position p2) {
			// Both coordinates are integers, so a Manhattan distance below 1 means both
			// differences are zero, making this an exact equality test; for example, (3,4) against
			// (3,5) gives 1 and is not equal.
			if (Math.Abs(p1.x - p2.x) + Math.Abs(p1.y - p2.y) < 1)
				return true;
			else
				return false;
		}

		// 方块种类数
		public readonly static int GRAPH_KIND_COUNT = Config.Instance().ItemCount; 
		// 单位方块的宽度和高度
		public readonly static int ITEM_WIDTH = Config.Instance().ItemWidth;
		public readonly static int ITEM_HEIGHT = Config.Instance().ItemHeight;
		// 单位方块用于分割的边宽和边高
		public readonly static int ITEM_WIDTH_BORDER = Config.Instance().ItemWidthBorder;
		public readonly static int ITEM_HEIGHT_BORDER = Config.Instance().ItemHeightBorder;
		// 单位方块的列数和行数
		public readonly static int MAP_HEIGHT = Config.Instance().UprightItemCount;
		public readonly static int MAP_WIDTH = Config.Instance().HorizontalItemCount;
		// 场景的宽度和高度
		public readonly static int SCENE_WIDTH = Config.Instance().SceneWidth;
		public readonly static int SCENE_HEIGHT = Config.Instance().SceneHeight;
		// 记录地图文件名的静态变量
		public readonly static string MAPFILE = Config.Instance().MapFile;
		// 记录是否显示FPS
		public readonly static bool SHOWFPS = Config.Instance().ShowFPS;
	}
}
