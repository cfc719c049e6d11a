using System;
using System.Collections.Generic;
using Boost.Engine;
using Boost.Engine.Lifetime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury;

namespace Boost
{
	/// <summary>
	/// Particle rendering service
	/// </summary>
	class ParticleService : IDisposable
	{
		// update batch
		private BatchC batchC;

		// particle effects
		ParticleEffect[] effects;

		// particle manager
		ParticleEffectManager manager;

		/// <summary>
		/// Registers the particle rendering with the rendering service
		/// </summary>
		public static void RegisterServices()
		{
			// create a new instance of the service
			Services.RenderingService.AddService(typeof(ParticleService), new ParticleService());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ParticleService"/> class.
		/// </summary>
		private ParticleService()
		{
			// create effects array
			effects = new ParticleEffect[(int)ParticleType.Count];
		}

		/// <summary>
		/// Cleans up resources used by the particle system
		/// </summary>
		public void Dispose()
		{
			// when this method is invoked, limit update invokes
			for (int i = 0; i < effects.Length; i++)
				effects[i] = null;
			// Dropping the effects and the manager turns later Update, Trigger and Render calls
			// into no-ops before the batch is released.
			manager = null;
			SafeRelease.Release(ref batchC);
		}

		/// <summary>
		/// Updates the particle system
		/// </summary>
		public void Update(BatchC bC, double time)
		{
			// grab batch now loaded
			if (batchC == null && bC != null && bC.IsLoaded)
			{
				// new reference to batch
				batchC = bC;
				// The service holds its own reference, so batch C stays alive until Dispose
				// releases it.
				SafeAddRef.AddRef(batchC);

				// set effects
				effects[0] = batchC.ParticleBlueBoost;
				// The slot indices must match the ParticleType values cast in Trigger.
				effects[1] = batchC.ParticleBlueDeath;
				effects[2] = batchC.ParticleGreenBoost;
				effects[3] = batchC.ParticleGreenDeath;
				effects[4] = batchC.ParticleRedBoost;
				effects[5] = batchC.ParticleRedDeath;
				effects[6] = batchC.ParticleYellowBoost;
				effects[7] = batchC.ParticleYellowDeath;
				effects[8] = batchC.ParticleGasSphereSmoke;
				effects[9] = batchC.ParticleHealthPowerup;

				// set up particle manager
				manager = new ParticleEffectManager(batchC.ParticleRenderer);
				// The effects are attached only once: after this, batchC is no longer null and
				// this branch is skipped.
				manager.AddRange(effects);
			}

			// has manager?
			if (manager != null)
				manager.Update((float)time, true);
		}

		/// <summary>
		/// Triggers a particle effect
		/// </summary>
		public void Trigger(ParticleType particle, Vector2 pixelSpacePosition)
		{
			// trigger particle effect
			ParticleEffect p = effects[(int)particle];
			// Before batch C loads, all the slots are null and triggers are dropped.
			if (p != null)
					p.Trigger(ref pixelSpacePosition);
		}

		/// <summary>
		/// Renders the particle system
		/// </summary>
		public void Render(Matrix pixelSpaceToSpriteBatchMatrix)
		{
			// foreach effect, render
			if (manager != null)
			{
				// for each effect
				foreach (ParticleEffect effect in manager)
				{
					// render it
					manager.Renderer.RenderEffect(effect, ref pixelSpaceToSpriteBatchMatrix);
				}
			}
		}
	}
}
