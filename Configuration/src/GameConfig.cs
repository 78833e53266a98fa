/*
 * Holds the game's settings as plain read/write properties so XmlSerializer can round-trip them
 * through Game.config. Each property maps to one private field, with no validation or derived
 * values. Settings missing from the XML keep their default zero, false or null.
 */
using System;

namespace Configuration
{
/// <summary>
/// Serializable only matters to BinaryFormatter. XmlSerializer instead relies on the public
/// parameterless constructor and the public get/set properties.
/// </summary>
[System.Serializable]
public class GameConfig
	{
		/// <summary>
		/// Leaves every field at its default, so a setting absent from the file reads as 0, false
		/// or null.
		/// </summary>
		public GameConfig()
		{
		}

		private bool showFPS;
		/// <summary>
		/// Stored as given; nothing in this class checks it against zero or negative values.
		/// </summary>
		private	int  maximumFPS;

		// 游戏条目的数量
		private int itemCount;
		// 方块的宽度
		private int itemWidth;
		// 方块的高度
		private int itemHeight;
		// 方块的边缘宽度
		private int itemWidthBorder; 
		private int itemHeightBorder;
		// 场景可容纳的方块数 
		private int horizontalItemCount; 
		/// <summary>
		/// Number of items that fit vertically in the scene, pairing with the horizontal count
		/// above.
		/// </summary>
		private int	uprightItemCount;
		/// <summary>
		/// Set independently of the item sizes and counts; nothing here computes one from the
		/// others.
		/// </summary>
		private int	sceneWidth;
		private int sceneHeight;
		// 图案的文件路径
		private string	mapFile;
		/// <summary>
		/// Kept as a plain string; whether it is relative or absolute is left to the caller.
		/// </summary>
		private string	itemFile;

		public bool	ShowFPS
		{
			get{ return showFPS;}
			set{ showFPS = value;}
		}

		public int MaximumFPS
		{
			get{ return maximumFPS;}
			set{ maximumFPS = value;}
		}

		public int ItemCount
		{
			get{ return itemCount;}
			set{ itemCount = value;}
		}

		public int ItemWidth
		{
			get{ return itemWidth;}
			set{ itemWidth = value;}
		}

		public int ItemHeight
		{
			get{ return itemHeight;}
			set{ itemHeight = value;}
		}

		public int ItemWidthBorder
		{
			get{ return itemWidthBorder;}
			set{ itemWidthBorder = value;}
		}

		public int ItemHeightBorder
		{
			get{ return itemHeightBorder;}
			set{ itemHeightBorder = value;}
		}

		public int HorizontalItemCount
		{
			get{ return horizontalItemCount;}
			set{ horizontalItemCount = value;}
		}

		public int UprightItemCount
		{
			get{ return uprightItemCount;}
			set{ uprightItemCount = value;}
		}

		public int SceneWidth
		{
			get{ return sceneWidth;}
			set{ sceneWidth = value;}
		}

		public int SceneHeight
		{
			get{ return sceneHeight;}
			set{ sceneHeight = value;}
		}

		public string MapFile
		{
			get{ return mapFile;}
			set{ mapFile = value;}
		}

		public string ItemFile
		{
			get{ return itemFile;}
			set{ itemFile = value;}
		}
	}
}
