using System.Windows.Forms;
using Sound = Microsoft.DirectX.DirectSound;

namespace Engine2D
{
	/// <summary>
	/// Init must run before any instance is built, since every buffer is created on the shared
	/// device.
	/// </summary>
	public class SoundEffect
	{
		private static Sound.SecondaryBuffer playing;

		public static void Init( Control Window )
		{
			soundDevice = new Sound.Device();
			soundDevice.SetCooperativeLevel(Window,Sound.CooperativeLevel.Normal);
		}

		private static Sound.Device soundDevice = null;

		private Sound.SecondaryBuffer soundbuffer = null;

		public SoundEffect( string filename )
		{
			soundbuffer = new Sound.SecondaryBuffer(filename, soundDevice);
		}
		
		public void Play()
		{
			// Rewinding lets a sound retrigger from the start while still playing.
			soundbuffer.SetCurrentPosition(0); 			
			soundbuffer.Play(0, Sound.BufferPlayFlags.Default); 
			
			// Only the most recent sound is tracked, so Stop halts that one alone and does nothing
			// before any Play.
			playing = soundbuffer;
		}

		public static void Stop()
		{
			if( playing != null )
				playing.Stop();
		}
	}
}
