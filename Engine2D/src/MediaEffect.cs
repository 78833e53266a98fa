/*
 * Plays sounds. MidEffect loops a media file by rewinding and restarting it whenever it ends.
 * SoundEffect loads a file into a DirectSound buffer on a shared static device, so
 * SoundEffect.Init must run before any SoundEffect is constructed.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.AudioVideoPlayback;
using Microsoft.DirectX.DirectSound;
using SecondaryBuffer = Microsoft.DirectX.DirectSound.SecondaryBuffer;

namespace Engine2D
{
	public class MidEffect
	{
		private static Audio audio;
		public MidEffect(string filename)
		{
			audio = new Audio(filename);
			audio.Ending += new EventHandler(Audio_Ending);
		}
		public void MidPlay()
		{
			audio.SeekCurrentPosition(0, SeekPositionFlags.AbsolutePositioning);
			audio.Play();
		}
		public void MidStop()
		{
			audio.Stop();
		}
		public void Audio_Ending(Object sender, System.EventArgs e)
		{
			audio.SeekCurrentPosition(0, SeekPositionFlags.AbsolutePositioning);
			audio.Play();
		}
	}

	public class SoundEffect
	{
		private static Device soundDevice = null;
		private static SecondaryBuffer playing;
		private static BufferDescription buffer_desc;
		public static void Init(Control Window)
		{
			soundDevice = new Device();
			soundDevice.SetCooperativeLevel(Window, CooperativeLevel.Normal);
			buffer_desc = new BufferDescription();
			buffer_desc.ControlEffects = false;
			// GlobalFocus keeps these buffers audible while the window lacks focus.
			buffer_desc.GlobalFocus = true;
		}
		private SecondaryBuffer soundbuffer = null;
		public SoundEffect(string filename)
		{
			soundbuffer = new SecondaryBuffer(filename,buffer_desc,soundDevice);
		}
		public void Play()
		{
			soundbuffer.SetCurrentPosition(0);
			soundbuffer.Play(0, BufferPlayFlags.Default);
			// Rewinds to the start and records this buffer as the one that the static Stop halts.
			playing = soundbuffer;
		}
		/// <summary>
		/// Stops only the sound last started by Play, if any.
		/// </summary>
		public static void Stop()
		{
			if (playing != null)
				playing.Stop();
		}
	}
}
