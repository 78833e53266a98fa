/*
 * KeyboardInput hands out a KeyState whose indexer polls Win32 GetAsyncKeyState for any Keys value
 * at the moment it is read, with no event handling.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Engine2D
{

	public class KeyboardInput
	{
		private KeyState _keyState;

		public KeyboardInput()
		{
			
		}

		public KeyboardInput( Control Window )
		{
			_keyState = new KeyState();
		}

		public KeyState KeyboardState
		{
			get { return _keyState; }
		}
	}

	/// <summary>
	/// 用于键盘状态检测
	/// </summary>
	public struct KeyState
	{
		[DllImport("user32", EntryPoint="GetAsyncKeyState" )]
		public static extern Int16 GetAsyncKeyState(Keys vKey);

        public bool this[System.Windows.Forms.Keys key]
		{
			get
			{
				// Any nonzero result counts as pressed, including a press recorded since the
				// previous query.
				return GetAsyncKeyState(key) != 0;
			}
		}
	}
}
