// Stand-in for ProjectMercury's ParticleEffect and ParticleEffectManager (namespace ProjectMercury): effects with no
// particles. Loading, triggering and updating are accepted and nothing is drawn.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ProjectMercury.Renderers;

namespace ProjectMercury
{
	// ContentManager.Load<ParticleEffect> makes an empty one through the parameterless constructor.
	public class ParticleEffect
	{
		public void LoadContent(ContentManager content)
		{
		}

		public void Initialise()
		{
		}

		public void Trigger(ref Vector2 position)
		{
		}

		public void Update(float deltaSeconds)
		{
		}
	}

	public class ParticleEffectManager : List<ParticleEffect>
	{
		private Renderer renderer;

		public ParticleEffectManager(Renderer renderer)
		{
			this.renderer = renderer;
		}

		public Renderer Renderer { get { return renderer; } }

		public void Update(float deltaSeconds, bool multithreaded)
		{
			foreach (ParticleEffect effect in this)
				if (effect != null)
					effect.Update(deltaSeconds);
		}
	}
}
