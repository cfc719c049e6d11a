/*
 * Holds a sprite batch, an intro video and a video player as a content batch; the constructor
 * loads them at once. Unloading disposes the batch and player but only drops the reference to the
 * video.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

using Boost.Engine.Loading;
using Boost.Engine.Lifetime;

namespace Boost
{
	class BatchM : ContentBatch
	{
		public SpriteBatch SpriteBatch;
		public Video Video;
		public VideoPlayer VideoPlayer;

		public BatchM()
		{
			this.Load();
		}

		protected override void DoLoadContent()
		{
			SpriteBatch = new SpriteBatch(GraphicsDevice);
			Video = LoadXnaContent<Video>("/movies/MBS_Opening_Intro.wmv");
			VideoPlayer = new VideoPlayer();
		}

		protected override void DoUnloadContent()
		{
			SafeDispose.Dispose(ref SpriteBatch);
			Video = null;
			SafeDispose.Dispose(ref VideoPlayer);
		}
	}
}
