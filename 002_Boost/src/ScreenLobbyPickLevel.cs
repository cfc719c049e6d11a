using Boost.Engine;
using Boost.Engine.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Boost
{
	/// <summary>
	/// Screen that shows lobby level select options
	/// </summary>
	class ScreenLobbyPickLevel : Screen
	{
		// color of disabled elements
		private const float Disabled = 0.5f;

		// whether the screen is in multiplayer mode
		private bool isMultiplayer;

		// whether the screen is prompting difficulty
		private bool isDifficulty;

		/// <summary>
		/// Whether the background should be displayed
		/// </summary>
		public override bool HasBackground { get { return true; } }

		/// <summary>
		/// The colors of the background
		/// </summary>
		public override InterfaceColors BackgroundColors { get { return InterfaceColors.Blue; } }

		/// <summary>
		/// The elements of the background
		/// </summary>
		public override InterfaceElements BackgroundElements { get { return InterfaceElements.All; } }

		/// <summary>
		/// The number of menu options
		/// </summary>
		public override int MenuOptionCount { get { return isDifficulty ? 3 : (XnaGamerServices.IsTrialMode ? 2 : (isMultiplayer ? 3 : 4)); } }

		/// <summary>
		/// Initializes a new instance of the <see cref="ScreenLobbyPickLevel"/> class.
		/// </summary>
		public ScreenLobbyPickLevel(bool isMultip, bool isDiff)
		{
			// grab isMultiplayer value
			isMultiplayer = isMultip;
			// Two instances are built, one per mode, and this flag stays fixed for each instance's
			// lifetime.
			isDifficulty = isDiff;
		}

		/// <summary>
		/// Returns a token that is used as the key for looking up the currently active menuItem
		/// </summary>
		/// <returns></returns>
		public override object GetMenuToken()
		{
			// The instance itself is the key, so the level and difficulty screens keep separate
			// remembered selections.
			return this;
		}

		/// <summary>
		/// Renders the screen
		/// </summary>
		public override void Render()
		{
			//
			// draw title
			//
			DrawString(FontSize.Font36, 640, 120, (isDifficulty ? "difficulty" : "level select"));

			//
			// draw options
			//
			if (isDifficulty)
			{
				// draw menu items, highlighting if selected
				DrawString(FontSize.Font30, Anchor.Middle, (selection == 2),  640, 290, "easy");
				// The difficulty indices are not in screen order: 0 is normal (the default), 1 is
				// hard and 2 is easy. SelectDifficulty must use the same mapping.
				DrawString(FontSize.Font30, Anchor.Middle, (selection == 0),  640, 340, "normal");
				DrawString(FontSize.Font30, Anchor.Middle, (selection == 1),  640, 390, "hard");
			}
			else if (isTrialMode)
			{
				// draw menu items, highlighting if selected
				DrawString(FontSize.Font30, Anchor.Middle, false, Color.White*Disabled, 640, 260, "singleplayer gauntlet");
				// Options that cannot be picked are drawn dimmed and never highlighted; they take
				// no selection index, so the indices start at the first enabled item.
				DrawString(FontSize.Font30, Anchor.Middle, false, Color.White*Disabled, 640, 320, "multiplayer battle");
				DrawString(FontSize.Font30, Anchor.Middle,  (selection == 0),  640, 380, "trial mode");
				DrawString(FontSize.Font30, Anchor.Middle,  (selection == 1),  640, 440, "credits");
			}
			else if (isMultiplayer)
			{
				// draw menu items, highlighting if selected
				DrawString(FontSize.Font30, Anchor.Middle, false, Color.White*Disabled, 640, 260, "singleplayer gauntlet");
				// In multiplayer, the selection index is one less than the visual slot;
				// StateLobbyPickLevel adds one back.
				DrawString(FontSize.Font30, Anchor.Middle,  (selection == 0),  640, 320, "multiplayer battle");
				DrawString(FontSize.Font30, Anchor.Middle,  (selection == 1),  640, 380, "trial mode");
				DrawString(FontSize.Font30, Anchor.Middle,  (selection == 2),  640, 440, "credits");
			}
			else
			{
				// draw menu items, highlighting if selected
				DrawString(FontSize.Font30, Anchor.Middle, (selection == 0), 640, 260, "singleplayer gauntlet");
				// Four options match MenuOptionCount's value of 4 for a single player in the full
				// game.
				DrawString(FontSize.Font30, Anchor.Middle, (selection == 1), 640, 320, "explore multiplayer");
				DrawString(FontSize.Font30, Anchor.Middle, (selection == 2), 640, 380, "trial mode");
				DrawString(FontSize.Font30, Anchor.Middle, (selection == 3), 640, 440, "credits");
			}

			//
			// draw command buttons
			//
			DrawBBackAAccept();
		}
	}
}
