/*
 * A kinematic level body that turns around its pivot at a constant π/6 rad/s, either clockwise or
 * anticlockwise as the XML says. The body is created with no spin; the first Update after
 * construction or Reset applies the stored speed. ReadXml registers the rotator with the level and
 * reads its child elements under its base index, and a pivot child calls ReadPivotXml with that
 * index.
 */
using System;
using Boost.Engine.Loading;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Boost.Engine.Xml;
using System.Xml;

namespace Boost
{
    /// <summary>
    /// a nice little platform that turns and turns because distracting
    /// </summary>
    class Rotator : Boost.Base
    {
		public Vector2 Pivot;

		public float InitialAngularVelocity;
		private bool initialized = false;

		/// <summary>
		/// π/6 rad/s is 30 degrees per second, so one full turn takes 12 s.
		/// </summary>
		public const float DefaultAngularVelocity = (float)Math.PI / 6f;

		public override void Update(double time)
		{
			base.Update(time);

			// The spin is applied here rather than in GetBodyDef, so it also starts again after
			// Reset.
			if (!initialized)
			{
				Body.SetAngularVelocity(InitialAngularVelocity);
				initialized = true;
			}
		}

		public override void Reset()
		{
			// Puts the body back at angle 0 and stops it; the next Update starts the spin again.
			Body.Rotation = 0;
			Body.SetAngularVelocity(0);
			initialized = false;
		}
        protected override void GetBodyDef(ref BodyDef bd)
        {
            // we're gonna spin it right round
			bd.type = BodyType.Kinematic;
			bd.angularVelocity = 0;
        }
		public override Vector2 GetOrigin()
		{
			return Pivot;
		}
		public override int GetCategory()
		{
			return CollisionFilter.LevelKinematic;
		}

		public static void ReadXml(XmlReader r, Level l, int b)
		{
			Rotator rotator = new Rotator();
			// The incoming b is replaced by the new base's index, so the child elements read below
			// attach to this rotator.
			b = l.AddBase(rotator);
			r.ReadStartElement("rotator");
			l.ReadElements(r, b);
			r.ReadEndElement();
		}

		public static void ReadPivotXml(XmlReader r, Level l, int b)
		{
			Rotator rotator = (Rotator)l.Bases[b];

			rotator.Pivot = new Vector2(r.GetSingleAttribute("x"), r.GetSingleAttribute("y"));
			// Only the exact value "clockwise" gives a negative speed; any other value, or a
			// missing attribute, turns the body the other way.
			rotator.InitialAngularVelocity = (r.GetAttribute("rotation") == "clockwise" ?
				-DefaultAngularVelocity : DefaultAngularVelocity);

			// The attributes are read before ReadStartElement, because that call moves the reader
			// off the element.
			r.ReadStartElement("pivot");
			r.ReadEndElement();
		}
    }
}
