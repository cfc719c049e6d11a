/*
 * Holds a physics body plus the entities attached to it, and lets that body be paused and later
 * resumed with its velocities. BuildPhysics must run before Update, Freeze or Transform, since
 * they use Body. It creates the body, has each entity add its fixtures, and leaves the base frozen
 * so that the next Update wakes it. Freeze saves the velocities and puts the body to sleep, and
 * the next Update restores them and wakes it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Boost.Engine;

namespace Boost
{
    abstract class Base
    {
        public List<Entity> Entities;
        public Body Body;
        public Body HingeBody;

        /// <summary>
        /// Set by Freeze and by BuildPhysics, and cleared by the first Update that follows.
        /// </summary>
        bool frozen;
        float frozenAngularVelocity;
        Vector2 frozenLinearVelocity;

        public Base()
        {
            Entities = new List<Entity>();
        }

        public virtual void Update(double time)
        {
            if (frozen)
            {
                Body.SetAngularVelocity(frozenAngularVelocity);
                Body.SetLinearVelocity(frozenLinearVelocity);
                Body.SetAwake(true);
                frozen = false;
            }
        }

        public virtual void Render(RenderDebug2D d)
        { }

        public virtual void Reset()
        { }

        public virtual void Freeze()
        {
            if (!frozen)
            {
                frozenAngularVelocity = Body.GetAngularVelocity();
                frozenLinearVelocity = Body.GetLinearVelocity();
                Body.SetAwake(false);
                frozen = true;
            }
        }

        public Vector2 Transform(Vector2 p)
        {
            Transform t;
            Body.GetTransform(out t);
            return MathUtils.Multiply(ref t, p);
        }

        protected virtual void GetBodyDef(ref BodyDef bd) { }

        /// <summary>
        /// The body starts static and asleep at GetOrigin. GetBodyDef runs last so subclasses can
        /// override these defaults. The frozen velocities stay zero unless Freeze ran first, so the
        /// first Update after building starts the body at rest.
        /// </summary>
        public virtual void BuildPhysics(Level l, World physics)
        {
            // Create self
            BodyDef bd = new BodyDef();
            bd.type = BodyType.Static;
            bd.position = GetOrigin();
            bd.awake = false;
            GetBodyDef(ref bd);
            Body = physics.CreateBody(bd);

            // Create subentities
            foreach (Entity e in Entities)
                e.BuildPhysics(l, physics, this);

            frozen = true;
        }

        public Matrix GetMatrix()
        {
            // Without a body, identity is returned. The rotation columns go into rows and the
            // position into M41/M42, which fits XNA's row-vector layout.
            if (Body != null)
            {
                Transform t;
                Body.GetTransform(out t);
                return new Matrix()
                {
                    M11 = t.R.col1.X, M21 = t.R.col2.X, M31 = 0, M41 = t.Position.X,
                    M12 = t.R.col1.Y, M22 = t.R.col2.Y, M32 = 0, M42 = t.Position.Y,
                    M13 = 0, M23 = 0, M33 = 1, M43 = 0,
                    M14 = 0, M24 = 0, M34 = 0, M44 = 1
                };
            }
            return Matrix.Identity;
        }

        public virtual Vector2 GetOrigin()
        {
            return Vector2.Zero;
        }

        public virtual int GetCategory() { return CollisionFilter.LevelStatic; }
    }
}
