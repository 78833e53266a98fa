/*
 * Reads key state through Win32 GetAsyncKeyState. KeyState holds no data, so every indexer read
 * queries the system at that moment, and KeyboardInput simply exposes one KeyState.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Engine2D
{
	public struct KeyState
	{
		[DllImport("user32", EntryPoint = "GetAsyncKeyState")]
		public static extern short GetAsyncKeyState(Keys vKey);
		public bool this[Keys key]
		{
			get
			{
				// Any nonzero result counts as true: either the high bit (key down now) or the low
				// bit (pressed since an earlier query).
				return GetAsyncKeyState(key) != 0;
			}
		}
	}

	public class KeyboardInput
	{
		private KeyState _keyState;
		public KeyboardInput()
		{
		}
		public KeyboardInput(Control Window)
		{
			this._keyState = new KeyState();
		}
		public KeyState KeyboardState
		{
			get { return this._keyState; }
		}
	}
}
