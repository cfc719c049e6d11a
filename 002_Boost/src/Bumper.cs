/*
 * Defines a round, extra-bouncy obstacle that plays a sound when an Avatar touches it. ReadXml
 * builds it from a bumper element and registers it with the level. UnTransform shifts its position
 * by the given Base's origin, and BuildPhysics uses that position as the circle's offset on the
 * same Base's body.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using Box2D.XNA;
using Boost.Engine.Xml;

namespace Boost
{
    internal class Bumper : Entity, IContactNotify
    {
        public const float Radius = 2f;
        /// <summary>
        /// A restitution above 1 sends a body away faster than it arrived, here at 2.5 times the
        /// normal speed.
        /// </summary>
        public const float Restitution = 2.5f;

        public Vector2 Position;

        public override void UnTransform(Base b)
        {
            Position -= b.GetOrigin();
        }

        public override void BuildPhysics(Level l, World physics, Base b)
        {
            FixtureDef fixtureDef = new FixtureDef();
            CircleShape circleShape = new CircleShape();
            circleShape._p = Position;
            circleShape._radius = Radius;
            fixtureDef.shape = circleShape;
            fixtureDef.restitution = Restitution;
            fixtureDef.userData = this;
            fixtureDef.filterCategory = b.GetCategory();
            b.Body.CreateFixture(fixtureDef);

            return;
        }

        public static void ReadXml(XmlReader r, Level l, int b)
        {
            Bumper bumper = new Bumper();
            l.AddEntity(b, bumper);
            l.Bumpers.Add(bumper);

            // The attributes are read before ReadStartElement, because that call moves the reader
            // past this element's attributes.
            bumper.Position = new Vector2(r.GetSingleAttribute("x"), r.GetSingleAttribute("y"));

            r.ReadStartElement("bumper");
            r.ReadEndElement();
        }

        public void BeginContact(Contact contact, Fixture fixture, IContactNotify other)
        {
            Avatar a = other as Avatar;
            if (a == null)
            {
                return;
            }

            Globals.AudioService.PlaySound(Position, "Bounce");
        }

        public void EndContact(Contact contact, Fixture fixture, IContactNotify other)
        {
            // Nothing to do.
        }

        public void PreSolve(Contact contact, Fixture fixture, IContactNotify other)
        {
            // Nothing to do.
        }

        public void PostSolve(Contact contact, Fixture fixture, IContactNotify other)
        {
            // Nothing to do.
        }
    }
}
