/*
 * A dynamic base that swings around Point, pinned to the hinge body of the level's first base by a
 * revolute joint. Its motor has zero speed and a torque cap of 10, so it resists turning but does
 * not stop it. ReadPointXml sets Point, which must happen before BuildPhysics because Point is
 * both the body origin and the joint anchor.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Boost.Engine;
using Boost.Engine.Xml;

namespace Boost
{
	class Hinge: Base
	{
		const float PointSize = 0.1f;

		public Vector2 Point;

		public override void BuildPhysics(Level l, World physics)
		{
			// Create self
			base.BuildPhysics(l, physics);

			Body anchor = l.Bases[0].HingeBody;

			// Create hinge point in anchor absolute
			CircleShape c = new CircleShape();
			c._p = Point;
			c._radius = PointSize;

			FixtureDef fd = new FixtureDef();
			fd.shape = c;
			// CollisionFilter.None marks the marker circle on the anchor.
			fd.filterCategory = CollisionFilter.None;

			anchor.CreateFixture(fd);

			RevoluteJointDef rd = new RevoluteJointDef();
			rd.Initialize(anchor, Body, Point);
			rd.maxMotorTorque = 10f;
			rd.motorSpeed = 0f;
			rd.enableMotor = true;

			physics.CreateJoint(rd);
		}

		protected override void GetBodyDef(ref BodyDef bd)
		{
			bd.type = Box2D.XNA.BodyType.Dynamic;
		}

		public override Vector2 GetOrigin()
		{
			return Point;
		}

		public override int GetCategory()
		{
			return CollisionFilter.LevelDynamic;
		}

		public override void Reset()
		{
			Body.Rotation = 0f;
			Body.Position = Point;
		}

		public override void Update(double time)
		{
			base.Update(time);
			// Gravity is applied here as a force, mass times Globals.Gravity at the centre of
			// mass, and only while the body is awake.
			if (Body.IsAwake())
				Body.ApplyForce(Globals.Gravity * Body.GetMass(), Body.GetWorldCenter());
		}

		public static void ReadXml(XmlReader r, Level l, int b)
		{
			Hinge h = new Hinge();
			// b is replaced with the new base's index, so nested elements, the hinge point among
			// them, attach to this hinge.
			b = l.AddBase(h);

			r.ReadStartElement("hinge");

			l.ReadElements(r, b);

			r.ReadEndElement();
		}

		public static void ReadPointXml(XmlReader r, Level l, int b)
		{
			Hinge h = (Hinge)l.Bases[b];
			h.Point = new Vector2(r.GetSingleAttribute("x"), r.GetSingleAttribute("y"));
			r.ReadStartElement("hingepoint");
			r.ReadEndElement();
		}
	}
}
