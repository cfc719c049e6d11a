// Stand-in for XNA 4.0's XACT AudioEngine and AudioCategory (Microsoft.Xna.Framework.Audio): a sound device that
// plays nothing. No settings file is read.
using System;

namespace Microsoft.Xna.Framework.Audio
{
	public class AudioEngine : IDisposable
	{
		public AudioEngine(string settingsFile)
		{
		}

		// Cues keep their own time, so there is nothing to pump.
		public void Update()
		{
		}

		public AudioCategory GetCategory(string name)
		{
			return new AudioCategory();
		}

		public void Dispose()
		{
		}
	}

	public struct AudioCategory
	{
		// Accepted; nothing is heard at any volume.
		public void SetVolume(float volume)
		{
		}
	}
}
