/*
 * Declares an empty class with no state and only a parameterless constructor.
 */
using System.Windows.Forms;

namespace Engine2D
{
	public class Direct3d
	{
		public Direct3d(){}
	}
}
