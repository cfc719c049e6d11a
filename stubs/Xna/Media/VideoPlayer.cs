// Stand-in for XNA 4.0's VideoPlayer (Microsoft.Xna.Framework.Media): plays a Video by wall clock and shows a blank
// frame. State is Playing from Play until the video's length has passed or Stop is called.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
	public sealed class VideoPlayer : IDisposable
	{
		private Video video;
		private Stopwatch clock = new Stopwatch();
		private Texture2D frame;

		public MediaState State
		{
			get
			{
				if (video == null || clock.Elapsed >= video.Length)
					return MediaState.Stopped;
				return MediaState.Playing;
			}
		}

		public void Play(Video video)
		{
			this.video = video;
			clock.Restart();
		}

		public void Stop()
		{
			video = null;
			clock.Reset();
		}

		public Texture2D GetTexture()
		{
			if (frame == null)
				frame = new Texture2D(null, 1, 1);
			return frame;
		}

		public void Dispose()
		{
			Stop();
			if (frame != null)
				frame.Dispose();
			frame = null;
		}
	}
}
