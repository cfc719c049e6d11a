/*
 * Defines a gas trap: a sensor circle that, when an Avatar enters while it is charged, damages and
 * stops each player avatar overlapping the circle, then hides and recharges. BeginContact finds
 * the avatars with a physics AABB query whose callback applies damage by difficulty. It then
 * starts the recharge and wakes the entity for Update and for AwakeRender, which emits smoke once.
 * Update runs the hide animation and the regrowth, and Reset restores the charged, full-size
 * state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml;
using Box2D.XNA;
using Boost.Engine.Xml;
using ProjectMercury;

namespace Boost
{
    internal class Trap : Entity, IContactNotify
    {
        public const float Radius = 2f;
        private const float RechargeDuration = 4f;
        private const float EasyDamage = 10f;
        private const float Damage = 20f;
        private const float HardDamage = 50f;
        private const float SizeChangeRate = 5f;
        private const float AnimationLength = 0.25f;

        public Vector2 Position;

        /// <summary>
        /// Captured in BuildPhysics for use during contacts: the world runs the query, and the Base
        /// turns the local Position into world coordinates.
        /// </summary>
        private Level level;
        private World physics;
        private Base levelBase;
        private float rechargeTime;
        private float visibleSize;
        private float normalizedAnimation;
        private bool triggerParticles;

        public float VisibleSize { get { return visibleSize; } }
        public float NormalizedAnimation { get { return normalizedAnimation; } }

        public Trap()
            : base()
        {
            visibleSize = 1f;
        }

        public override void UnTransform(Base b)
        {
            Position -= b.GetOrigin();
        }

        public override void BuildPhysics(Level l, World p, Base b)
        {
            level = l;
            physics = p;
            levelBase = b;

            FixtureDef fixtureDef = new FixtureDef();
            CircleShape circleShape = new CircleShape();
            circleShape._p = Position;
            circleShape._radius = Radius;
            fixtureDef.shape = circleShape;
            // As a sensor, the trap reports contacts but does not push avatars.
            fixtureDef.isSensor = true;
            fixtureDef.userData = this;
            fixtureDef.filterCategory = CollisionFilter.LevelSensor;
            b.Body.CreateFixture(fixtureDef);
        }

        public override bool Update(double time)
        {
            if (rechargeTime > 0f)
            {
                rechargeTime = Math.Max(0f, rechargeTime - (float)time);
                
                // The hide animation advances over 0.25 seconds (at a 0.1 s step it goes 0, 0.4,
                // 0.8, 1). When it reaches 1, the trap stays invisible for the rest of the
                // recharge.
                normalizedAnimation = Math.Min(1f, normalizedAnimation + (float)time / AnimationLength);
                if (normalizedAnimation == 1f)
                {
                    visibleSize = 0f;
                }
            }
            else
            {
                normalizedAnimation = 0f;

                // After the recharge the trap regrows at 5 per second, so it reaches full size in
                // 0.2 seconds.
                visibleSize = Math.Min(1f, visibleSize + (float)time * SizeChangeRate);
            }

            // True while recharging or still regrowing; false once the trap is fully restored.
            return (rechargeTime > 0f) || (visibleSize < 1f); 
        }

        public override bool AwakeRender(Camera camera)
        {
            if (triggerParticles)
            {
                Vector2 pos = levelBase.Transform(Position);
                RenderParticleTrigger.Render(camera, ParticleType.GasSphereSmoke, pos);
                triggerParticles = false;
            }
            return false;
        }

        public override void Reset()
        {
            rechargeTime = 0f;
            visibleSize = 1f;
            normalizedAnimation = 0f;
            triggerParticles = false;
        }

        public void BeginContact(Contact contact, Fixture fixture, IContactNotify other)
        {
            Avatar a = other as Avatar;
            if (a == null)
            {
                return;
            }

            if (rechargeTime > 0f)
            {
                return;
            }

            Vector2 position = levelBase.Transform(Position);
            AABB aabb = new AABB();
            // The query box encloses the circle, and the callback then tests each avatar against
            // the exact circle.
            aabb.lowerBound = position - new Vector2(Radius, Radius);
            aabb.upperBound = position + new Vector2(Radius, Radius);
            physics.QueryAABB(QueryAABBCallback, CollisionFilter.Player, ref aabb);

            rechargeTime = RechargeDuration;
            Globals.Level.WakeEntity(this);
            
            triggerParticles = true;
            Globals.Level.WakeRender(this);
            
            Globals.AudioService.PlaySound(position, "Gas_Explosion_Damage");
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

        private bool QueryAABBCallback(FixtureProxy fixture)
        {
            Avatar a = fixture.fixture.GetUserData() as Avatar;
            if (a != null)
            {
                // Easy, normal and hard deal 10, 20 and 50 damage; any other difficulty value
                // deals none but still stops the avatar.
                if (a.TestCircle(levelBase.Transform(Position), Radius))
                {
                    switch (Globals.Session.Difficulty)
                    {
                        case Difficulty.Easy:
                            a.NotifyHit(EasyDamage);
                            break;
                        case Difficulty.Normal:
                            a.NotifyHit(Damage);
                            break;
                        case Difficulty.Hard:
                            a.NotifyHit(HardDamage);
                            break;
                    }
                    a.NotifyStop();
                }
            }
            // Returning true keeps the query going, so every overlapping avatar is hit, not just
            // the first.
            return true;
        }

        public static void ReadXml(XmlReader r, Level l, int b)
        {
            Trap trap = new Trap();
            l.AddEntity(b, trap);
            l.Traps.Add(trap);

            trap.Position = new Vector2(r.GetSingleAttribute("x"), r.GetSingleAttribute("y"));

            // The attributes are read before the element is consumed, because ReadStartElement
            // moves past them.
            r.ReadStartElement("trap");
            r.ReadEndElement();
        }
    }
}
