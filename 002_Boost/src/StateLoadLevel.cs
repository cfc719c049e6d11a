using Boost.Engine;
using Boost.Engine.Lifetime;
using Boost.Engine.Xml;

namespace Boost
{
	/// <summary>
	/// A class that loads a level and then moves to the appropriate state
	/// </summary>
	class StateLoadLevel : State
	{
		// whether initialized
		private bool initialized;

		// level info
		private LevelInfo levelInfo;

		// level
		private Level newLevel;

		/// <summary>
		/// Initializes a new instance of the <see cref="StateLoadLevel"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		public StateLoadLevel(LevelInfo info)
		{
			// copy parameters
			levelInfo = info;
		}

		/// <summary>
		/// Updates the game simulation
		/// </summary>
		/// <param name="time">The time step in seconds</param>
		public override void Update(double time)
		{
			// first run?
			if (!initialized)
			{
				// practice level?
				if (levelInfo.LevelType == LevelType.PracticeCube)
				{
					// show the practice cube screen
					Globals.Interface.SetScreen(Pages.LoadPracticeCube);
				}
				else
				{
					// show the level starting screen
					Globals.Interface.SetScreen(Pages.LoadLevel);
				}

				// started background
				Globals.Interface.StartBackground();

				// do not do this again
				initialized = true;
			}

			// check storage
			if (!Globals.Storage.IsLoadComplete)
				return;

			// check high-resolution batch
			if (Globals.BatchD == null || !Globals.BatchD.IsLoaded)
				return;

			// begin opening level
			if (newLevel == null)
			{
				// open the level
				newLevel = Level.Open(levelInfo.Filename);
			}

			// check level loaded
			if (!newLevel.IsLoaded)
				return;

			// another level exists?
			if (Globals.Level != null || Globals.Session != null)
				return;

			// level is ready; fire over to new level
			Globals.Level = newLevel;

			// stop background
			Globals.Interface.StopBackground();

			// practice cube
			if (levelInfo.LevelType == LevelType.PracticeCube)
			{
				// go to practice cube
				Globals.Game.SetState(new StatePracticeCube());
			}
			else
			{
				// go to game start
				Globals.Game.SetState(new StateGameStart(levelInfo));
			}
		}
	}
}
