using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Boost.Engine.Lifetime;
using Boost.Engine.Rendering;
using Microsoft.Xna.Framework.Graphics;

namespace Boost
{
	/// <summary>
	/// State that plays a brand movie at startup
	/// </summary>
	class StateBrandMovie : State, IControllable
	{
		// whether the movie has been initialized
		private bool initialized;

		// allow callbacks
		private object doneLock;

		// whether done
		private bool done;

		/// <summary>
		/// Initializes a new instance of the <see cref="StateBrandMovie"/> class.
		/// </summary>
		public StateBrandMovie()
		{
			// create lock
			doneLock = new object();
		}

		/// <summary>
		/// Called when the movie is complete
		/// </summary>
		public void Done()
		{
			// enter lock
			lock (doneLock)
			{
				// done
				done = true;
			}
		}

		/// <summary>
		/// Updates the game simulation
		/// </summary>
		/// <param name="time">The time step in seconds</param>
		public override void Update(double time)
		{
			// interface not loaded?
			if (Globals.BatchM == null || !Globals.BatchM.IsLoaded)
				return;

			// first run?
			if (!initialized)
			{
				// always respond to skip inputs
				foreach (Controller controller in Globals.Controllers)
					controller.Target = this;

				// begin playing movie
				RenderMovie.Render(RenderMovieAction.Start, this);

				// do not do again
				initialized = true;
			}

			// read inside lock
			lock (doneLock)
			{
				// done?
				if (done)
				{
					// exit
					ExitMovie();
				}
			}
		}

		/// <summary>
		/// Renders the game simulation
		/// </summary>
		public override void Draw()
		{
			// initialized?
			if (initialized)
			{
				// begin rendering movie
				RenderMovie.Render(RenderMovieAction.Render, this);
			}
		}

		/// <summary>
		/// Processes input for an controllable
		/// </summary>
		/// <param name="controller">The controller receiving input active this frame</param>
		/// <returns>False if the controller should be relinquished as the target, true if not</returns>
		public bool Input(Controller controller)
		{
			// exit?
			if (controller.WasPressed(Buttons.Start) || controller.WasPressed(Buttons.A))
			{
				// skip the movie
				ExitMovie();
			}

			// maintain input
			return true;
		}

		/// <summary>
		/// Exits the movie
		/// </summary>
		private void ExitMovie()
		{
			// stop the movie
			RenderMovie.Render(RenderMovieAction.Stop, this);

			// continue with loading
			Globals.Game.SetState(new StateLoadBatchA());
		}
	}
}
