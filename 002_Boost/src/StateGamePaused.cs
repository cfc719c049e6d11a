/*
 * Game state that runs while play is paused. On its first update it points the controller at the
 * interface and builds the pause screen. It also subscribes to sign-in changes, starts menu music
 * and pauses the session. Selections map back to actions by stepping an index through the same
 * optional entries the screen draws: resume, buy, restart, main menu. Every exit goes through
 * LeavePause, which unsubscribes the sign-in handler before switching state.
 */
using System;
using Boost.Engine.Loading;

namespace Boost
{
	class StateGamePaused : State
	{
		private State stateGame;
		private Controller controller;
		private Avatar avatar;
		private ScreenGamePaused screen;
		private bool canBuy = false;

		public StateGamePaused(State sg, Controller c)
		{
			stateGame = sg;
			controller = c;
			// The controller's current target must be an Avatar when pausing starts, or this cast
			// throws.
			avatar = (Avatar)controller.Target;
		}

		public override void Update(double time)
		{
			// Setup runs lazily on the first update, so screen is null until then.
			if (this.screen == null)
			{
				controller.Target = Globals.Interface;

				screen = new ScreenGamePaused(Globals.Session.IsSinglePlayer, avatar.AvatarColor);
				XnaGamerServices.SignInChanged += this.UpdateSignIn;
				// Called once directly so the screen shows a name before any sign-in event fires.
				this.UpdateSignIn(this, System.EventArgs.Empty);
				
				Globals.Interface.SetScreen(screen);
				Globals.AudioService.PlayMenuMusic(Globals.MenuMusic);
				
				Globals.AudioService.PlayMenuSound("Pause");
				Globals.Session.Pause(true, true);
			}
		}

		void UpdateSignIn(object sender, EventArgs e)
		{
			// Without a signed-in profile, the avatar colour's name stands in for the gamer tag.
			string name = controller.IsSignedIn ? controller.GamerTag : avatar.AvatarColor.Name;
			this.canBuy = XnaGamerServices.CanBuyGame(controller);
			this.screen.UpdateAccount(name, this.canBuy);
		}

		public override void InterfaceSelect(int menuItem)
		{
			int index = 0;
			// The checks are not chained with else; once an item matches, later checks compare
			// against higher indices and none matches.
			if (menuItem == index++)
			{
				InterfaceCancel();
			}
			if (XnaGamerServices.IsTrialMode && canBuy)
			{
				if (menuItem == index++)
				{
					XnaGamerServices.BuyGame(controller);
					// After buying, the highlight returns to the first entry.
					Globals.Interface.SetScreenSelected(screen, 0);
				}
			}
			// The restart entry exists only in single player, matching the restart flag passed to
			// the screen.
			if (Globals.Session.IsSinglePlayer)
			{
				if (menuItem == index++)
				{
					avatar.SetController(controller);
					Globals.AudioService.PlayMenuMusic(null);
					Globals.Session.Reset();
					Globals.Session.UnPause();
					if (Globals.Session.IsSinglePlayer)
					{
						Globals.Session.StartGame();
						LeavePause(new StateGame());
					}
					else
					{
						foreach (var a in Globals.Session.Avatars)
						{
							if (a != null)
								a.StartStationKeeping();
						}
						LeavePause(new StateGameStart(null));
					}
				}
			}
			
			// The last entry's index depends on the optional entries; for example, single player
			// without buy gives index 2.
			if (menuItem == index++)
			{
				GameSession.KillSession();
				LeavePause(new StateLobby(Globals.Session.LevelInfo.Lobby));
			}
		}

		public override void InterfaceCancel()
		{
			avatar.SetController(controller);
			Globals.AudioService.PlayMenuMusic(null);
			LeavePause(stateGame);
		}

		private void LeavePause(State newState)
		{
			XnaGamerServices.SignInChanged -= this.UpdateSignIn;
			Globals.Game.SetState(newState);
		}
	}
}
