/*
 * Defines the base for level entities as a set of no-op virtual hooks, and a health pickup built
 * on it. The pickup is read from XML into the level, made relative to its base, then attached as a
 * sensor fixture on the base's body. An avatar touching the sensor gets health once, and the
 * pickup wakes for update and render. It then shrinks away while Update hands out a short particle
 * budget that AwakeRender turns into particle bursts, until Reset restores it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using System.Xml;
using Boost.Engine.Xml;

namespace Boost
{
    abstract class Entity
    {
        public virtual void UnTransform(Base b)
        {
        }

        public virtual void BuildPhysics(Level l, World physics, Base b)
        {
        }

        public virtual bool Update(double time)
        {
            return false;
        }

        public virtual bool AwakeRender(Camera camera)
        {
            return false;
        }

        public virtual void Render(Camera camera, Base b, RenderDebug2D d)
        {
        }

        public virtual void Reset()
        {
        }
    }

    class Health : Entity, IContactNotify
    {
        public const float HalfSize = 1.5f;
        public const float HalfSensorSize = 1f;

        public const float ScaleRate = 5f;

        public const float TriggerParticlesTime = 0.5f;
        public const float TriggerRate = 0.05f;

        Base levelBase;
        public Vector2 Position;

        bool isConsumed;

        float visibleScale;
        public float VisibleScale { get { return visibleScale; } }

        float triggerParticles;
        float toTriggerParticles;

        public Health()
        {
            visibleScale = 1;
        }

        /// <summary>
        /// Registers the pickup twice, as an entity of base b and in the level's health list, reads
        /// the x and y attributes, then consumes the empty health element.
        /// </summary>
        public static void ReadXml(XmlReader r, Level l, int b)
        {
            Health h = new Health();
            l.AddEntity(b, h);
            l.Healths.Add(h);

            h.Position = new Vector2(r.GetSingleAttribute("x"), r.GetSingleAttribute("y"));

            r.ReadStartElement("health");
            r.ReadEndElement();
        }

        public override void UnTransform(Base b)
        {
            // Keeps the position relative to the base origin; AwakeRender passes this relative
            // position through the base's Transform.
            Position -= b.GetOrigin();
        }

        public override void BuildPhysics(Level l, World physics, Base b)
        {
            levelBase = b;

            PolygonShape sensor = new PolygonShape();
            // A 2 by 2 box centred on Position.
            sensor.SetAsBox(HalfSensorSize, HalfSensorSize, Position, 0);

            FixtureDef sensorFix = new FixtureDef();
            sensorFix.shape = sensor;
            sensorFix.isSensor = true;
            sensorFix.userData = this;
            sensorFix.filterCategory = CollisionFilter.LevelSensor;

            b.Body.CreateFixture(sensorFix);
        }

        public override void Reset()
        {
            isConsumed = false;

            visibleScale = 1;
            triggerParticles = 0;
            toTriggerParticles = 0;
        }

        public override bool Update(double time)
        {
            // Shrinks at ScaleRate per second, so the scale falls from 1 to 0 in 0.2 s.
            visibleScale = Math.Max(0, visibleScale - (float)time * ScaleRate);

            // Moves at most one frame's time from the remaining particle budget into the pending
            // amount; the method returns true while either scale or budget remains.
            float tpTime = Math.Max(0, Math.Min(triggerParticles, (float)time));
            triggerParticles -= tpTime;
            toTriggerParticles += tpTime;

            return (visibleScale > 0 || triggerParticles > 0);
        }

        public override bool AwakeRender(Camera camera)
        {
            // Emits one burst per TriggerRate of pending time and keeps the remainder, so the 0.5
            // s budget yields about 10 bursts in all.
            while (toTriggerParticles >= TriggerRate)
            {
                toTriggerParticles -= TriggerRate;

                Vector2 tpos = levelBase.Transform(Position);
                RenderParticleTrigger.Render(camera, ParticleType.HealthPowerup, tpos);
            }

            return triggerParticles > 0;
        }

        #region IContactNotify Members

        public void BeginContact(Contact contact, Fixture fixture, IContactNotify other)
        {
            Avatar avatar = other as Avatar;
            // Only an avatar triggers the pickup, and only once until Reset clears isConsumed.
            if (avatar != null && !isConsumed)
            {
                avatar.NotifyHealth(100);
                avatar.NotifyHealthPickup();
                isConsumed = true;
                Globals.Level.WakeEntity(this);
                triggerParticles = TriggerParticlesTime;
                Globals.Level.WakeRender(this);
            }
        }

        public void EndContact(Contact contact, Fixture fixture, IContactNotify other)
        {
        }

        public void PreSolve(Contact contact, Fixture fixture, IContactNotify other)
        {
        }

        public void PostSolve(Contact contact, Fixture fixture, IContactNotify other)
        {
        }

        #endregion
    }
}
