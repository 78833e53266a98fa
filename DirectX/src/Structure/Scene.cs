using DirectX;
using DirectX.Structure;
using Common = DirectX.Common;

namespace DirectX.Structure
{
	/// <summary>
	/// the Scene.
	/// </summary>
	public class Scene
	{
		/// <summary>
		/// constructor.
		/// </summary>
		public Scene()
		{
			
		}	
	}
}
