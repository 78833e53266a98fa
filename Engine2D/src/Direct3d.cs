/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace Engine2D
{
	public class Direct3d
	{
		public Direct3d()
		{
		}
	}
}
