/*
 * A gate made of two solid pole circles with a sensor edge between them, passed when an avatar
 * crosses the edge in one direction. ReadXml sets the position and angle and calls
 * CalculateVectors, which BuildPhysics needs for the pole offsets. BeginContact records avatars
 * that touch the sensor from the back, and EndContact activates the gate when a recorded avatar
 * leaves on the front. Update then fades the gate out, and in the tutorial it restores the gate
 * after a delay.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Boost.Engine;
using Boost.Engine.Xml;

namespace Boost
{
	class Gate : Entity, IContactNotify
	{
		public const float Width = 3f;
		public const float PoleRadius = 0.1f;
		public const float ClipRadius = 3.5f;
		public const float InterpRate = 5f;

		public const float TutorialResetTime = 3f;



		public Vector2 Position;
		public float Angle;



		Vector2 halfWidth;
		Vector2 halfWidthNormal;
		Vector2 direction;
		/// <summary>
		/// Indices of avatars that entered the sensor from behind. Cleared on Reset and on
		/// activation.
		/// </summary>
		Boost.Engine.Calculate.Set32 contacts;
		int weapon;
		bool activated;
		float interpVisible;
		float tutorialReset;

		public float InterpVisible { get { return interpVisible; } }
		/// <summary>
		/// Null in single player. Otherwise it is the weapon that Reset picked at random.
		/// </summary>
		public Weapon Weapon { get { return Globals.Session.IsSinglePlayer ? null : Weapon.Weapons[weapon]; } }

		public Gate()
		{
			interpVisible = 1f;
		}

		public override void UnTransform(Base b)
		{
			Position -= b.GetOrigin();
		}

		public override void BuildPhysics(Level l, World physics, Base b)
		{
			CircleShape s = new CircleShape();
			s._p = Position + halfWidth;
			s._radius = PoleRadius;

			FixtureDef fd = new FixtureDef();
			fd.shape = s;
			fd.density = 1f;
			fd.userData = this;
			fd.filterCategory = b.GetCategory();

			b.Body.CreateFixture(fd);

			s = new CircleShape();
			s._p = Position - halfWidth;
			s._radius = PoleRadius;

			fd = new FixtureDef();
			fd.shape = s;
			fd.density = 1f;
			fd.userData = this;
			fd.filterCategory = b.GetCategory();

			b.Body.CreateFixture(fd);

			EdgeShape es = new EdgeShape();
			es.Set(Position + halfWidth, Position - halfWidth);

			fd = new FixtureDef();
			fd.shape = es;
			fd.isSensor = true;
			fd.userData = this;
			fd.filterCategory = CollisionFilter.LevelSensor;

			b.Body.CreateFixture(fd);

			Reset();
		}

		public Vector2 GetHalfWidth() { return halfWidth; }

		public Vector2 GetHalfWidthNormal() { return halfWidthNormal; }

		public Vector2 GetDirection() { return direction; }

		public void CalculateVectors()
		{
			// Example: Angle 0 gives halfWidth (1.5, 0) and direction (0, 1), which is the
			// half-width turned a quarter turn counter-clockwise.
			halfWidth = new Vector2((float)Math.Cos(Angle), (float)Math.Sin(Angle)) * Gate.Width * 0.5f;
			halfWidthNormal = Vector2.Normalize(halfWidth);
			direction = Vector2.Normalize(new Vector2(-halfWidth.Y, halfWidth.X));
		}

		public override void Reset()
		{
				contacts.Clear();
				activated = false;
				interpVisible = 1f;
				weapon = Globals.Random.Next(Weapon.Weapons.Length);
				tutorialReset = 0f;
		}

		public override bool Update(double time)
		{
			bool requestWork = false;

			// With InterpRate 5, a full fade in either direction takes 0.2 seconds of updates.
			if (activated)
				interpVisible = Math.Max(0f, interpVisible - (float)time * InterpRate);
			else
				interpVisible = Math.Min(1f, interpVisible + (float)time * InterpRate);

			requestWork = requestWork || (interpVisible > 0f && interpVisible < 1f);
			
			// After TutorialResetTime seconds active, Reset deactivates the gate and picks a new
			// weapon. interpVisible is then set to 0 so the gate fades back in.
			if (activated && Globals.Session.IsTutorial && tutorialReset < TutorialResetTime)
			{
				tutorialReset = Math.Min(TutorialResetTime, tutorialReset + (float)time);
				if (tutorialReset >= TutorialResetTime)
				{
					Reset();
					interpVisible = 0f;
				}
				requestWork = true;
			}

			return requestWork;
		}

		public void BeginContact(Contact contact, Fixture fixture, IContactNotify other)
		{
			Avatar a = other as Avatar;
			if (a != null && !activated && fixture.IsSensor() && Vector2.Dot(a.Position - Position, GetDirection()) < 0)
				contacts.Add(a.Index);
		}

		public void EndContact(Contact contact, Fixture fixture, IContactNotify other)
		{
			Avatar a = other as Avatar;

			if (Globals.Session == null)
				return;

			if (a != null && !activated && fixture.IsSensor() && contacts.Contains(a.Index))
			{
				// Leaving on the front side after entering from behind means the avatar crossed.
				// An avatar that leaves back the way it came only has its record dropped below.
				if (Vector2.Dot(a.Position - Position, GetDirection()) > 0)
				{
					activated = true;
					Globals.Level.WakeEntity(this);

					if (Globals.Session.IsSinglePlayer)
						Globals.AudioService.PlaySound(a.Position, "Checkpoint");
					else
						Globals.AudioService.PlaySound(a.Position, "Gates");

					a.NotifyGate(this);
					contacts.Clear();
				}
				contacts.Remove(a.Index);
			}
		}

		public void PreSolve(Contact contact, Fixture fixture, IContactNotify other)
		{
			// don't bump into the line that isn't there...
			if (activated && !fixture.IsSensor())
				contact.SetEnabled(false);
		}

		public void PostSolve(Contact contact, Fixture fixture, IContactNotify other) { }

		public static void ReadXml(XmlReader r, Level l, int b)
		{
			Gate e = new Gate();

			// The gate is registered with the level before its fields are read. CalculateVectors
			// must run before BuildPhysics, or both poles sit at Position.
			l.AddEntity(b, e);
			l.Gates.Add(e);

			e.Position = new Vector2(r.GetSingleAttribute("x"), r.GetSingleAttribute("y"));
			e.Angle = r.GetSingleAttribute("angle");
			e.CalculateVectors();

			r.ReadStartElement("gate");

			r.ReadEndElement();
		}
	}
}
