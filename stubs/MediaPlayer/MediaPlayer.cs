// Stand-in for the PhatHack Media Player (a sound and video player, a device here), which cannot be had here.
// It plays nothing: it prints what it is asked to start and stop playing. It makes no key and checks none.
using System;

namespace VorTechS.PhatHack_Media_Player
{
	public class MediaPlayer
	{
		public enum Repeat_Mode
		{
			Mode_None
		}

		private readonly string[] _files;
		private readonly int _index;

		public MediaPlayer(string user, string key, string[] files, int index)
		{
			this._files = files;
			this._index = index;
		}

		public void Initialise()
		{
		}

		public void RepeatMode(Repeat_Mode mode, bool shuffle)
		{
		}

		public void StartPlaying(float position)
		{
			Console.WriteLine("[Media player stand-in] playing {0} from {1}s", this._files[this._index], position);
		}

		public void StopPlaying(bool reset)
		{
			Console.WriteLine("[Media player stand-in] stopped {0}", this._files[this._index]);
		}
	}
}
