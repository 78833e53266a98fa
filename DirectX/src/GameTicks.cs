namespace DirectX
{
	/// <summary>
	/// Static small class holding ticks for timing things
	/// </summary>
	public class GameTicks
	{
		private GameTicks(){}
		//gets or sets ticks--internal
		public static int Ticks = 0;
	}
}
