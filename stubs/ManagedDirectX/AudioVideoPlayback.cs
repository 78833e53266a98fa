// Stand-in for Managed DirectX's AudioVideoPlayback (a media player, Windows only): it plays
// nothing. An Audio opens its file as the player would and keeps its position and playing state.
using System;
using System.IO;

namespace Microsoft.DirectX.AudioVideoPlayback
{
	public enum SeekPositionFlags { AbsolutePositioning }

	public class Audio
	{
		private double position;
		private bool playing;

		public event EventHandler Ending;

		public Audio(string fileName)
		{
			File.OpenRead(fileName).Close();
		}

		public void SeekCurrentPosition(double time, SeekPositionFlags flags) { position = time; }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
