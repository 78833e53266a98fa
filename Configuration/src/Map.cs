/*
 * Map holds one pattern: its name, its grid dimensions, a two-dimensional item array and per-item
 * amounts. MapCollection is a typed list of Map objects built on CollectionBase. It keeps a
 * separate MapAmount counter that only its own Add, Insert and Remove adjust. A typed enumerator
 * lets foreach yield Map directly.
 */
using System;
using System.Collections;

namespace Configuration
{
	//图案类

	[System.Serializable]
	public class Map
	{
		public Map()
		{
		}

		private string name;
		private int    horizontalItemCount;
		private int    uprightItemCount;
		/// <summary>
		/// Two-dimensional grid; nothing here ties its bounds to the horizontal and upright counts.
		/// </summary>
		private	int[,] mapArray;
		private int[]  eachItemAmount;
		private	int itemAmount;

		public string Name
		{
			get { return name;}
			set { name = value;}
		}

		public int HorizontalItemCount
		{
			get {return horizontalItemCount;}
			set {horizontalItemCount = value;}
		}

		public int UprightItemCount
		{
			get { return uprightItemCount;}
			set { uprightItemCount = value;}
		}

		public int [,] MapArray
		{
			get { return mapArray;}
			set { mapArray = value;}
		}

		public int [] EachItemAmount
		{
			get { return eachItemAmount;}
			set { eachItemAmount = value;}
		}

		public int ItemAmount
		{
			get { return itemAmount;}
			set { itemAmount = value;}
		}

	}

	[System.Serializable]
	public class MapCollection : System.Collections.CollectionBase
	{
		//图案的数量
		private int mapAmount = 0;

		public int MapAmount
		{
			get{ return mapAmount;}
			set{ mapAmount = value;}
		}

		public MapCollection()
		{
		}

		public MapCollection(Map[] value)
		{
			// Going through AddRange counts every element into mapAmount; a null array throws on
			// its Length.
			AddRange(value);
		}

		public Map this[int index]
		{
			get
			{
				// Get-only, so replacing an element takes a Remove followed by an Insert.
				return((Map)List[index]);
			}
		}

		public int Add(Map value)
		{
			mapAmount++;
			return(List.Add(value));
		}

		public void AddRange(Map[] value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				Add(value[i]);
			}
		}
		public void AddRange(MapCollection value) 
		{
			for (int i = 0; i < value.Count; i++) 
			{
				Add((Map)value.List[i]);
			}
		}


		public bool Contains(Map value)
		{
			return List.Contains(value);
		}

		public void CopyTo(Map[] array,int index)
		{
			this.List.CopyTo(array ,index);
		}

		public int IndexOf(Map value)
		{
			return(List.IndexOf(value));
		}

		public void Insert(int index, Map value)
		{
			mapAmount++;
			List.Insert(index,value);
		}

		public void Remove(Map value)
		{
			List.Remove(value);
			mapAmount--;
		}

		/// <summary>
		/// foreach binds to this public method by pattern, so loops receive Map values without a
		/// cast.
		/// </summary>
		public MapEnumerator GetEnumerator()
		{ 
			return new MapEnumerator(this); 
		}

		public class MapEnumerator : IEnumerator 
		{
			
			private IEnumerator      _enumerator; 
			
			public MapEnumerator(MapCollection mappings) 
			{
				// Wraps the underlying list's enumerator, so changing the collection during a loop
				// makes MoveNext throw as it does for ArrayList.
				this._enumerator = ((IEnumerable)mappings).GetEnumerator(); 
			}
			
			public Map Current
			{ 
				get{ return ((Map)_enumerator.Current); }
			}
			
			object IEnumerator.Current
			{ 
				get{ return(_enumerator.Current); }
			}

			public bool MoveNext() 
			{ 
				return _enumerator.MoveNext(); 
			}

			/// <summary>
			/// The explicit interface members forward to the same inner enumerator as the public
			/// ones, so both paths behave alike.
			/// </summary>
			bool IEnumerator.MoveNext() 
			{ 
				return _enumerator.MoveNext();
			}
			
			public void Reset() 
			{
				
				_enumerator.Reset();
			}

			void IEnumerator.Reset() 
			{
				_enumerator.Reset();  
			}
		}		
	}
}
