using System;
using Boost.Engine;
using Boost.Engine.Lifetime;
using Boost.Engine.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Boost
{
	/// <summary>
	/// The bulk of the game code that is not related to XNA or the Boost.Engine framework
	/// </summary>
	class BoostGame : IDisposable
	{
		// the current state
		private State state;

		// whether game is quitting
		private bool quitting;

		// whether the interface renders underneath the session
		public bool InterfaceUnderneath { get; set; }

		// whether data is loaded
		private bool loaded;

		// debug renderer
		private RenderDebug2D debugRenderer;

		// particle engine rendering camera
		Camera particleCamera;

		/// <summary>
		/// Initializes the game
		/// </summary>
		public BoostGame()
		{
			// initialize the debug rendering camera
			debugRenderer = new RenderDebug2D();
			// The debug renderer gets a fixed screen-space camera here; its effect is only set
			// once batch A has loaded in Update.
			debugRenderer.SetCamera(new DebugCamera());

			// particle rendering camera
			particleCamera = Camera.MakeCamera(Vector2.Zero, 1.0f);

			// initialize the services
			InterfaceService.RegisterServices();
			// Services are registered before the controllers and interface are built, and before
			// the first state starts asking for batches.
			ParticleService.RegisterServices();

			// initialize the controllers
			Globals.Controllers = new Controller[]
			{
				new Controller(PlayerIndex.One),

				new Controller(PlayerIndex.Two),

				new Controller(PlayerIndex.Three),

				new Controller(PlayerIndex.Four),
			};

			// initialize interface
			Globals.Interface = new Interface();

			// create initial state; the batches are loaded in Update
			state = new StateBrandMovie();
		}

		/// <summary>
		/// Whether the game is quitting
		/// </summary>
		public bool IsQuitting
		{
			// Only Quit sets this; the main loop checks it once per frame, so quitting takes
			// effect after the current frame finishes.
			get
			{
				// game is quit if quit has been set
				return quitting;
			}
		}

		/// <summary>
		/// Immediately exits the game
		/// </summary>
		public void Quit()
		{
			// This does not stop the current frame; the main loop exits at its next check and then
			// disposes everything.
			quitting = true;
		}

		/// <summary>
		/// Sets the game state
		/// </summary>
		/// <param name="newState">The new state</param>
		public void SetState(State newState)
		{
			// set state
			state = newState;
		}

		/// <summary>
		/// Called when the interface selects an item
		/// </summary>
		/// <param name="menuItem">The menu item index</param>
		public void InterfaceSelect(int menuItem)
		{
			// delegate input to state
			state.InterfaceSelect(menuItem);
		}

		/// <summary>
		/// Called when the interface cancels selection
		/// </summary>
		public void InterfaceCancel()
		{
			// delegate input to state
			state.InterfaceCancel();
		}

		/// <summary>
		/// Routes interface input from the given controller to the proper places
		/// Returns true if the input was handled.
		/// </summary>
		/// <param name="controller">The controller.</param>
		/// <returns></returns>
		public bool InterfaceInput(Controller controller)
		{
			// delegate input to state
			return state.InterfaceInput(controller);
		}

		/// <summary>
		/// Called when a quick session should be started
		/// </summary>
		public void SessionCountdown()
		{
			// delegate input to state
			state.SessionCountdown();
		}

		/// <summary>
		/// Called when a session should be paused
		/// </summary>
		/// <param name="controller">The controller that requested the pause</param>
		public void SessionPause(Controller controller)
		{
			// delegate input to state
			state.SessionPause(controller);
		}

		/// <summary>
		/// Transitions to game over mode
		/// </summary>
		public void SessionOver()
		{
			// delegate input to state
			state.SessionOver();
		}

		/// <summary>
		/// Updates the game simulation
		/// </summary>
		/// <param name="time">The time step in seconds</param>
		public void Update(double time)
		{
			// load the movie batch?
			if (Globals.BatchM == null)
			{
				// begin loading game movie
				Globals.BatchM = new BatchM();
			}

			// load the interface batch?
			if (Globals.BatchM != null && Globals.BatchM.IsLoaded && Globals.BatchA == null)
			{
				// begin loading high-resolution interface batch
				Globals.BatchA = new BatchA();
			}

			// interface batch loaded?
			if (Globals.BatchA != null && Globals.BatchA.IsLoaded && Globals.BatchB == null)
			{
				// set up the debug renderer effect
				debugRenderer.SetContent(Globals.BatchA.DebugEffect);

				// set size of interface from background image
				Globals.Interface.SetBgSize(Globals.BatchA.Background.Width, Globals.BatchA.Background.Height);

				// begin loading stylized font batch
				Globals.BatchB = new BatchB();
			}

			// batch b loaded?
			if (Globals.BatchB != null && Globals.BatchB.IsLoaded && Globals.BatchC == null)
			{
				// begin loading low-res batch
				Globals.BatchC = new BatchC();
			}

			// batch c loaded?
			if (Globals.BatchC != null && Globals.BatchC.IsLoaded && Globals.BatchD == null)
			{
				// begin loading things that don't always belong
				Globals.BatchD = new BatchD();
			}

			// all batches loaded?
			if (Globals.BatchD != null && Globals.BatchD.IsLoaded && loaded == false)
			{
				// record loaded rather than performing this method call unnecessarily every frame
				loaded = true;
			}

			// verify any batches that may have been lost
			if (Globals.BatchM != null) Globals.BatchM.Verify();
			// Verify is called on every batch that exists, every frame, including batches that
			// have finished loading.
			if (Globals.BatchA != null) Globals.BatchA.Verify();
			if (Globals.BatchB != null) Globals.BatchB.Verify();
			if (Globals.BatchC != null) Globals.BatchC.Verify();
			if (Globals.BatchD != null) Globals.BatchD.Verify();
			// The level is verified alongside the batches because it can exist without having been
			// loaded through this chain.
			if (Globals.Level != null) Globals.Level.Verify();

			// update controllers
			foreach (Controller controller in Globals.Controllers)
				controller.Update(time);

			// update the state
			state.Update(time);

			// update session
			if (Globals.Session != null)
				Globals.Session.Update(time);

			// update interface
			Globals.Interface.Update(time);
		}

		/// <summary>
		/// Renders the game simulation
		/// </summary>
		/// <param name="time">The time step in seconds</param>
		public void Render(double time)
		{
			// render interface first?
			if (InterfaceUnderneath) Globals.Interface.Render();

			// render session
			if (Globals.Session != null)
				Globals.Session.Render(time);

			// render interface after?
			if (!InterfaceUnderneath) Globals.Interface.Render();

			// render interface postprocessing
			Globals.Interface.PostRender();

			// render particles for menus
			if (Globals.Session == null)
				RenderParticles.Render(particleCamera, time);

			// render on top of session
			if (state != null) state.Draw();
		}

		/// <summary>
		/// Disposes game resources
		/// </summary>
		public void Dispose()
		{
			// this is an approximate reversal of game loading order to avoid deletion dependencies

			// dispose all level and session data
			SafeDispose.Dispose(ref debugRenderer);
			// The session is disposed before the level, and both before the batches they draw
			// content from.
			SafeDispose.Dispose(ref Globals.Session);
			SafeDispose.Dispose(ref Globals.Level);
			SafeDispose.Dispose(ref Globals.BatchA);
			SafeDispose.Dispose(ref Globals.BatchB);
			SafeDispose.Dispose(ref Globals.BatchC);
			SafeDispose.Dispose(ref Globals.BatchD);
			SafeDispose.Dispose(ref Globals.BatchM);

			// dispose the storage container
			SafeDispose.Dispose(ref Globals.Storage);
		}

		/// <summary>
		/// Applies configuration options to the game
		/// </summary>
		public void ApplyOptions()
		{
			// Only the volumes are applied here; any other option has to be added here to reach
			// the running game.
			Globals.AudioService.UpdateVolume(Globals.Options.MusicVolume, Globals.Options.SoundVolume);
		}

		//
		// class DebugCamera
		// camera for debug rendering
		//
		private class DebugCamera : IRenderCamera
		{
			// view matrix
			public Matrix ViewMatrix
			{
				// Identity view, so debug geometry is given directly in screen pixels.
				get
				{
					// just return the identity matrix
					return Matrix.Identity;
				}
			}

			// projection matrix
			public Matrix ProjectionMatrix
			{
				// Orthographic pixel projection: 2/1280 = 0.0015625 and -2/720 = -0.0027778, so
				// this assumes a 1280x720 target; the extra parts of -1.00078 and 1.00139 are a
				// half-pixel offset.
				get
				{
					// stolen from spritebatch
					return new Matrix
					{
						M11 = 0.00156249995f,
						M21 = 0.0f,
						M31 = 0.0f,
						M41 =-1.00078130f,
						M12 = 0.0f,
						M22 =-0.00277777785f,
						M32 = 0.0f,
						M42 = 1.00138891f,
						M13 = 0.0f,
						M23 = 0.0f,
						M33 = 1.0f,
						M43 = 0.0f,
						M14 = 0.0f,
						M24 = 0.0f,
						M34 = 0.0f,
						M44 = 1.0f,
					};
				}
			}
		}
	}
}
