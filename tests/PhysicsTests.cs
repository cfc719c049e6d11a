using System;
using System.Linq;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Xunit;

namespace Boost.Tests
{
	// The game's bodies in a running session: the practice cube as a player reaches it, and a small
	// test level (tests/data/physics.level) loaded the same way for geometry the cube lacks.
	public class PhysicsTests
	{
		[Fact]
		public void GatePolesStopAvatarsAndOnlyARightWayCrossingCounts()
		{
			using (var game = PracticeCube())
			{
				// the practice gate stands at (-10,-7), poles at y -5.5 and -8.5, crossed right to left
				Avatar a = Player();
				GameRunner.Fly(a, -6, -5.5f, -15, 0);
				game.Until(() => a.Velocity.X > 0, 1, "bounce off the pole");
				Assert.True(a.Position.X > -9.2f);
				game.Frames(10);

				GameRunner.Fly(a, -13.5f, -7, 20, 0);
				game.Seconds(0.5);
				Assert.True(a.Position.X > -6);
				Assert.Equal(0, a.GateCount);

				GameRunner.Fly(a, -6.5f, -7, -20, 0);
				game.Seconds(0.5);
				Assert.True(a.Position.X < -14);
				Assert.Equal(1, a.GateCount);

				// an activated gate lets avatars through its poles
				GameRunner.Fly(a, -6, -5.5f, -15, 0);
				game.Seconds(0.5);
				Assert.True(a.Position.X < -11);
			}
		}

		[Fact]
		public void TrapHurtsAndKicksTheAvatarsInRangeAndAHealthPackHeals()
		{
			using (var game = PracticeCube())
			{
				// the trap is at (14,-8) with radius 2; C is just out of range
				Avatar a = Player(), b = Globals.Session.AddAvatar(), c = Globals.Session.AddAvatar();
				GameRunner.Fly(a, 12, -8, 0, -5);
				GameRunner.Fly(b, 16.5f, -8, 0, -5);
				GameRunner.Fly(c, 14, -11.6f, 0, -5);
				game.Frame();
				Assert.False(a.IsFullHealth);
				Assert.False(b.IsFullHealth);
				Assert.True(c.IsFullHealth);
				Assert.True(a.Velocity.Y > -1 && b.Velocity.Y > -1);
				Assert.True(c.Velocity.Y < -4);
				game.Hears("Gas_Explosion_Damage");

				// the health pack is at (0,9)
				GameRunner.Fly(a, -3.5f, 9, 10, 0);
				game.Until(() => a.IsFullHealth, 1, "healed");
				Assert.True(a.Position.X > -2.1f);
			}
		}

		[Fact]
		public void BumperBorderAndOtherAvatarsBounceAvatarsBack()
		{
			using (var game = PracticeCube())
			{
				// the bumper is at (16,6) with radius 2
				Avatar a = Player();
				GameRunner.Fly(a, 16, 10, 0, -8);
				game.Until(() => a.Velocity.Y > 0, 1, "bounce off the bumper");
				Assert.True(a.Velocity.Length() > 12);
				game.Hears("Bounce");

				// the screen border's left side is at x = -30
				GameRunner.Fly(a, -26, 0, -20, 0);
				game.Until(() => a.Velocity.X > 0, 1, "bounce off the border");
				game.Frames(10);
				Assert.True(a.Position.X > -29.1f);

				Avatar b = Globals.Session.AddAvatar();
				GameRunner.Fly(a, -4, -2, 6, 0);
				GameRunner.Fly(b, 4, -2, -6, 0);
				float closest = float.MaxValue;
				game.Until(() =>
				{
					closest = Math.Min(closest, (a.Position - b.Position).Length());
					return a.Velocity.X < 0;
				}, 2, "avatars bounce");
				Assert.True(b.Velocity.X > 0);
				Assert.True(closest > 1.7f);
			}
		}

