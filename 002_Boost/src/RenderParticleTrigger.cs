/*
 * Defers a particle burst into the render pass. The static Render fills a buffer obtained from the
 * rendering service and queues it. When the service later calls the instance Render, the stored
 * camera turns the world position into pixels and the particle is triggered there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Boost.Engine;
using Boost.Engine.Rendering;

using System;

namespace Boost
{
	class RenderParticleTrigger: IRenderBuffer
	{
		Camera camera;
		ParticleType particle;
		Vector2 position;

		public static void Render(
				Camera camera,
				ParticleType particle,
				Vector2 position
		)
		{
				RenderParticleTrigger b = Services.RenderingService.GetBuffer<RenderParticleTrigger>();
				b.camera = camera;
				b.particle = particle;
				b.position = position;
				Services.RenderingService.Render(b);
		}

		public void Render(IServiceProvider services, GraphicsDevice graphics)
		{
				ParticleService p = services.GetService<ParticleService>();
				Vector2 pixel = camera.ToPixelSpace(position);
				p.Trigger(particle, pixel);
		}
	}
}
