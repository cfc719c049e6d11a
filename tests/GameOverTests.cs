/*
 * Drives the game through GameRunner from the menus into sessions and on to game over, then checks
 * the results, medal pop-ups, the saved file, the credits, the trial offer and restarts. The tests
 * share no state among themselves: each builds its own GameRunner inside a using block, and most
 * read private fields of the game through GameRunner.Field. The static helpers at the end carry
 * the common steps. They fly an avatar over the checkpoints, wait for the game-over screen in
 * three stages, hold an avatar in the fog until it dies, and poll the save file that the storage
 * thread writes.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Boost.Tests
{
	// Game over, medals, credits and trial (jobs J13-J15): sessions reached through the menus as a player would.
	public class GameOverTests
	{
		[Fact]
		public void CompletedSingleplayerShowsResultsAndItsMedalsAreSavedAndShownOnTheMedalsScreen()
		{
			// Declared outside the first using so that the second runner can open the same storage
			// after the first game is disposed.
			string folder;
			using (var game = new GameRunner(trialMode: false))
			{
				folder = game.StorageFolder;
				game.ToSession(1, 0, 0, true);
				CrossCheckpoints(game, Globals.Session.Avatars[0]);
				// IsFinishedMedals turning false means a medal pop-up has started to show.
				game.Until(() => !Globals.Interface.IsFinishedMedals(), 5, "a medal pop-up");
				UntilGameOverScreen(game, 20);
				Assert.True(Globals.Session.Results.LevelComplete);
				Assert.Equal("0 of 6 gates", Globals.Session.Results.Results[0].DisplayDesc);
				Assert.Equal(GameOverTitle.Logo, GameRunner.Field<object>(GameRunner.Field<object>(game.State, "screen"), "title"));
				Assert.Equal(GameOverStatistics.Gates, GameRunner.Field<object>(GameRunner.Field<object>(game.State, "screen"), "statistics"));
				// Waiting for SpNoBoosting also waits for the write to finish, so the checks that
				// follow see the whole file.
				string saved = Saved(game, "SpNoBoosting");
				Assert.Contains("<account gamertag=\"Player1\">", saved);
				Assert.Contains("<medal name=\"SpCompletedNormal\" />", saved);

				game.Press(1, "B");
				game.UntilState<StateLobby>();
				game.UntilStateListens(1);
				LobbyPlayer player = Lobby(game).Players[0];
				Assert.True(player.Present && !player.Ready);
			}

			// a new start reads the medals back and the medals screen shows them
			using (var game = new GameRunner(trialMode: false, storageFolder: folder))
			{
				// From the main menu, two downs reach the third item, the medals entry.
				game.ToMainMenu();
				game.Press(1, "DPadDown");
				game.Press(1, "DPadDown");
				game.Press(1, "A");
				game.UntilState<StateMenuMedals>();
				// The account is only set some frames after the medals state starts, so the test
				// waits for it before casting.
				game.Until(() => GameRunner.Field<object>(GameRunner.Field<object>(game.State, "screen"), "account") != null, 10, "an account on the medals screen");
				var account = (AccountData)GameRunner.Field<object>(GameRunner.Field<object>(game.State, "screen"), "account");
				Assert.Equal("Player1", account.GamerTag);
				Assert.Contains(MedalName.SpCompletedNormal, account.Medals);
				Assert.Contains(MedalName.SpNoBoosting, account.Medals);
			}
		}

		[Fact]
		public void TrialGameOverOffersBuyGameToTheSignedInPadAndTheGameStaysInTrial()
		{
			using (var game = new GameRunner())
			{
				game.ToSession(1, 0, 0, true);
				Assert.Equal(LevelType.Trial, Globals.Session.LevelInfo.LevelType);
				// The state object is kept so that resuming can be detected by reference, because
				// the paused screen runs under the same state.
				State playing = game.State;
				game.Press(1, "Start");
				game.UntilScreen<ScreenGamePaused>();
				game.Press(1, "B");
				game.Until(() => game.State == playing, 5, "resumed");
				UntilGameOverScreen(game, 30);
				Assert.True(Globals.Session.Results.LevelComplete);
				Assert.Equal(GameOverTitle.None, GameRunner.Field<object>(GameRunner.Field<object>(game.State, "screen"), "title"));
				// Clears the cue log so that Heard only sees cues from the press that follows.
				game.ForgetCues();
				game.Press(1, "A");
				Assert.True(game.Heard(SessionTests.Marketplace));
				Assert.True(Guide.IsTrialMode);
				Assert.IsType<StateGameOver>(game.State);
				// After the offer the game stays in trial and on game over, with the first option
				// still highlighted.
				Assert.Equal(0, Globals.Interface.GetMenuSelected());

				game.ForgetCues();
				game.Press(1, "DPadDown");
				game.Press(1, "A");
				game.UntilState<StateLobby>();
				game.Hears("menu1");                           // the pause's menu music was let go on resume
			}
		}

		[Fact]
		public void CompletedCreditsPlayTheSkippableSequenceAndUnlockOpoForTheSurvivor()
		{
			using (var game = new GameRunner(trialMode: false))
			{
				// One signed-in player on the fourth level item, with no downs on the difficulty
				// menu.
				game.ToSession(1, 3, 0, true);
				game.UntilState<StateGameOverCredits>(30);
				Assert.True(game.Heard("credits"));
				Assert.Contains("<account gamertag=\"Player1\">", Saved(game, "<medal name=\"OPO\" />"));

				// the logo holds from 3 s to 8 s and the text for 10 s after that; A and B cut both short
				game.Seconds(3.5);
				// At 3.5 s the logo is showing, so A cuts the logo short; 1.5 s later B cuts the
				// text short. Reaching the lobby within 1.5 s shows that both skips took effect.
				game.Press(1, "A");
				game.Seconds(1.5);
				game.Press(1, "B");
				game.UntilState<StateLobby>(1.5);

				game.UntilStateListens(1);
				// Steps through the colours at most five times and stops early once the grey opo
				// colour comes up, which only an OPO holder can pick.
				for (int i = 0; i < 5 && Lobby(game).Players[0].AvatarColor != AvatarColor.PracticeDummy; i++)
					game.Press(1, "DPadRight");
				Assert.Same(AvatarColor.PracticeDummy, Lobby(game).Players[0].AvatarColor);
			}
		}

		// Rules under the jobs: OPO needs a survivor and not Easy (a death after the camera's end still completes the
		// credits); a medal already owned isn't shown or saved again; without a signed-in pad a failed trial offers restart.
		[Theory]
		[InlineData(2, false)]
		[InlineData(0, true)]
		public void CreditsGiveNoOpoOnEasyOrToTheDead(int difficulty, bool die)
		{
			using (var game = new GameRunner(trialMode: false))
			{
				// Two downs pick Easy with a survivor. Zero downs keep the default difficulty, but
				// the avatar dies.
				game.ToSession(1, 3, difficulty, true);
				if (die)
					KeepInFog(game);
				game.UntilState<StateGameOverCredits>(30);
				Assert.True(Globals.Interface.IsFinishedMedals());
				// No account in storage means no medal was recorded for this run.
				Assert.Empty(Globals.Storage.StorageData.Accounts);
			}
		}

		[Fact]
		public void AMedalAlreadySavedIsNotShownOrSavedAgain()
		{
			// The save already holds SpCompletedNormal for Player1, so only SpNoBoosting is new.
			string folder = GameRunner.SaveFolder("<otodata><account gamertag=\"Player1\"><medal name=\"SpCompletedNormal\"/></account></otodata>");
			using (var game = new GameRunner(trialMode: false, storageFolder: folder))
			{
				game.ToSession(1, 0, 0, true);
				CrossCheckpoints(game, Globals.Session.Avatars[0]);
				game.Until(() => !Globals.Interface.IsFinishedMedals(), 5, "a medal pop-up");
				var shown = (ScreenMedal)GameRunner.Field<object>(Globals.Interface, "medalScreen");
				// An empty queue while SpNoBoosting shows means it was the only medal to display.
				Assert.Empty((System.Collections.IList)GameRunner.Field<object>(Globals.Interface, "medalQueue"));
				Assert.Equal(MedalName.SpNoBoosting, ((Medal)GameRunner.Field<object>(shown, "medal")).Name);
				game.UntilState<StateGameOver>(20);
				// Split gives two parts only when the name appears exactly once. For example, "a X
				// b" splits into "a " and " b".
				Assert.Equal(2, Saved(game, "SpNoBoosting").Split("SpCompletedNormal").Length); // once
			}
		}

		[Fact]
		public void FailedTrialWithoutASignedInPadOffersRestart()
		{
			using (var game = new GameRunner())
			{
				// One down on the difficulty menu, and no sign-in, so no pad can be offered the
				// marketplace.
				game.ToSession(1, 0, 1, false);
				KeepInFog(game);
				UntilGameOverScreen(game, 5);
				State over = game.State;
				game.ForgetCues();
				game.Press(1, "A");
				Assert.False(game.Heard(SessionTests.Marketplace));
				game.UntilState<StateGame>(2);
				// Two more frames let the old game-over state detach; after that it is no longer
				// among the sign-in listeners.
				game.Frames(2);
				Assert.DoesNotContain(over, GameRunner.SignInListeners());
				Assert.True(game.Heard("singleplayer"));
				Assert.True(Globals.Session.Avatars[0].IsActive && Globals.Session.Avatars[0].IsFullHealth);
				// The restart puts the screen border back near its start, to the left of x = 1.
				Assert.True(Globals.Session.ScreenBorder.Position.X < 1);
			}
		}

		[Fact]
		public void CompletedMultiplayerGivesTheWinnerItsMedalsAndAFailedOneRestartsWithACountdown()
		{
			using (var game = new GameRunner(trialMode: false))
			{
				// With two players the level is chosen without a difficulty menu.
				game.ToSession(2, 0, 0, true);
				Avatar winner = Globals.Session.Avatars[0];
				CrossCheckpoints(game, winner);
				UntilGameOverScreen(game, 10);
				Assert.Same(winner, Globals.Session.Results.Results[0].Avatar);
				Assert.Equal(GameOverTitle.Winner, GameRunner.Field<object>(GameRunner.Field<object>(game.State, "screen"), "title"));
				// Waits for all pop-ups to finish so that the save holds every medal before it is
				// read.
				game.Until(() => Globals.Interface.IsFinishedMedals(), 10, "the medal pop-ups");
				Assert.Contains("<medal name=\"MpWonGame\" />", Saved(game, "MpAllCheckpoints"));

				// back in the lobby both ready again; this time nobody moves and both die
				game.Press(1, "B");
				game.UntilState<StateLobby>();
				game.UntilStateListens(1);
				game.Press(1, "A");
				game.Press(2, "A");
				game.UntilState<StateLobbyPickLevel>();
				game.UntilMenu();
				game.Press(1, "A");
				game.UntilState<StateGame>();
				// A long limit, because both idle avatars have to die before game over.
				UntilGameOverScreen(game, 60);
				Assert.False(Globals.Session.Results.LevelComplete);
				game.Press(1, "A");
				// A on a failed game over goes through the countdown state before play.
				game.UntilState<StateGameStart>(2);
				game.UntilState<StateGame>(10);
				Assert.True(Globals.Session.Avatars[0].IsActive && Globals.Session.Avatars[1].IsActive);
			}
		}

		// Moves the avatar's body over each checkpoint line from its left, a frame per half metre.
		static void CrossCheckpoints(GameRunner game, Avatar avatar)
		{
			foreach (Checkpoint c in Globals.Level.Checkpoints)
			{
				// The midpoint of the checkpoint's first two vertices.
				Vector2 middle = (c.Vertices[0] + c.Vertices[1]) * 0.5f;
				// Covers x offsets from -1.5 to 1.5 in steps of 0.5, seven positions, with one
				// frame at each and zero velocity.
				for (float x = -1.5f; x < 2; x += 0.5f)
				{
					GameRunner.Fly(avatar, middle.X + x, middle.Y, 0, 0);
					game.Frame();
				}
			}
		}

		static void UntilGameOverScreen(GameRunner game, double seconds)
		{
			// First the state, then its screen object, then the menu taking input. Each step can
			// lag the one before.
			game.UntilState<StateGameOver>(seconds);
			game.Until(() => GameRunner.Field<object>(game.State, "screen") != null, 5, "the game-over screen");
			game.UntilMenu();
		}

		// Holds the avatar in the band outside the inner screen area, where it loses health, until it dies.
		static void KeepInFog(GameRunner game)
		{
			Avatar avatar = Globals.Session.Avatars[0];
			// Re-placed every frame so the avatar cannot drift out of the fog. The wait ends once
			// the avatar is inactive.
			game.Until(() => { GameRunner.Fly(avatar, Globals.Session.ScreenBorder.Position.X, Globals.Session.ScreenBorder.Position.Y + 15, 0, 0); return !avatar.IsActive; }, 15, "death in the fog");
		}

		static LobbyData Lobby(GameRunner game)
		{
			return (LobbyData)GameRunner.Field<object>(game.State, "lobby");
		}


		// The save file once the storage thread has written it with the given text.
		static string Saved(GameRunner game, string text)
		{
			// Up to 500 tries, sleeping 10 ms after each failed one, so the wait is about five
			// seconds of real time.
			for (int i = 0; i < 500; i++, System.Threading.Thread.Sleep(10))
			{
				try
				{
					string saved = File.ReadAllText(game.SaveFile);
					// Checks for the closing tag so that a half-written file is not taken as the
					// saved one.
					if (saved.Contains(text) && saved.TrimEnd().EndsWith("</otodata>"))
						return saved;
				}
				catch (IOException)
				{
				}
			}
			// Reached only when no try found both the text and a complete file.
			throw new TimeoutException("otodata.xml without " + text);
		}
	}
}
