/*
 * Lazily loads a GameConfig from Game.config in the application's startup folder on the first
 * Instance call, then keeps returning that cached object.
 */
using Configuration;

namespace Configuration
{
public class Config
{
	public Config()
	{
	}

	private static GameConfig config = null;

	static private readonly string ConfigFile = System.Windows.Forms.Application.StartupPath + @"\Game.config";
	
	static public GameConfig Instance()
	{
		if( config == null)
			config = (GameConfig)ConfigHelper.Load(ConfigFile, typeof(GameConfig));
		return config;
	}
}
}
