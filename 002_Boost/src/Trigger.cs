/*
 * A sensor outline that sets its rotator spinning at AngularVelocity on the next Update after an
 * avatar touches it. GetFixtureDef makes it a sensor in the LevelSensor category, so Figure builds
 * it from convex polygons. ReadXml expects base b to be a Rotator but adds the trigger to base 0,
 * so its fixtures sit on that base's body.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Boost.Engine;
using Boost.Engine.Xml;

namespace Boost
{
	class Trigger: Figure, IContactNotify
	{
		public Rotator Rotator;
		public float AngularVelocity;
		bool activated;

		protected override void GetFixtureDef(ref FixtureDef fd)
		{
			fd.isSensor = true;
			fd.userData = this;
			fd.filterCategory = CollisionFilter.LevelSensor;
		}

		public override bool Update(double time)
		{
			if (activated)
			{
				Rotator.Body.SetAngularVelocity(AngularVelocity);
				activated = false;
			}
			return false;
		}

		public override void Reset() {
			activated = false;
		}

		public void BeginContact(Contact contact, Fixture fixture, IContactNotify other)
		{
			if (other is Avatar)
			{
				activated = true;
				Globals.Level.WakeEntity(this);
			}
		}

		public void EndContact(Contact contact, Fixture fixture, IContactNotify other) { }

		public void PreSolve(Contact contact, Fixture fixture, IContactNotify other) { }

		public void PostSolve(Contact contact, Fixture fixture, IContactNotify other) { }

		public static void ReadXml(XmlReader r, Level l, int b)
		{
			Trigger e = new Trigger();
			e.Rotator = (Rotator)l.Bases[b];
			l.AddEntity(0, e);
			// Any rotation value other than clockwise gives the positive, counter-clockwise speed.
			e.AngularVelocity = (r.GetAttribute("rotation") == "clockwise" ? -0.5235988f : 0.5235988f); // 30 degrees/second

			r.ReadStartElement("trigger");
            l.ReadVertices(r, e.Vertices);
			r.ReadEndElement();
		}
	}
}
