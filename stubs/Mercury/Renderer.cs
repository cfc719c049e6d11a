// Stand-in for ProjectMercury's Renderer and SpriteBatchRenderer (namespace ProjectMercury.Renderers): renderers
// that draw nothing.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectMercury.Renderers
{
	public abstract class Renderer : IDisposable
	{
		public IGraphicsDeviceService GraphicsDeviceService { get; set; }

		public virtual void LoadContent(ContentManager content)
		{
		}

		public virtual void RenderEffect(ParticleEffect effect, ref Matrix transform)
		{
		}

		public void Dispose()
		{
		}
	}

	public class SpriteBatchRenderer : Renderer
	{
	}
}
