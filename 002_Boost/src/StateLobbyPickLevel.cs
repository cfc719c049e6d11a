using System.Linq;
using Boost.Engine;

namespace Boost
{
	/// <summary>
	/// Interface for picking a level for a lobby
	/// </summary>
	class StateLobbyPickLevel : State
	{
		// the current lobby
		private LobbyData lobby;

		// whether the lobby is multiplayer
		private bool isMultiplayer;

		// the level select screen
		private Screen screen;

		// the difficulty select screen
		private Screen screenDiff;

		// the screen currently shown
		private Screen current;

		// the selected level info
		private LevelInfo info;

		/// <summary>
		/// Initializes a new instance of the <see cref="StateLobbyPickLevel"/> class.
		/// </summary>
		/// <param name="l">The lobby.</param>
		public StateLobbyPickLevel(LobbyData l)
		{
			// grab lobby
			lobby = l;

			// count number of players present
			int numberPlayers = 0;
			// Only present players are counted; a lobby with exactly one present player counts as
			// singleplayer.
			for (int p = 0; p < l.Players.Length; ++p)
				if (l.Players[p].Present)
					++numberPlayers;

			// multiplayer?
			isMultiplayer = (numberPlayers > 1);
		}

		/// <summary>
		/// Called when the interface selects an item
		/// </summary>
		/// <param name="menuItem">The menu item index</param>
		public override void InterfaceSelect(int menuItem)
		{
			// level select screen?
			if (current == screen)
			{
				// select the level
				SelectLevel(menuItem);
				// Return so the state switch inside SelectLevel is not followed by the difficulty
				// check on the same input.
				return;
			}

			// difficulty select screen?
			if (current == screenDiff)
			{
				// select the difficulty
				SelectDifficulty(menuItem);
			}
		}

		/// <summary>
		/// Selects the level from the level select screen
		/// </summary>
		/// <param name="menuItem">The menu item index</param>
		private void SelectLevel(int menuItem)
		{
			// increment for multiplayer (trial mode shows the same two items either way)
			if (isMultiplayer && !XnaGamerServices.IsTrialMode)
				++menuItem;
				
			// increment for trial mode
			if (XnaGamerServices.IsTrialMode)
				menuItem += 2;

			// clip menu item
			if (menuItem > 3) menuItem = 3;

			// check menu item
			switch (menuItem)
			{
				// The cases are the visual slots: 0 is singleplayer, 1 multiplayer, 2 trial and 3
				// credits. The menu index was shifted above to match.
				case 0:
				{
					// singleplayer level
					info = new LevelInfo("/level/singleplayer.level", LevelType.Singleplayer, "singleplayer", LevelInfo.SpColors, isMultiplayer, lobby);
					break;
				}
				case 1:
				{
					// multiplayer level
					info = new LevelInfo("/level/multiplayer.level", LevelType.Multiplayer, "multiplayer", LevelInfo.MpColors, isMultiplayer, lobby);
					break;
				}
				case 2:
				{
					// trial mode level
					info = new LevelInfo("/level/trialmode.level", LevelType.Trial, "singleplayer", LevelInfo.TrialColors, isMultiplayer, lobby);
					break;
				}
				case 3:
				{
					// credits level
					info = new LevelInfo("/level/credits.level", LevelType.Credits, "credits", LevelInfo.CreditsColors, isMultiplayer, lobby);
					break;
				}
			}

			// After the clip, every value from 0 to 3 sets info; info stays null only for a
			// negative index.
			if (info != null)
			{
				// multiplayer goes straight to loading
				if (isMultiplayer)
				{
					// Multiplayer skips the difficulty prompt and keeps the default Normal
					// difficulty from LevelInfo.
					Globals.Game.SetState(new StateLoadLevel(info));
					return;
				}

				// prompt for difficulty
				current = screenDiff;
				// The chosen info is kept while the difficulty screen is shown; cancelling there
				// clears it.
				Globals.Interface.SetScreen(screenDiff);
			}
		}

		/// <summary>
		/// Selects the difficulty from the difficulty select screen
		/// </summary>
		/// <param name="menuItem">The menu item index</param>
		private void SelectDifficulty(int menuItem)
		{
			// check menu item
			switch (menuItem)
			{
				// These indices follow the draw order on the difficulty screen, where index 2 is
				// easy.
				case 2:
				{
					// easy
					info.Difficulty = Difficulty.Easy;
					break;
				}
				case 0:
				{
					// normal
					info.Difficulty = Difficulty.Normal;
					break;
				}
				case 1:
				{
					// hard
					info.Difficulty = Difficulty.Hard;
					break;
				}
			}

			// load the level
			Globals.Game.SetState(new StateLoadLevel(info));
		}

		/// <summary>
		/// Called when the interface cancels selection
		/// </summary>
		public override void InterfaceCancel()
		{
			// level select screen?
			if (current == screen)
			{
				// returns to previous screen
				Globals.Game.SetState(new StateLobby(lobby));
				// Cancelling on the level screen leaves the state; a new StateLobby is built from
				// the same lobby.
				return;
			}

			// return to level select
			info = null;
			// Cancelling on the difficulty screen returns to level select and drops the chosen
			// level.
			current = screen;
			Globals.Interface.SetScreen(screen);
		}

		/// <summary>
		/// Updates the game simulation
		/// </summary>
		/// <param name="time">The time step in seconds</param>
		public override void Update(double time)
		{
			// don't restart backgrounds
			if (screen == null)
			{
				// create the level and difficulty select screens
				screen = new ScreenLobbyPickLevel(isMultiplayer, false);
				// The screens are built on the first update instead of in the constructor, so the
				// interface is switched only once this state is active; the null check prevents
				// rebuilding them each frame.
				screenDiff = new ScreenLobbyPickLevel(isMultiplayer, true);
				current = screen;
				Globals.Interface.SetScreen(screen);
			}
		}
	}
}
