// The practice cube, the lobby and level select, driven by pad lines from the main menu on.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Boost.Tests
{
	public class LobbyTests
	{
		[Fact]
		public void PracticeCubeFliesTakesOtherPadsGivesAWeaponAtTheGateAndBackEndsIt()
		{
			using (var game = new GameRunner())
			{
				game.ToPracticeCube();
				Avatar[] dummies = Globals.Session.Avatars.Where(a => a != null && a.IsPracticeDummy).ToArray();
				Assert.Equal(2, dummies.Length);
				Assert.All(dummies, d => Assert.Same(AvatarColor.PracticeDummy, d.AvatarColor));
				Vector2[] places = dummies.Select(d => d.Position).ToArray();
				Avatar me = AvatarOf(1);
				Assert.True(me.IsActive);

				// the stick tilts left and LT thrusts: across the gate at (-10,-7) from right to left
				game.Hold(1, "LeftThumbstickLeft");
				game.Frames(11);
				game.Hold(1, "LeftThumbstickLeft LeftTrigger");
				game.Frames(9);
				game.Hold(1, "LeftTrigger");
				game.Until(() => me.GateCount == 1, 3, "the gate");
				game.Release(1);
				game.Hears("Gates");
				for (int i = 0; i < 2; i++)
					Assert.True((places[i] - dummies[i].Position).Length() < 0.5f);

				// other pads join with Start or A and leave with B or Back; Start pauses nothing here
				game.Press(2, "Start");
				game.Press(3, "A");
				Assert.NotNull(AvatarOf(2));
				game.Press(3, "Back");
				Assert.Null(AvatarOf(3));

				// RB and LB move the target arrow; RT fires the gate's weapon at it
				game.Press(1, "RightShoulder");
				game.Until(() => me.Target == dummies[1].Index, 1, "the arrow on the second dummy");
				game.Press(1, "LeftShoulder");
				game.Until(() => me.Target == dummies[0].Index, 1, "the arrow on the first dummy");
				Weapon weapon = GameRunner.Field<Weapon>(me, "weapon");
				Vector2 at = me.Position;
				game.Press(1, "RightTrigger");
				game.Hears(weapon.Sound);
				Assert.Null(GameRunner.Field<Weapon>(me, "weapon"));
				// the first dummy takes the effect, or with a teleport swaps places (and the effect) with the player
				if (weapon is WeaponTeleport)
					Assert.True((dummies[0].Position - at).Length() < 0.5f);
				else
					Assert.True(Effects(dummies[0])[weapon.Index] > 0);
				Assert.DoesNotContain(Effects(dummies[1]), t => t > 0);
				game.Press(1, "A");
				game.Hears("Boost");

				// the main pad's B ends practice for everyone
				game.Press(1, "B");
				game.UntilState<StatePracticeInstructions>();
				game.Until(() => Globals.Session == null, 2, "the session freed");
				Assert.Same(Globals.Interface, Globals.Controllers[0].Target);
				Assert.Null(Globals.Controllers[1].Target);
			}
		}

		[Fact]
		public void PracticeDummiesNeverDieAndAFallenPlayerRespawnsAtTheCentre()
		{
			using (var game = new GameRunner())
			{
				game.ToPracticeCube();
				Avatar me = AvatarOf(1), dummy = Globals.Session.Avatars.First(a => a != null && a.IsPracticeDummy);
				me.NotifyHit(1000);
				dummy.NotifyHit(1000);
				// the player starts below the centre and falls; only a respawn puts it back at the centre
				game.Until(() => me.Position.Y > -0.1f, 2, "the player back at the centre");
				Assert.Equal(1, me.DeathCount);
				Assert.True(me.IsActive);
				game.Seconds(1);
				Assert.True(dummy.IsActive);
				Assert.IsType<StatePracticeCube>(game.State);
			}
		}

		[Fact]
		public void LobbyJoinsReadiesSignsInAndChangesColoursThenLevelSelectAndMainPadLeaving()
		{
			using (var game = new GameRunner(storageFolder: SavedOpo("Player1")))
			{
				ToLobby(game);
				Assert.True(Card(game, 1).Present);
				Assert.False(Card(game, 2).Present);

				game.Press(2, "Start");
				Assert.True(Card(game, 2).Present);
				game.Press(2, "A");
				Assert.True(Card(game, 2).Ready);
				game.Press(2, "B");
				Assert.False(Card(game, 2).Ready);
				Assert.True(Card(game, 2).Present);
				game.Press(2, "Back");
				Assert.False(Card(game, 2).Present);
				game.Press(2, "A");
				Assert.Equal("green oto", Card(game, 2).DisplayName);

				// Y: the stand-in signs a profile in on the lowest pad without one
				game.Press(1, "Y");
				game.Press(2, "Y");
				Assert.Equal("player1", Card(game, 1).DisplayName);
				Assert.Equal("player2", Card(game, 2).DisplayName);

				// left from red: grey opo for Player1, who holds the OPO medal; orange for Player2
				game.Press(1, "DPadLeft");
				Assert.Same(AvatarColor.PracticeDummy, Card(game, 1).AvatarColor);
				game.Press(2, "LeftThumbstickLeft");
				game.Press(2, "DPadLeft");
				Assert.Equal("orange oto", Card(game, 2).AvatarColor.Name);
				game.Press(2, "DPadRight");
				Assert.Equal("red oto", Card(game, 2).AvatarColor.Name);

				game.Press(1, "A");
				game.Press(2, "A");
				game.UntilState<StateLobbyPickLevel>();
				game.UntilMenu();

				// B goes back to the same lobby, where nobody is ready; the main pad's player leaving ends it
				game.Press(1, "B");
				ToLobbyState(game);
				Assert.True(Card(game, 2).Present);
				Assert.False(Card(game, 1).Ready);
				game.Press(1, "B");
				game.UntilState<StateMenu>();
				Assert.Same(Globals.Interface, Globals.Controllers[0].Target);
			}
		}

		[Fact]
		public void LobbyLocksReadyPlayersAJoinClearsReadyAndSharedColoursAreReRolled()
		{
			using (var game = new GameRunner())
			{
				ToLobby(game);
				game.Press(2, "A");
				game.Press(2, "DPadLeft");
				Assert.Equal("red oto", Card(game, 2).AvatarColor.Name);

				// a ready player can't change colour or sign in
				game.Press(1, "A");
				game.Press(1, "DPadRight");
				game.Press(1, "Y");
				Assert.Equal("red oto", Card(game, 1).AvatarColor.Name);
				Assert.False(Globals.Controllers[0].IsSignedIn);

				// a pad joining clears everyone's ready; leaving again does too
				game.Press(3, "A");
				Assert.False(Card(game, 1).Ready);
				game.Press(1, "A");
				game.Press(3, "B");
				Assert.False(Card(game, 1).Ready);

				// both red: one is given a free colour, shown for 2.5 s before level select
				game.Press(1, "A");
				game.Press(2, "A");
				Assert.NotEqual(Card(game, 1).AvatarColor, Card(game, 2).AvatarColor);
				Assert.Contains("red oto", new[] { Card(game, 1).AvatarColor.Name, Card(game, 2).AvatarColor.Name });
				game.Seconds(2.3);
				Assert.IsType<StateLobby>(game.State);
				game.UntilState<StateLobbyPickLevel>(0.5);
			}
		}

		[Fact]
		public void ProfileSignedInWhileTheLobbyIsOpenShowsAtOnceOnItsCard()
		{
			using (var game = new GameRunner())
			{
				ToLobby(game);
				Assert.Equal("red oto", Card(game, 1).DisplayName);
				Guide.ShowSignIn(1, false);
				game.Frame();
				Assert.Equal("player1", Card(game, 1).DisplayName);
				Assert.True(Card(game, 1).SignedIn);
				// leaving closes the lobby, which stops listening to sign-ins
				game.Press(1, "B");
				game.UntilState<StateMenu>();
			}
		}

		[Fact]
		public void FullGameSinglePlayerPicksLevelThenDifficultyAndLoadsIntoTheCountdown()
		{
			using (var game = new GameRunner(trialMode: false))
			{
				game.ToLevelSelect(1);
				Assert.Equal(4, Screen(game).MenuOptionCount);
				game.Press(1, "DPadDown");
				Pick(game);
				Assert.Equal(3, Screen(game).MenuOptionCount);

				// B goes back a step, to the levels with the first highlighted: "singleplayer gauntlet", on hard
				game.Press(1, "B");
				game.UntilMenu();
				Assert.Equal(4, Screen(game).MenuOptionCount);
				Pick(game);
				game.Press(1, "DPadDown");
				game.Press(1, "A");
				game.UntilState<StateGameStart>();
				game.Frame();
				Assert.Equal("/level/singleplayer.level", Globals.Session.LevelInfo.Filename);
				Assert.Equal(LevelType.Singleplayer, Globals.Session.LevelInfo.LevelType);
				Assert.Equal(Difficulty.Hard, Globals.Session.LevelInfo.Difficulty);
				game.UntilMenu();
				Assert.IsType<ScreenCountdown>(game.Screen);
			}
		}

		[Fact]
		public void TrialModeWithTwoPlayersPicksTheTrialLevel()
		{
			using (var game = new GameRunner())
			{
				game.ToLevelSelect(2);
				Assert.Equal(2, Screen(game).MenuOptionCount);
				game.Press(1, "A");
				game.UntilState<StateGameStart>();
				game.Frame();
				Assert.Equal(LevelType.Trial, Globals.Session.LevelInfo.LevelType);
				Assert.Equal("/level/trialmode.level", Globals.Session.LevelInfo.Filename);
			}
		}

		// The level select's index is shifted for several players and for trial mode; one player then picks a difficulty,
		// drawn as easy, normal, hard with normal first (down: hard, then easy).
		[Theory]
		[InlineData(true, 1, 1, 2, "Credits", "Easy")]
		[InlineData(true, 1, 2, 0, "Trial", "Normal")]
		[InlineData(false, 1, 1, 1, "Multiplayer", "Hard")]
		[InlineData(false, 2, 0, -1, "Multiplayer", "Normal")]
		[InlineData(false, 2, 2, -1, "Credits", "Normal")]
		public void LevelSelectMapsItemsToLevels(bool trial, int players, int downs, int difficultyDowns, string level, string difficulty)
		{
			using (var game = new GameRunner(trialMode: trial))
			{
				game.ToLevelSelect(players);
				for (int i = 0; i < downs; i++)
					game.Press(1, "DPadDown");
				Pick(game);
				for (int i = 0; i < difficultyDowns; i++)
					game.Press(1, "DPadDown");
				if (difficultyDowns >= 0)
					game.Press(1, "A");
				game.UntilState<StateGameStart>();
				game.Frame();
				Assert.Equal(level, Globals.Session.LevelInfo.LevelType.ToString());
				Assert.Equal(difficulty, Globals.Session.LevelInfo.Difficulty.ToString());
				Assert.Equal(players > 1, Globals.Session.LevelInfo.IsMultiplayer);
			}
		}

		static void ToLobby(GameRunner game)
		{
			game.ToMainMenu();
			game.Press(1, "A");
			ToLobbyState(game);
		}

		static void ToLobbyState(GameRunner game)
		{
			game.UntilState<StateLobby>();
			game.UntilStateListens(1);
		}

		// A and the next screen.
		static void Pick(GameRunner game)
		{
			game.Press(1, "A");
			game.UntilMenu();
		}

		// A save file whose account for the gamertag holds the OPO medal; returns the storage folder.
		static string SavedOpo(string gamertag)
		{
			return GameRunner.SaveFolder("<otodata><account gamertag=\"" + gamertag + "\"><medal name=\"OPO\"/></account></otodata>");
		}

		static Avatar AvatarOf(int pad)
		{
			return Globals.Session.Avatars.FirstOrDefault(a => a != null && a.Controller == Globals.Controllers[pad - 1]);
		}

		// The card as the lobby screen draws it.
		static LobbyPlayer Card(GameRunner game, int pad)
		{
			return GameRunner.Field<LobbyData>(GameRunner.Field<ScreenLobby>(game.State, "screen"), "lobby").Players[pad - 1];
		}

		static Screen Screen(GameRunner game)
		{
			return GameRunner.Field<Screen>(game.State, "current");
		}

		static float[] Effects(Avatar a)
		{
			return GameRunner.Field<float[]>(a, "weaponEffects");
		}
	}
}
