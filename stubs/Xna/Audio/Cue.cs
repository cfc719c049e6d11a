// Stand-in for XNA 4.0's XACT Cue and AudioStopOptions (Microsoft.Xna.Framework.Audio): a cue with XACT's states
// (a paused cue still IsPlaying). Starting a cue writes its name as one line on standard output. A music cue plays
// until stopped; any other cue ends by itself after OneShotLength of unpaused wall-clock time.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Audio
{
	public enum AudioStopOptions
	{
		AsAuthored,
	}

	public class Cue : IDisposable
	{
		private static readonly TimeSpan OneShotLength = TimeSpan.FromSeconds(0.5);

		private string name;
		private bool music;
		private Stopwatch clock = new Stopwatch();
		private bool started;
		private bool paused;
		private bool stopped;

		internal Cue(string name, bool music)
		{
			this.name = name;
			this.music = music;
		}

		private bool Ended { get { return !music && clock.Elapsed >= OneShotLength; } }

		public bool IsPlaying { get { return started && !stopped && !Ended; } }
		public bool IsPaused { get { return paused && IsPlaying; } }
		public bool IsStopped { get { return stopped || (started && Ended); } }

		public void Play()
		{
			if (started || stopped)
				return;
			started = true;
			clock.Start();
			Console.WriteLine(name);
		}

		public void Pause()
		{
			if (IsPlaying && !paused)
			{
				paused = true;
				clock.Stop();
			}
		}

		public void Resume()
		{
			if (IsPaused)
			{
				paused = false;
				clock.Start();
			}
		}

		public void Stop(AudioStopOptions options)
		{
			stopped = true;
			clock.Stop();
		}

		public void SetVariable(string name, float value)
		{
		}

		public void Apply3D(AudioListener listener, AudioEmitter emitter)
		{
		}

		public void Dispose()
		{
			Stop(AudioStopOptions.AsAuthored);
		}
	}
}
