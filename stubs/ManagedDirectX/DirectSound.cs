// Stand-in for Managed DirectX's DirectSound (a sound device, Windows only): it plays nothing.
// A buffer opens its wave file as the device would and keeps its position and playing state.
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel { Normal }
	public enum BufferPlayFlags { Default }

	public class Device
	{
		public void SetCooperativeLevel(Control owner, CooperativeLevel level) { }
	}

	public class BufferDescription
	{
		public bool ControlEffects, GlobalFocus;
	}

	public class SecondaryBuffer
	{
		private int position;
		private bool playing;

		public SecondaryBuffer(string fileName, Device device)
			: this(fileName, new BufferDescription(), device)
		{
		}

		public SecondaryBuffer(string fileName, BufferDescription description, Device device)
		{
			File.OpenRead(fileName).Close();
		}

		public void SetCurrentPosition(int newPosition) { position = newPosition; }
		public void Play(int priority, BufferPlayFlags flags) { playing = true; }
		public void Stop() { playing = false; }
	}
}
