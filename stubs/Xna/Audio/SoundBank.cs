// Stand-in for XNA 4.0's XACT SoundBank and WaveBank (Microsoft.Xna.Framework.Audio): placeholders, no files read.
// Cues of the music bank (file name music.xsb) play until stopped; other cues end by themselves.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
	public class SoundBank : IDisposable
	{
		private bool music;

		public SoundBank(AudioEngine audioEngine, string filename)
		{
			string name = filename.Replace('\\', '/');
			music = string.Equals(Path.GetFileName(name), "music.xsb", StringComparison.OrdinalIgnoreCase);
		}

		public Cue GetCue(string name)
		{
			return new Cue(name, music);
		}

		public void PlayCue(string name)
		{
			GetCue(name).Play();
		}

		public void Dispose()
		{
		}
	}

	public class WaveBank : IDisposable
	{
		public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
		{
		}

		public WaveBank(AudioEngine audioEngine, string streamingWaveBankFilename, int offset, short packetsize)
		{
		}

		public bool IsPrepared { get { return true; } }

		public void Dispose()
		{
		}
	}
}
