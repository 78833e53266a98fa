/*
 * Holds the board of a tile-matching game and decides whether two tiles of the same kind can be
 * joined by a clear path with at most two turns. The board is a grid of kind codes indexed [row,
 * column] with 0 as empty, and per-kind lists of tile positions mirror it; the shuffle swaps
 * entries in both together. InitializeMap loads a randomly chosen stored board and shuffles it.
 * After that, the public IsLink is called for each pair of chosen tiles: it tests the path and
 * removes a joined pair, raising Linked first, then Pass when no tiles are left or Dead when no
 * pair can still join.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace DirectX
{
	/// <summary>
	/// Link 的摘要说明。
	/// </summary>
	public partial class Link
	{
		#region field
		/// <summary>
		/// 连接事件
		/// </summary>
		public delegate void LinkedHandler(object sender,LinkEventArgs e);
		/// <summary>
		/// Raised only when a path check is started through the public IsLink, carrying the corner
		/// points of the found path; searches from IsDead and CanLinked pass false and raise
		/// nothing.
		/// </summary>
		public event LinkedHandler Linked; 
		/// <summary>
		/// 死亡事件
		/// </summary>
		public delegate void DeadHandler(object sender,EventArgs e);
		/// <summary>
		/// Raised after a pair is removed when IsDead finds no same-kind pair left that can be
		/// joined.
		/// </summary>
		public event DeadHandler Dead;
		/// <summary>
		/// 过关事件
		/// </summary>
		public delegate void PassHandler(object sender,EventArgs e);
		/// <summary>
		/// Raised when itemAmount is zero or below after a pair is removed.
		/// </summary>
		public event PassHandler Pass;

		/// <summary>
		/// Kind code per cell, indexed [y, x]; 0 is an empty cell and code k belongs to entry k - 1
		/// of items and itemStack. Null until GetMap runs.
		/// </summary>
		int[,] map                = null;
		/// <summary>
		/// Slot count per kind, equal to the length of that kind's itemStack row; the flat ordering
		/// used by Shuffle walks the kinds in index order with these counts.
		/// </summary>
		int[] items               = new int[Common.GRAPH_KIND_COUNT];
		/// <summary>
		/// A slot holding (-1,-1) counts as empty and can be filled by AppendItemStack.
		/// </summary>
		Common.Position[][] itemStack = new Common.Position[Common.GRAPH_KIND_COUNT][];
		public int itemAmount;
		#endregion //field

		#region constructor

		public Link()
		{
		}

		#endregion //constructor
	
		#region public method

		/// <summary>
		/// 初始化地图
		/// </summary>
		public void InitializeMap()
		{
			// Order matters: Shuffle swaps positions held in itemStack, so GetMap must fill the
			// stacks first.
			GetMap();
			Shuffle();
			// Writes the shuffled board to a.txt, replacing any earlier copy.
			WriteFile(@"a.txt");
		}

		/// <summary>
		/// 点消除
		/// </summary>
		public bool IsLink(Common.Position p1,Common.Position p2)
		{
			// Tiles of different kinds are rejected before any path search, so no event fires for
			// them.
			if(map[p1.y,p1.x] != map[p2.y,p2.x])
				return false;

			if(IsLink(p1,p2,true))
			{
				// Runs before the Pass and Dead checks so that they see the board without this
				// pair.
				RemovePositionFromStack(p1,p2);
				if(itemAmount <= 0)
				{					
					if(Pass != null)
						Pass(this,new EventArgs());
					MessageBox.Show("Pass");
					return true;
				}
				else
				{
					if(IsDead())
					{
						MessageBox.Show("You're Dead");
						if(Dead != null)
							Dead(this,new EventArgs());
					}
					return true;
				}
			}
			return false;
		}
		#endregion //public method

		#region private method
		/// <summary>
		/// 迷宫算法显示联通路径
		/// </summary>
		private bool IsLink(Common.Position p1,Common.Position p2,bool isInternal)
		{

			// Each buffer holds the point itself, then the empty cells reached from it along one
			// line, ended by a (-1,-1) row. MAP_WIDTH + 1 rows fit the point, up to MAP_WIDTH - 1
			// cells and the marker.
			int[,] buffer1 = new int[Common.MAP_WIDTH + 1,2];
			int[,] buffer2 = new int[Common.MAP_WIDTH + 1,2];
			buffer1 = GetTempPointX(p1,buffer1);
			buffer2 = GetTempPointX(p2,buffer2);
			// Horizontal runs are tried first: the path goes along each point's row to a shared
			// column and is joined through that column.
			if(CheckInLineX( buffer1,buffer2,isInternal))
				return true;

			int[,] buffer3 = new int[Common.MAP_HEIGHT + 1,2];
			int[,] buffer4 = new int[Common.MAP_HEIGHT + 1,2];
			buffer3 = GetTempPointY(p1,buffer3);
			buffer4 = GetTempPointY(p2,buffer4);
			// Then vertical runs, joined along a shared row; this pass also covers two points on
			// one row.
			if(CheckInLineY( buffer3,buffer4,isInternal))
				return true;

			return false;
		}

		private bool CheckInLineX(int[,] buffer1,int[,] buffer2,bool isInternal)
		{
			// Points on one row are left to CheckInLineY: here every matching column would give a
			// row difference of zero, and the walk below stops only when mStep reaches zero.
			if(CheckInLine(buffer1,buffer2))
				return false;

			bool isOk = false;
			// Entries are scanned up to the (-1,-1) marker; entry 0 is the point itself, so a
			// straight column between the two tiles is tried too.
			for(int nChkLink1 = 0;buffer1[nChkLink1,0] >= 0 || buffer1[nChkLink1,1] >= 0; nChkLink1++)
			{
				bool isInSameLine = false;

				for(int nChkLink2 = 0;buffer2[nChkLink2,0] >= 0 || buffer2[nChkLink2,1] >= 0 ; nChkLink2++)
				{
					// Entries of one buffer have distinct columns, so at most one entry of buffer2
					// can match; after it, the else branch ends the inner scan.
					if(buffer1[nChkLink1,0] == buffer2[nChkLink2,0])
					{
						isInSameLine = true;
						// nStep is moved one step toward zero so only rows strictly between the
						// two turn points are tested: rows 5 and 2 give 3, then 2 with nOp -1,
						// checking rows 3 and 4; adjacent rows give 0 and check nothing.
						int nStep = buffer1[nChkLink1,1] - buffer2[nChkLink2,1];
						int nOp;
						if(nStep > 0)
						{
							nOp = -1;
							nStep -= 1;
						}
						else
						{
							nOp = 1;
							nStep += 1;
						}

						isOk = true;

						int tmpvx = buffer1[nChkLink1,0];
						for(int mStep = nStep;mStep != 0; mStep += nOp)
						{
							try
							{
								// An empty cell moves on to the next row; a filled cell clears
								// isOk, and the break below ends the walk.
								if(map[buffer1[nChkLink1,1] - mStep,tmpvx] == 0)
									continue;
								isOk = false;
							}
							catch(IndexOutOfRangeException e)
							{
								string s = "X测试:map[buffer1[nChkLink1,1] - mStep,tmpvx] ---buffer1[nChkLink1,1]={0},buffer2[nChkLink2,1]={1},nChkLink1={2},nChkLink1={3},OpNum={4},nStep={5},mStep={6},tmpvx={7},buffer1[nChkLink1,0] ={8},buffer2[nChkLink2,0]={9},buffer1[nChkLink1+1,0] ={8},buffer2[nChkLink2+1,0]={9},buffer1[nChkLink1+1,1] ={8},buffer2[nChkLink2+1,1]={9}";
								string strDetail = string.Format(s,buffer1[nChkLink1,1].ToString(),buffer2[nChkLink2,1],nChkLink1.ToString(),nChkLink2.ToString(),nOp.ToString(),nStep.ToString(),mStep.ToString(),
									tmpvx.ToString(),buffer1[nChkLink1,0].ToString(),buffer2[nChkLink2,0].ToString(),buffer1[nChkLink1 + 1,0].ToString(),buffer2[nChkLink2+ 1,0].ToString(),buffer1[nChkLink1 + 1,1].ToString(),buffer2[nChkLink2 + 1,1].ToString());
								// Index errors are appended to log.txt with the loop state instead
								// of being thrown.
								WriteLog(@"log.txt",e.Message + strDetail);
							}
							break;
						}
						if(isOk)
						{
							if(isInternal)
							{
								if(Linked != null)
								{
									LinkEventArgs e = new LinkEventArgs();
									// P2 and P3 are the matching buffer entries, so on a straight
									// path they equal the tiles themselves.
									e.P1 = new Common.Position(buffer1[0,0],buffer1[0,1]);
									e.P2 = new Common.Position(buffer1[nChkLink1,0],buffer1[nChkLink1,1]);
									e.P3 = new Common.Position(buffer2[nChkLink2,0],buffer2[nChkLink2,1]);
									e.P4 = new Common.Position(buffer2[0,0],buffer2[0,1]);
									Linked(this,e);
								}
							}
							return true;
						}
					}
					else if(isInSameLine == true)
					{
						break;
					}
				}
			}
			return false;
		}

		private bool CheckInLineY(int[,] buffer1,int[,] buffer2,bool isInternal)
		{
			bool isOk = false;
			for(short nChkLink1 = 0;buffer1[nChkLink1,0] >= 0 || buffer1[nChkLink1,1] >= 0; nChkLink1++)
			{
				bool isInSameLine = false;

				for(short nChkLink2 = 0;buffer2[nChkLink2,0] >= 0 || buffer2[nChkLink2,1] >= 0 ; nChkLink2++)
				{
					// Mirror of CheckInLineX with rows and columns exchanged: entries match on
					// row, tmpvx is that shared row, and the walk runs along it between the two
					// columns.
					if(buffer1[nChkLink1,1] == buffer2[nChkLink2,1])
					{
						isInSameLine = true;
						int nStep = buffer1[nChkLink1,0] - buffer2[nChkLink2,0];
						short nOp;
						if(nStep > 0)
						{
							nOp = -1;
							nStep -= 1;
						}
						else
						{
							nOp = 1;
							nStep += 1;
						}

						isOk = true;

						int tmpvx = buffer1[nChkLink1,1];
						for(int mStep = nStep;mStep != 0; mStep += nOp)
						{
							try
							{
								if(map[tmpvx,buffer1[nChkLink1,0] - mStep] == 0)
									continue;
								isOk = false;
							}
							catch(IndexOutOfRangeException e)
							{
								isOk = false;
								string s = "Y测试:map[tmpvx,buffer1[nChkLink1,0] - mStep] ------buffer1[nChkLink1,1]={0},buffer2[nChkLink2,1]={1},nChkLink1={2},nChkLink1={3},OpNum={4},nStep={5},mStep={6},tmpvx={7},";
								string strDetail = string.Format(s,buffer1[nChkLink1,1].ToString(),buffer2[nChkLink2,1],nChkLink1.ToString(),nChkLink2.ToString(),nOp.ToString(),nStep.ToString(),mStep.ToString(),
									tmpvx.ToString());
								WriteLog(@"log.txt",e.Message + strDetail);
							}
							break;
						}
						if(isOk)
						{
							if(isInternal)
							{
								if(Linked != null)
								{
									LinkEventArgs e = new LinkEventArgs();
									e.P1 = new Common.Position(buffer1[0,0],buffer1[0,1]);
									e.P2 = new Common.Position(buffer1[nChkLink1,0],buffer1[nChkLink1,1]);
									e.P3 = new Common.Position(buffer2[nChkLink2,0],buffer2[nChkLink2,1]);
									e.P4 = new Common.Position(buffer2[0,0],buffer2[0,1]);
									Linked(this,e);
								}
							}
							return true;
						}
					}
					else if(isInSameLine == true)
					{
						break;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 左上右下取得联通点集合（竖直方向）
		/// </summary>
		private int[,] GetTempPointY(Common.Position p,int[,] buffer)
		{
			// Slot 0 is the point; upward empties follow in decreasing row order, then downward
			// ones, each scan stopping at the first filled cell or the edge.
			short order = 1;
			buffer[0,0] = p.x;
			buffer[0,1] = p.y;
			for(int i = p.y - 1;i >= 0;i--)
			{
				if(map[i,p.x] == 0)
				{
					buffer[order,0] = p.x;
					buffer[order,1] = i;
					order++;
				}
				else
				{
					break;
				}
			}

			for(int i = p.y + 1;i < Common.MAP_HEIGHT;i++)
			{
				if(map[i,p.x] == 0)
				{
					buffer[order,0] = p.x;
					buffer[order,1] = i;
					order++;
				}
				else
				{
					break;
				}
			}
			buffer[order,0] = -1;
			buffer[order,1] = -1;
			return buffer;
		}
		/// <summary>
		/// 左上右下取得联通点集合（水平方向）
		/// </summary>
		private int[,] GetTempPointX(Common.Position p,int[,] buffer)
		{
			// Same layout as GetTempPointY along the row: leftward empties, then rightward, stored
			// as (x, y) per entry.
			short order = 1;
			buffer[0,0] = p.x;
			buffer[0,1] = p.y;
			for(int i = p.x - 1;i >= 0;i--)
			{
				if(map[p.y,i] == 0)
				{
					buffer[order,0] = i;
					buffer[order,1] = p.y;
					order++;
				}
				else
				{
					break;
				}
			}

			for(int i = p.x + 1;i < Common.MAP_WIDTH;i++)
			{
				if(map[p.y,i] == 0)
				{
					buffer[order,0] = i;
					buffer[order,1] = p.y;
					order++;
				}
				else
				{
					break;
				}
			}
			buffer[order,0] = -1;
			buffer[order,1] = -1;
			return buffer;
		}

		private bool CheckInLine(int[,] buffer1,int[,] buffer2)
		{
			// Compares only the rows of the two start points; true means both tiles share a row.
			if(buffer1[0,1] == buffer2[0,1])
				return true;
			else
				return false;
		}

		/// <summary>
		/// 将地图写入文件
		/// </summary>
		private void WriteFile(string filename)
		{
			// CreateText overwrites the file; each map row becomes one line, with every code
			// followed by an underscore.
			FileInfo fileInfo = new FileInfo(filename);
			using(StreamWriter writer = fileInfo.CreateText())
			{
				for(short i = 0;i < Common.MAP_HEIGHT;i++)
				{
					string s = string.Empty;
					for(short j = 0;j < Common.MAP_WIDTH;j++)
					{
						s += map[i,j].ToString();
						s +="_";
					}
					writer.WriteLine(s);
				}
			}
		}

		private void WriteLog(string filename,string log)
		{
			// Appends one line, creating the file first if it is missing.
			FileInfo fileInfo = new FileInfo(filename);
			if(!fileInfo.Exists)
				using(FileStream fs = File.Create(filename)){}
			
			StreamWriter writer = fileInfo.AppendText();
			try
			{
				writer.WriteLine(log);
			}
			finally
			{
				if(writer != null)
					writer.Dispose();
			}
		}
		

		/// <summary>
		/// Appends a dump of the board, then each kind's slot positions, then the slot counts.
		/// </summary>
		private void WriteLog(string filename)
		{
			FileInfo fileInfo = new FileInfo(filename);

			if(!fileInfo.Exists)
				using(FileStream fs = File.Create(filename)){}
			
			
			StreamWriter writer = fileInfo.AppendText();
			try
			{
				string s = string.Empty;
				for(short j = 0;j < Common.MAP_HEIGHT;j++)
				{
					s = string.Empty;
					for(short i = 0;i < Common.MAP_WIDTH;i++)
					{
						s += map[j,i].ToString();
						s +="_";
					}
					writer.WriteLine(s);
				}
				writer.WriteLine("itemStack");
				for(short i = 0;i < Common.GRAPH_KIND_COUNT;i++)
				{
					s = string.Format("item {0}",i.ToString());
					for(short m = 0;m < items[i];m++)
					{
						s += string.Format("x:{0};y:{1}",itemStack[i][m].x.ToString(),itemStack[i][m].y.ToString());
						s+="_";
					}
					writer.WriteLine(s);
				}

				writer.WriteLine("items");
				s = string.Empty;
				for(int i = 0;i < Common.GRAPH_KIND_COUNT;i++)
				{
					s += items[i].ToString();
					s +="_";
				}
				writer.WriteLine(s);
			}

			finally
			{
				if(writer != null)
					writer.Dispose();
			}
		}

		private void GetMap()
		{
			// CreateMap is called only when no map was read.
			GetMapFromFile();
			if(map == null)
				CreateMap();
		}

		private void GetMapFromFile()
		{
			Configuration.MapCollection readMaps = (Configuration.MapCollection)Configuration.BinFile.Read(Common.MAPFILE);
			int count = readMaps.MapAmount;
			Random rd = new Random((int)DateTime.Now.Ticks);
			// A map count of zero makes the modulo throw DivideByZeroException.
			int m = rd.Next() % count;
			Configuration.Map readMap = readMaps[m];
			itemAmount = readMap.ItemAmount;
			map = readMap.MapArray;

			for(int i = 0;i < Common.GRAPH_KIND_COUNT;i++)
			{
				// The stored per-kind value is doubled: a stored 3 gives 6 slots, all marked empty
				// with (-1,-1).
				int eachItemAmount = readMap.EachItemAmount[i] * 2;
				items[i] = eachItemAmount;
				itemStack[i] = new Common.Position[eachItemAmount];
				for(short mm = 0;mm < eachItemAmount;mm++)
				{
					itemStack[i][mm].x = -1;
					itemStack[i][mm].y = -1;
				}
			}
			InitializeItems();
		}

		private int NextItemArrayOrder(int itemArrayOrder)
		{
			// Returns the next kind after itemArrayOrder that has any slots, or -1: with items
			// {2,0,4}, 0 gives 2 and 2 gives -1.
			do
			{
				// The pre-increment tests the new index, so -1 is returned before items is read
				// past its end.
				if(++itemArrayOrder >= Common.GRAPH_KIND_COUNT)
					return -1;
			}while(items[itemArrayOrder] == 0);
			
			return itemArrayOrder;
		}

		private void AppendItemStack(int itemArrayOrder,Common.Position p)
		{
			// Fills the first empty slot of the kind; when no slot is empty, the position is not
			// stored.
			for(int i = 0;i < items[itemArrayOrder];i++)
			{
				if(!CheckPositionNull(itemStack[itemArrayOrder][i]))
				{
					itemStack[itemArrayOrder][i] = p; 
					break;
				}
			}
		}

		private bool CheckPositionNull(Common.Position p)
		{
			// Returns false for an empty slot (both coordinates -1 or less) and true for a slot
			// holding a position.
			if(p.x <= -1 && p.y <= -1)
				return false;
			
			return true;
		}	
		public void Shuffle()
		{
			Random rd = new Random((int)DateTime.Now.Ticks);
			for(int i = 0;i < itemAmount;i++)
			{
				// The partner index runs from 1 to itemAmount. It is read as an offset from the
				// first tile by the relative overload of GetAppointedItem, not as an absolute slot.
				int index = (rd.Next() % itemAmount)+ 1;
				ChangeAppointedItems(i,index);
		
			}
		}
		private void ChangeAppointedItems(int first,int second)
		{
			// Records the chosen indexes so a failed swap can be logged to c.log.
			string s = string.Empty;
			int firstItemIndex = 0;
			int firstArrayIndex = 0;
			GetAppointedItem(first,out firstItemIndex,out firstArrayIndex); 
			int secondItemIndex = 0;
			int secondArrayIndex = 0;
			GetAppointedItem(second,firstItemIndex,firstArrayIndex,out secondItemIndex,out secondArrayIndex);
			s = string.Concat(s,"first=",first,"second=",second,"firstItemIndex=",firstItemIndex,"firstArrayIndex=",firstArrayIndex,
				"secondItemIndex=",secondItemIndex,"secondArrayIndex=",secondArrayIndex,"                                                                         ");
			
			// An out-of-range slot throws in ChangePositionX before anything is written, so
			// returning here leaves both stacks and map unchanged.
			try
			{
				ChangePositionX(firstItemIndex,firstArrayIndex,secondItemIndex,secondArrayIndex);
			}
			catch
			{
				WriteLog("c.log",s);
				return;
			}
			ChangePositionY(firstItemIndex,firstArrayIndex,secondItemIndex,secondArrayIndex);
			// Runs after both coordinates are swapped. The slots still point at the same two
			// cells, now exchanged, so swapping the codes moves each kind along with its position.
			ChangePositionMap(firstItemIndex,firstArrayIndex,secondItemIndex,secondArrayIndex);
		}

		private void GetAppointedItem(int index,out int itemIndex,out int arrayIndex)
		{
			// Maps a flat index over all slots, taken kind by kind, to a kind and slot: with items
			// {2,4,2}, index 3 stops with total 6 at offset 2, and subtracting 4 gives kind 1,
			// slot 1.
			int total = 0;
			int offset = 0;
			do
			{
				total += items[offset];
				offset++;
				offset %= Common.GRAPH_KIND_COUNT;
			}while(total <= index);
			// offset wraps to 0 when the index falls in the last kind; resetting it to
			// GRAPH_KIND_COUNT lets the next step pick that last kind.
			if(offset == 0)
				offset = Common.GRAPH_KIND_COUNT;
			total -= items[offset -= 1];
			itemIndex = offset;
			arrayIndex = index - total;

		}

		private void GetAppointedItem(int relativeIndex,int relativeitemIndex,int relativearrayIndex,out int itemIndex,out int arrayIndex)
		{
			// The slot stays in the same kind when the offset fits in its remaining slots.
			// Otherwise, whole kinds are summed from the starting kind, wrapping to kind 0: with
			// items {2,4,2}, kind 1 slot 3 and offset 2 give totals 4 then 6, and stepping back
			// yields kind 2, slot 2 + 3 - 4 = 1.
			int relativeItemRestAmount = items[relativeitemIndex];
			int rearIndexMoveLeft = relativeItemRestAmount - relativearrayIndex;
			if(rearIndexMoveLeft > relativeIndex)
			{
				itemIndex = relativeitemIndex;
				arrayIndex = relativearrayIndex + relativeIndex;
				return;
			}

			int total = 0;
			do
			{
				total += items[relativeitemIndex];
				relativeitemIndex++;
				relativeitemIndex %= Common.GRAPH_KIND_COUNT;
			}while(total <= relativearrayIndex + relativeIndex);
			if(relativeitemIndex == 0)
				relativeitemIndex = Common.GRAPH_KIND_COUNT;
			total -= items[relativeitemIndex -= 1];
			itemIndex = relativeitemIndex;
			arrayIndex = relativeIndex + relativearrayIndex - total;

		}
		private void ChangePositionX(int kind1,int slot1,int kind2,int slot2)
		{
			int tmp = itemStack[kind1][slot1].x;
			itemStack[kind1][slot1].x = itemStack[kind2][slot2].x;
			itemStack[kind2][slot2].x = tmp;
		}

		private void ChangePositionY(int kind1,int slot1,int kind2,int slot2)
		{
			int tmp = itemStack[kind1][slot1].y;
			itemStack[kind1][slot1].y = itemStack[kind2][slot2].y;
			itemStack[kind2][slot2].y = tmp;
		}
		private void ChangePositionMap(int kind1,int slot1,int kind2,int slot2)
		{
			int row = itemStack[kind1][slot1].y;
			int column = itemStack[kind1][slot1].x;
			int tmp = map[row,column];
			map[row,column] = map[itemStack[kind2][slot2].y,itemStack[kind2][slot2].x];
			map[itemStack[kind2][slot2].y,itemStack[kind2][slot2].x] = tmp;
		}

		/// <summary>
		/// Tests every pair of slots within each kind with isInternal false, so no Linked event
		/// fires; returns true only when no pair can join.
		/// </summary>
		public bool IsDead()
		{
			for(int i = 0;i < Common.GRAPH_KIND_COUNT;i++)
			{
				for(int j = 0;j < items[i] - 1;j++)
				{
					for(int k = j + 1;k < items[i];k++)
					{
						if(IsLink(itemStack[i][j],itemStack[i][k],false))
							return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Same search as IsDead but returns the first joinable pair; both outputs stay (-1,-1)
		/// when none is found.
		/// </summary>
		public bool CanLinked(out Common.Position p1,out Common.Position p2)
		{
			p1 = new Common.Position(-1,-1);
			p2 = new Common.Position(-1,-1);
			for(int i = 0;i < Common.GRAPH_KIND_COUNT;i++)
			{
				for(int j = 0;j < items[i] - 1;j++)
				{
					for(int k = j + 1;k < items[i];k++)
					{
						if(IsLink(itemStack[i][j],itemStack[i][k],false))
						{
							p1 = itemStack[i][j];
							p2 = itemStack[i][k];
							return true;
						}
					}
				}
			}
			return false;
		}

		private void RemovePositionFromStack(Common.Position p1,Common.Position p2)
		{
			// Kinds are read before the cells are cleared at the end, since
			// FindAppointedItemInStack also reads the map codes.
			int kind1 = map[p1.y,p1.x];
			int kind2 = map[p2.y,p2.x];
			int arrayIndex = FindAppointedItemInStack(p1);
			// b.txt gets a full dump before and after each stack removal.
			WriteLog("b.txt");
			// Passes kind1, the map code; the overload takes kind - 1 from it, as
			// FindAppointedItemInStack does.
			RemovePositionFromStack(kind1,arrayIndex);
			WriteLog("b.txt");
			arrayIndex = FindAppointedItemInStack(p2);
			RemovePositionFromStack(kind2,arrayIndex);
			WriteLog("b.txt");
			map[p1.y,p1.x] = 0;
			map[p2.y,p2.x] = 0;
		}

		private int FindAppointedItemInStack(Common.Position p)
		{
			// The map code selects stack kind - 1; a position that is not found yields slot 0.
			int kind = map[p.y,p.x];
			for(int i = 0;i < items[kind-1];i++)
			{
				if(Common.EqualPosition(p,itemStack[kind-1][i]))
					return i;
			}
			return 0;
		} 
		#endregion //private method

		#region propertise

		public int CurrentItemsAmount
		{
			get
			{
				return itemAmount;
			}
		}
		/// <summary>
		/// Returns the live array, so callers see, and can alter, later changes to the board.
		/// </summary>
		public int[,] CurrentMap
		{
			get
			{
				return map;
			}	
		}
		#endregion //properities

	}

	/// <summary>
	/// Carries the path of a joined pair: P1 and P4 are the two tiles, and P2 and P3 are the turn
	/// points, in order along the path.
	/// </summary>
	public class LinkEventArgs : EventArgs
	{
		public LinkEventArgs()
		{}

		#region field
		Common.Position p1;
		Common.Position p2;
		Common.Position p3;
		Common.Position p4;
		#endregion //field
		#region propertise
		public Common.Position P1
		{
			get
			{
				return p1;
			}
			set
			{
				p1 = value;
			}
		}

		public Common.Position P2
		{
			get
			{
				return p2;
			}
			set
			{
				p2 = value;
			}
		}
		
		public Common.Position P3
		{
			get
			{
				return p3;
			}
			set
			{
				p3 = value;
			}
		}

		public Common.Position P4
		{
			get
			{
				return p4;
			}
			set
			{
				p4 = value;
			}
		}
		#endregion
	}
}
