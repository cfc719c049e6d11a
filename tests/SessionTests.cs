/*
 * Plays full game sessions through a GameRunner and checks gameplay rules: the countdown, the
 * camera's route, fog and trap damage at each difficulty, respawns, gates and checkpoints, moving
 * level parts, pad controls, pausing and the trial pause menu. Fly steers avatar 0 each frame by
 * queuing a pad line before the frame runs, and Move teleports a body across a line over two frame
 * pairs so that crossings register. Frame counts are turned into seconds at 60 frames per second,
 * as the divisions by 60.0 show. Globals.Random is seeded wherever a route's timing is asserted.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boost.Tests
{
	public class SessionTests
	{
		/// <summary>
		/// The text that a purchase attempt should make the game emit. It is checked with
		/// game.Heard in the trial test.
		/// </summary>
		internal const string Marketplace = "Marketplace: the store can't be reached; nothing bought, the game stays in trial mode";

		static void Down(GameRunner game, int pad, int times)
		{
			for (int i = 0; i < times; i++)
				game.Press(pad, "DPadDown");
		}

		// Pad 1's player keeps the avatar a little ahead of and below the camera: the D-pad tilts, LT thrusts.
		static void Fly()
		{
			Avatar a = Globals.Session.Avatars[0];
			// The line starts with pad number 1, and the button names for that frame are appended.
			string line = "1";
			if (a.IsActive)
			{
				// The aim point is 3 units right of and 3 below the camera, relative to the
				// avatar.
				Vector2 to = Camera + new Vector2(3, -3) - a.Position;
				// Desired tilt: with to.X = 2 and a velocity of 2.5, 0.3 × (2.5 + 1 − 2.5) = 0.3.
				// The clamp keeps the tilt within ±0.6.
				float dirX = MathHelper.Clamp(0.3f * (2.5f + 0.5f * to.X - a.Velocity.X), -0.6f, 0.6f);
				// The 0.05 dead band stops the tilt from flipping between left and right on every
				// frame.
				if (a.Direction.X < dirX - 0.05f) line += " DPadRight";
				else if (a.Direction.X > dirX + 0.05f) line += " DPadLeft";
				// Thrust while the vertical velocity is below 80% of the vertical gap. For
				// example, with to.Y = −3 it thrusts while falling faster than −2.4.
				if (a.Velocity.Y < 0.8f * to.Y) line += " LeftTrigger";
			}
			// A line is queued even for an inactive avatar, so every frame gets its own input
			// line.
			GamePad.QueueLine(line);
		}

		static float HealthOf(Avatar a)
		{
			// Reads the avatar's private health, which starts at 100, by reflection.
			return (float)typeof(Avatar).GetField("health", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(a);
		}

		// Puts the body on a line (from) and then past it (to), as a fast flight would.
		static void Move(GameRunner game, Avatar a, Vector2 from, Vector2 to)
		{
			a.Position = from;
			// Two frames on each side let the game record the position before and after the line.
			game.Frames(2);
			a.Position = to;
			game.Frames(2);
		}

		static Vector2 Camera { get { return Globals.Session.ScreenBorder.Position; } }

		[Fact]
		public void SingleplayerCountsDownFollowsTheRouteAndCompletesWhenEveryCheckpointIsWon()
		{
			using (var game = new GameRunner(trialMode: false))
			{
				// A fixed seed makes the route timing repeatable, so the frame ranges below hold.
				Globals.Random = new Random(1);
				game.ToSession(1, 0, play: false);
				int countdown = 0;
				for (; !(game.State is StateGame); countdown++)
					game.Frame();
				// The countdown lasts between 3 and 5 seconds.
				Assert.InRange(countdown, 180, 300);
				// The singleplayer cue is not heard while StateGame is reached, only on the frame
				// after.
				Assert.False(game.Heard("singleplayer"));
				game.Frame();
				Assert.True(game.Heard("singleplayer"));

				Avatar a = Globals.Session.Avatars[0];
				float zoom = 1;
				int still = 0, longestStill = 0;
				Vector2 pausedAt = Vector2.Zero;
				// The loop stops after 9000 frames (150 s) if the level never ends.
				for (int f = 0; !(game.State is StateGameOver) && f < 9000; f++)
				{
					Vector2 before = Camera;
					Fly();
					game.Frame();
					zoom = Math.Max(zoom, Globals.Session.ScreenBorder.Zoom);
					// Counts frames in a row in which the camera stands still before the route's
					// end.
					still = (Camera == before && !Globals.Session.ScreenBorder.AtEnd) ? still + 1 : 0;
					if (still > longestStill) { longestStill = still; pausedAt = Camera; }
				}
				Assert.IsType<StateGameOver>(game.State);
				Assert.True(Globals.Session.Results.LevelComplete);
				Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(CheckpointAward.Won, a.GetCheckpoint(i)));
				Assert.Equal(1.25f, zoom, 3);
				Assert.Equal(1f, Globals.Session.ScreenBorder.Zoom, 3);
				// The longest stop lasts about 2 seconds (115–125 frames) near (180, 10).
				Assert.InRange(longestStill, 115, 125);
				Assert.True((pausedAt - new Vector2(180, 10)).Length() < 1);
			}
		}

		/// <summary>
		/// downs is the number of DPadDown presses on the difficulty choice. Two gives fog at 10/3
		/// per second and traps at 10 damage, none gives 10 and 20, and one gives 20 and 50.
		/// </summary>
		[Theory]
		[InlineData(2, 10f / 3, 10f)]
		[InlineData(0, 10f, 20f)]
		[InlineData(1, 20f, 50f)]
		public void DifficultySetsFogAndTrapDamageAndTheAvatarsDeathFailsTheLevel(int downs, float fogPerSecond, float trap)
		{
			using (var game = new GameRunner(trialMode: false))
			{
				game.ToSession(1, 0, downs);
				Avatar a = Globals.Session.Avatars[0];
				a.Position = Globals.Level.Traps[0].Position;
				game.Frame();
				Assert.True(game.Heard("Gas_Explosion_Damage"));
				Assert.Equal(100 - trap, HealthOf(a), 0);

				// This offset from the camera lies in the fog, so 60 frames cost one second's fog
				// damage.
				a.Position = Camera + new Vector2(-27, -10);
				game.Frame();
				float before = HealthOf(a);
				game.Frames(60);
				Assert.Equal(before - fogPerSecond, HealthOf(a), 2);

				// At the camera the avatar is out of the fog, so health stays where the fog left
				// it.
				a.Position = Camera;
				game.Frames(60);
				Assert.Equal(before - fogPerSecond, HealthOf(a), 2);

				a.Position = Camera + new Vector2(-27, -10);
				game.UntilState<StateGameOver>(40);
				Assert.False(a.IsActive);
				Assert.False(Globals.Session.Results.LevelComplete);
			}
		}

		[Fact]
		public void MultiplayerRespawnsTheDeadAtTheCamerasNextCheckpointAndEndsWhenAllAreWon()
		{
			using (var game = new GameRunner(trialMode: false))
			{
				Globals.Random = new Random(1);
				game.ToSession(2, 0);
				Assert.True(game.Heard("multiplayer"));
				Avatar one = Globals.Session.Avatars[0], two = Globals.Session.Avatars[1];
				// The second avatar starts in the fog and dies there while pad 1 flies the first
				// avatar on.
				two.Position = Camera + new Vector2(-27, -10);

				int died = -1, cameraAtCheckpoint = -1, respawned = -1;
				for (int f = 0; !(game.State is StateGameOver) && f < 9000; f++)
				{
					Fly();
					game.Frame();
					if (died < 0 && !two.IsActive) died = f;
					if (cameraAtCheckpoint < 0 && Camera.X >= 70) cameraAtCheckpoint = f;
					if (died >= 0 && respawned < 0 && two.IsActive)
					{
						respawned = f;
						// The dead avatar comes back at (70, 0), the checkpoint that the camera
						// reached.
						Assert.True((two.Position - new Vector2(70, 0)).Length() < 0.5f);
					}
				}
				Assert.InRange(died / 60.0, 20, 21);
				// The respawn comes about 3 seconds (180 frames) after the camera reaches x = 70.
				Assert.InRange(respawned - cameraAtCheckpoint, 178, 182);
				Assert.IsType<StateGameOver>(game.State);
				PlayerResult best = Globals.Session.Results.Results[0];
				Assert.Same(one, best.Avatar);
				Assert.Equal(4, best.Wins);
				Assert.True(two.DeathCount >= 1);
			}
		}

		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		public void TrialAndCreditsEndSevenSecondsAfterTheCameraReachesTheRouteEnd(int item)
		{
			// Item 0 of the level list is the trial and item 1 the credits.
			LevelType type = item == 0 ? LevelType.Trial : LevelType.Credits;
			using (var game = new GameRunner())
			{
				Globals.Random = new Random(1);
				game.ToSession(1, item);
				Assert.Equal(type, Globals.Session.LevelInfo.LevelType);
				int f = 0, atEnd = -1;
				// the player does nothing: the avatar rests on the floor inside the screen's inner area
				for (; Globals.Session.Results == null && f < 6000; f++)
				{
					game.Frame();
					if (atEnd < 0 && Globals.Session.ScreenBorder.AtEnd) atEnd = f;
				}
				// The camera reaches the route's end after 7–8 seconds, and results follow 420
				// frames (7 s) later.
				Assert.InRange(atEnd / 60.0, 7, 8);
				Assert.InRange(f - atEnd, 419, 422);
				Assert.True(Globals.Session.Results.LevelComplete);
				if (type == LevelType.Credits)
					game.UntilState<StateGameOverCredits>();
				else
					game.UntilState<StateGameOver>();
			}
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		public void GatesCountTheRightWayAndArmOutsideSingleplayerTheFirstAcrossWinsAndGainsHealthInMultiplayer(int players)
		{
			using (var game = new GameRunner(trialMode: false))
			{
				game.ToSession(players, 0);
				// With one player, a and other are the same avatar, so the second-player steps are
				// skipped.
				Avatar a = Globals.Session.Avatars[players - 1], other = Globals.Session.Avatars[0];
				Gate gate = Globals.Level.Gates[0];
				// Crossing right to left is the wrong way and does not count. Left to right
				// counts.
				Move(game, a, gate.Position + new Vector2(0.5f, 0), gate.Position - new Vector2(2.5f, 0));
				Assert.Equal(0, a.GateCount);
				Move(game, a, gate.Position - new Vector2(0.5f, 0), gate.Position + new Vector2(2.5f, 0));
				Assert.Equal(1, a.GateCount);
				Assert.True(game.Heard(players == 1 ? "Checkpoint" : "Gates"));
				// Only multiplayer arms a weapon on a gate.
				Assert.Equal(players == 1, a.TargetWeapon == null);

				Checkpoint checkpoint = Globals.Level.Checkpoints[0];
				Vector2 line = (checkpoint.Vertices[0] + checkpoint.Vertices[1]) / 2;
				a.NotifyHit(40);
				if (other != a)
					other.NotifyHit(40);
				Move(game, a, line - new Vector2(0.5f, 0), line + new Vector2(3, 0));
				Assert.Equal(CheckpointAward.Won, a.GetCheckpoint(0));
				// From 60 health, a checkpoint win leaves 59–60 in singleplayer but restores about
				// 24 in multiplayer, giving 83–85.
				Assert.InRange(HealthOf(a), players == 1 ? 59 : 83, players == 1 ? 60 : 85);
				if (players == 1)
					return;
				Move(game, other, line - new Vector2(0.5f, 0), line + new Vector2(3, 0));
				// The second avatar across the same checkpoint only gets Survived.
				Assert.Equal(CheckpointAward.Survived, other.GetCheckpoint(0));

				a.NotifyHit(100);
				// One death out of two avatars does not end the session. The second death does, as
				// a failure.
				game.Frames(30);
				Assert.Null(Globals.Session.Results);
				other.NotifyHit(100);
				game.Frames(30);
				Assert.False(Globals.Session.Results.LevelComplete);
			}
		}

		[Fact]
		public void ThwampsRotatorsWithTriggersHingesBumpersAndHealthPacksAct()
		{
			using (var game = new GameRunner(trialMode: false))
			{
				game.ToSession(1, 0);
				Avatar a = Globals.Session.Avatars[0];
				Thwamp thwamp = Globals.Level.Bases.OfType<Thwamp>().Single();
				Rotator rotator = Globals.Level.Bases.OfType<Rotator>().Single();
				Hinge hinge = Globals.Level.Bases.OfType<Hinge>().Single();
				game.Seconds(1.5);
				// The thwamp reaches y 7 after 1.5 seconds and y 21 after 3 more.
				Assert.Equal(7, thwamp.Body.Position.Y, 0);
				game.Seconds(3);
				Assert.Equal(21, thwamp.Body.Position.Y, 0);
				Assert.True(rotator.Body.GetAngle() < -0.5f);

				a.Position = new Vector2(187.5f, -3.5f); // on the rotator's trigger
				game.Frames(2);
				Assert.True(rotator.Body.GetAngularVelocity() > 0);

				a.Position = hinge.Body.GetWorldCenter() + new Vector2(-5, -1);
				// The right tilt and then A push the avatar into the hinge, which turns it past
				// 0.3 radians.
				game.Hold(1, "DPadRight");
				game.Frames(20);
				game.Press(1, "A");
				game.Frames(30);
				Assert.True(hinge.Body.GetAngle() > 0.3f);

				Bumper bumper = Globals.Level.Bumpers[0];
				a.Position = bumper.Position + new Vector2(0, 4);
				// Dropped from rest 4 units above the bumper, the rebound must be more than twice
				// the falling speed.
				a.KillVelocity();
				float down = 0, up = 0;
				for (int i = 0; i < 90; i++)
				{
					game.Frame();
					down = Math.Min(down, a.Velocity.Y);
					up = Math.Max(up, a.Velocity.Y);
				}
				Assert.True(game.Heard("Bounce"));
				Assert.True(up > -2 * down);

				a.NotifyHit(50);
				a.Position = Globals.Level.Healths[0].Position;
				game.Frame();
				Assert.True(HealthOf(a) > 99);
				a.NotifyHit(50);
				a.Position = Camera;
				// A second visit a few frames later heals nothing, so health stays near 50.
				game.Frames(2);
				a.Position = Globals.Level.Healths[0].Position;
				game.Frame();
				Assert.True(HealthOf(a) < 51);
			}
		}

		[Fact]
		public void PadsRotateThrustBoostChangeTargetFireAndPauseIntoTheLobby()
		{
			using (var game = new GameRunner(trialMode: false))
			{
				game.ToSession(3, 0);
				Avatar a = Globals.Session.Avatars[0];
				game.Hold(1, "LeftTrigger");
				game.Frames(30);
				Assert.True(a.Velocity.Y > 1);
				game.Hold(1, "DPadRight");
				game.Frames(10);
				Assert.True(a.Direction.X > 0.3f);
				game.Frames(60);
				// The D-pad tilts the avatar up to sin(π/3) ≈ 0.87, that is 60°, checked to 1
				// decimal.
				Assert.Equal(Math.Sin(Math.PI / 3), a.Direction.X, 1);
				game.Hold(1, "LeftThumbstickLeft");
				game.Frames(60);
				Assert.True(a.Direction.X < -0.3f);
				game.Release(1);

				game.Press(1, "A");
				Assert.True(game.Heard("Boost"));
				Assert.False(a.NoBoost);
				game.ForgetCues();
				// A second A gives no boost cue.
				game.Press(1, "A");
				Assert.False(game.Heard("Boost"));

				Assert.Equal(1, a.Target);
				string[] next = { "RightShoulder", "LeftShoulder", "B", "X" };
				for (int i = 0; i < next.Length; i++)
				{
					game.ForgetCues();
					game.Press(1, next[i]);
					Assert.True(game.Heard("Target_Select"));
					// Each press switches the target between 2 and 1, starting from 1: 2, 1, 2, 1.
					Assert.Equal(2 - i % 2, a.Target);
				}

				Gate gate = Globals.Level.Gates[0];
				// A right-way gate crossing arms the weapon that RightTrigger then fires.
				Move(game, a, gate.Position - new Vector2(0.5f, 0), gate.Position + new Vector2(2.5f, 0));
				Weapon weapon = a.TargetWeapon;
				Assert.NotNull(weapon);
				game.ForgetCues();
				game.Press(1, "RightTrigger");
				Assert.True(game.Heard(weapon.Sound));

				// Pad 2 can pause the session, and its own presses choose from the pause menu.
				game.Press(2, "Start");
				game.UntilScreen<ScreenGamePaused>();
				game.Press(2, "DPadDown");
				game.Press(2, "A");
				game.UntilState<StateLobby>();
				game.Until(() => Globals.Session == null, 5, "session released");
			}
		}

		[Fact]
		public void StartPausesTheSessionBResumesItAndBackToMainMenuGoesToTheLobby()
		{
			using (var game = new GameRunner(trialMode: false))
			{
				game.ToSession(1, 0);
				State playing = game.State;
				game.Press(1, "Start");
				game.UntilScreen<ScreenGamePaused>();
				Assert.True(game.Heard("Pause"));
				Vector2 paused = Camera;
				game.Frames(60);
				// The camera stays still while the game is paused.
				Assert.Equal(paused, Camera);
				game.Press(1, "B");
				// B resumes the same StateGame object, not a new one.
				game.Until(() => game.State == playing, 5, "the same session");
				game.Frames(120);
				Assert.True(Camera.X > paused.X + 2);

				game.Press(1, "Start");
				game.UntilScreen<ScreenGamePaused>();
				// Here the back-to-main-menu item is reached by DPadUp.
				game.Press(1, "DPadUp");
				game.Press(1, "A");
				game.UntilState<StateLobby>();
				game.Until(() => Globals.Session == null, 5, "session released");
			}
		}

		// Single player trial pause menu: resume, buy game (signed-in pad only), restart, back to main menu.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void InTrialBuyGameIsOfferedToASignedInPadOtherwiseTheSecondItemRestarts(bool signIn)
		{
			using (var game = new GameRunner())
			{
				game.ToSession(1, 0, 0, signIn);
				State playing = game.State;
				game.Seconds(2);
				// The hit makes a restart visible, since a restarted session has full health
				// again.
				Globals.Session.Avatars[0].NotifyHit(30);
				game.Press(1, "Start");
				game.UntilScreen<ScreenGamePaused>();
				State paused = game.State;
				game.ForgetCues();
				game.Press(1, "DPadDown");
				game.Press(1, "A");
				game.Frames(30);
				// A signed-in pad gets the buy item in second place, and its attempt is heard.
				// Otherwise that place restarts the level.
				Assert.Equal(signIn, game.Heard(Marketplace));
				if (signIn)
				{
					Assert.IsType<StateGamePaused>(game.State);
					game.Press(1, "A");
					game.Until(() => game.State == playing, 5, "resumed");
					return;
				}
				Assert.IsType<StateGame>(game.State);
				// A restart builds a new StateGame with the camera back near the start.
				Assert.NotSame(playing, game.State);
				Assert.True(game.Heard("singleplayer"));
				Assert.True(Camera.X < 2);
				Assert.True(Globals.Session.Avatars[0].IsFullHealth);
				// The pause state must be removed from the sign-in listeners once the restart
				// leaves it.
				Assert.DoesNotContain(paused, GameRunner.SignInListeners());
			}
		}
	}
}