		[Fact]
		public void AvatarRestsOnGroundSwingsADoorAndIsCrushedByABlockAgainstAWall()
		{
			using (var game = PracticeCube(TestLevel()))
			{
				// the hollow frame is drawn as one outline bridged out to a padded box: 4 + 7 vertices
				Assert.Contains(Globals.Level.Artwork.Polygons, p => !p.IsHollow && p.Vertices.Count == 11);
				Assert.DoesNotContain(Globals.Level.Artwork.Polygons, p => p.IsHollow);

				// the floor top is at y = -12; after 2 s the block (4 wide, centre x 10) slides to x 19, into
				// the wall at x = 21. It pushes the avatar freely until there is less than 2 left to the wall.
				Avatar crushed = Player(), resting = Globals.Session.AddAvatar();
				GameRunner.Fly(crushed, 17, -11, 0, 0);
				GameRunner.Fly(resting, 5, -11, 0, 0);

				// the door hangs from (-20,-2) down to y = -10
				Avatar pushing = Globals.Session.AddAvatar();
				Body door = Globals.Level.Bases[3].Body;
				GameRunner.Fly(pushing, -15, -6, -10, 0);
				game.Until(() => door.Rotation < -0.1f, 1, "door swings");
				Assert.True(pushing.Velocity.X > -5);

				game.Until(() => crushed.DeathCount == 1, 8, "crushed");
				Assert.True(Globals.Level.Bases[1].Body.Position.X > 17);
				game.Hears("Crushed");
				Assert.Equal(0, resting.DeathCount);
				Assert.True((resting.Position - new Vector2(5, -11)).Length() < 0.05f);
			}
		}

		[Fact]
		public void CheckpointIsWonByCrossingTriggerFiresAndADespawnedAvatarLeavesThem()
		{
			using (var game = PracticeCube(TestLevel()))
			{
				// checkpoint 0 is the line x = -3 (y -12..-4), checkpoint 1 the line x = 3 (y -2..6)
				Avatar a = Player(), b = Globals.Session.AddAvatar();
				GameRunner.Fly(b, -5.5f, -8, 3, 0);
				game.Until(() => b.Position.X > -3.8f, 1, "touching");
				GameRunner.Fly(b, b.Position.X, -8, -3, 0);
				game.Seconds(0.5);
				Assert.Equal(CheckpointAward.NotYet, b.GetCheckpoint(0));

				GameRunner.Fly(a, -6, -6, 10, 0);
				game.Seconds(0.6);
				Assert.Equal(CheckpointAward.Won, a.GetCheckpoint(0));

				// the trigger (6..8, 8..10) turns the rotator the other way
				Body rotator = Globals.Level.Bases[2].Body;
				Assert.True(rotator.GetAngularVelocity() < 0);
				GameRunner.Fly(b, 3.5f, 9, 5, 0);
				game.Until(() => rotator.GetAngularVelocity() > 0, 1, "trigger");

				// touching checkpoint 1 from the right, then respawning at (0,0) on its left side
				GameRunner.Fly(b, 3.5f, 2, 0, 0);
				game.Frames(2);
				b.Despawn();
				game.Frames(10);
				Assert.True(b.IsActive);
				Assert.Equal(CheckpointAward.NotYet, b.GetCheckpoint(1));
			}
		}

		[Fact]
		public void CheckpointAndTrapOnAMovingBaseActWhereTheBaseCarriesThem()
		{
			using (var game = PracticeCube(TestLevel()))
			{
				// the block's base has its origin at (10,-7.5); it carries the line x = 10 (y -2..1) and a trap at (-12,4)
				Avatar a = Player(), b = Globals.Session.AddAvatar();
				GameRunner.Fly(a, 8, 0, 10, 0);
				GameRunner.Fly(b, -12, 7, 0, -5);
				game.Seconds(0.5);
				Assert.Equal(CheckpointAward.Won, a.GetCheckpoint(0));
				Assert.False(b.IsFullHealth);
				game.Hears("Gas_Explosion_Damage");
			}
		}

		static GameRunner PracticeCube(LevelInfo level = null)
		{
			var game = new GameRunner();
			game.ToPracticeCube(level);
			return game;
		}

		// The test level (copied beside the tests as data/) as a practice cube; the name is relative to the Content folder.
		static LevelInfo TestLevel()
		{
			return new LevelInfo("../data/physics.level", LevelType.PracticeCube, null, null, false, null);
		}


		static Avatar Player()
		{
			return Globals.Session.Avatars.First(a => a != null && !a.IsPracticeDummy);
		}
	}
}
