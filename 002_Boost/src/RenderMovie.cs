using System;
using Boost.Engine;
using Boost.Engine.Lifetime;
using Boost.Engine.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Boost
{
	/// <summary>
	/// Render buffer that renders the game movie
	/// </summary>
	class RenderMovie : IRenderBuffer
	{
		// the batch
		BatchM batchM;

		// state callback
		StateBrandMovie state;

		// the action to perform
		RenderMovieAction action;

		/// <summary>
		/// Sets up a render buffer for moving the game movie
		/// </summary>
		/// <param name="action">The action to perform</param>
		/// <param name="state">The state owning the action</param>
		public static void Render(RenderMovieAction action, StateBrandMovie state)
		{
			// grab a buffer
			RenderMovie buffer = Services.RenderingService.GetBuffer<RenderMovie>();

			// set up the buffer
			buffer.batchM = Globals.BatchM;
			// AddRef keeps batch M alive until the asynchronous render runs; every path in Render
			// releases it.
			buffer.state = state;
			buffer.action = action;
			SafeAddRef.AddRef(buffer.batchM);

			// render asynchronously
			Services.RenderingService.Render(buffer);
		}

		/// <summary>
		/// Implementation of the render method
		/// </summary>
		/// <param name="services">The services</param>
		/// <param name="graphics">The graphics device</param>
		public void Render(IServiceProvider services, GraphicsDevice graphics)
		{
			// batch no longer loaded?
			if (batchM == null || !batchM.IsLoaded)
			{
				// just release, we will implictly call pending stop
				SafeRelease.Release(ref batchM);
				// If the batch was unloaded, this still releases the reference taken when the
				// buffer was queued.
				return;
			}

			// play?
			if (action == RenderMovieAction.Start)
			{
				batchM.VideoPlayer.Play(batchM.Video);
			}

			// stop?
			else if (action == RenderMovieAction.Stop)
			{
				// already stopped?
				if (batchM.VideoPlayer.State != MediaState.Stopped)
					batchM.VideoPlayer.Stop();
			}

			// render?
			else
			{
				// movie finished?
				if (batchM.VideoPlayer.State == MediaState.Stopped)
				{
					// done
					state.Done();
				}

				// grab texture
				Texture2D texture = null;
				// State is read again because playback may stop between the check above and this
				// one; no texture is taken from a stopped player.
				if (batchM.VideoPlayer.State != MediaState.Stopped)
				{
					// get texture
					texture = batchM.VideoPlayer.GetTexture();
				}

				// got it?
				if (texture != null)
				{
					// render texture to screen (use game window not trying to reflect video size)
					Rectangle bounds = new Rectangle(graphics.Viewport.X, graphics.Viewport.Y, graphics.Viewport.Width, graphics.Viewport.Height);
					batchM.SpriteBatch.Begin();
					batchM.SpriteBatch.Draw(texture, bounds, Color.White);
					batchM.SpriteBatch.End();
				}
			}

			// release batch
			SafeRelease.Release(ref batchM);
		}
	}
}
