/*
 * Holds layout sizes, grid dimensions and file paths, each read once from the configuration
 * singleton when the class is first used. It also has two helpers: one counts occupied grid cells
 * and one checks for integer-looking text.
 */
using System;
using Configuration;

namespace MapEditor
{
	public class Common
	{
		protected Common()
		{
		}

		#region 常量定义
        public static readonly int GRAPH_KIND_COUNT = Config.Instance().ItemCount;
        public static readonly int ITEM_WIDTH                   = Config.Instance().ItemWidth;
        public static readonly int ITEM_HEIGHT                  = Config.Instance().ItemHeight; 
        public static readonly int ITEM_WIDTH_BORDER            = Config.Instance().ItemWidthBorder; 
        public static readonly int ITEM_HEIGHT_BORDER           = Config.Instance().ItemHeightBorder;
		
        public static readonly int MAP_HEIGHT                   = Config.Instance().UprightItemCount; /* 地图的纵坐标（含边框) */
        public static readonly int MAP_WIDTH                    = Config.Instance().HorizontalItemCount; /* 地图的横坐标（含边框) */

        public static readonly int SCENE_WIDTH                  = Config.Instance().SceneWidth;
        public static readonly int SCENE_HEIGHT                 = Config.Instance().SceneHeight;

        public static readonly string MAPFILE                   = Config.Instance().MapFile;
		/// <summary>
		/// ItemFile is passed through String.Format with "0" as its first argument, while ITEMFILE
		/// keeps the raw value.
		/// </summary>
		public static readonly string MAPEDITOR_ITEM            = String.Format(Config.Instance().ItemFile, "0");
        public static readonly string ITEMFILE                  = Config.Instance().ItemFile;
		
		

        /// <summary>
        /// Counts the cells holding exactly 1 over MAP_HEIGHT rows by MAP_WIDTH columns, indexed
        /// [y, x], so the array must be at least that large.
        /// </summary>
        public static int GetMapItems(int[,] map) {
            int result = 0;
            for(int y = 0; y < MAP_HEIGHT; y++)
                for (int x = 0; x < MAP_WIDTH; x++)
                   if (1 == map[y, x]) 
                      result++;

            return result;
        }

		public static bool IsNumber(string _strCheck)
		{
			if (null == _strCheck || _strCheck.Length <= 0) return false;
			int nLength = _strCheck.Length;
			for (int i=0;i<nLength;i++)
			{
				if (!Char.IsNumber(_strCheck,i)) 
				{
					// A minus is accepted only as the first of at least two characters: "-12"
					// passes, while "-" and "1-2" fail.
					if (0 == i && 1 < nLength && _strCheck.Substring(0, 1) == "-") 
						continue;
					return false;
				}
			}
			return true;
		}

		#endregion

	}
}
