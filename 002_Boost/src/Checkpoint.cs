/*
 * Turns a two-point edge into a sensor line that reports avatars crossing it. BuildPhysics
 * attaches the sensor to a base body and keeps that base. The Box2D callbacks record which avatars
 * touch the line and the side the first one came from. Update checks each touching avatar's
 * current side against that side and reports a crossing to the session. GetRespawnPoint lines
 * avatars up along the same edge.
 */
#region Using Statements

using System;
using System.Xml;
using System.Collections.Generic;
using Boost.Engine.Calculate;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;

#endregion // Using Statements

namespace Boost
{
    internal class Checkpoint : Entity, IContactNotify
    {
        #region Constants

        public const float AvatarSeparation = 2.05f;

        #endregion // Constants

        #region Constructors

        public Checkpoint()
        {
            this.Vertices = new List<Vector2>();
        }

        #endregion // Constructors

        #region Fields

        public List<Vector2> Vertices;
        public Base LevelBase;

        /// <summary>
        /// Indices that began contact since the last Update, kept apart from contacts so an avatar
        /// that touches and leaves between two updates is still tested once.
        /// </summary>
        private Set32 newContacts;
        private Set32 contacts;
        /// <summary>
        /// Signed distance of the first touching avatar from the line; 0 means not yet known, and
        /// only its sign is used.
        /// </summary>
        private float approachDirection;

        #endregion // Fields

        #region Methods

        public override void UnTransform(Base b)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertices[i] -= b.GetOrigin();
            }
        }

        public override void BuildPhysics(Level l, World physics, Base b)
        {
            // The sensor spans only Vertices[0] to Vertices[1], so at least two vertices are
            // required; any further vertices are ignored.
            EdgeShape s = new EdgeShape();
            s.Set(Vertices[0], Vertices[1]);
            FixtureDef fd = new FixtureDef();
            fd.shape = s;
            fd.isSensor = true;
            fd.userData = this;
            fd.filterCategory = CollisionFilter.LevelSensor;
            // Update, GetDirection and GetRespawnPoint transform through this base, so
            // BuildPhysics must run before them.
            LevelBase = b;

            b.Body.CreateFixture(fd);
        }

        public override void Render(Camera camera, Base b, RenderDebug2D d)
        {
            d.MoveTo(b.Transform(Vertices[0]));
            if (Vertices.Count > 1)
            {
                d.LineTo(b.Transform(Vertices[1]), new Color(186, 85, 211));
            }
        }

        public override bool Update(double time)
        {
            foreach (Avatar avatar in Globals.Session.Avatars)
            {
                if (avatar != null && (contacts.Contains(avatar.Index) || newContacts.Contains(avatar.Index)))
                {
                    float dot = Vector2.Dot(avatar.Position - LevelBase.Transform(Vertices[0]), GetDirection());
                    // A negative product means the avatar is now on the far side from the first
                    // approach; while approachDirection is still 0 the product is 0 and nothing
                    // fires.
                    if (dot * approachDirection < 0f)
                    {
                        Globals.Session.CheckpointAvatar(this, avatar);
                    }
                }
            }
            newContacts.Clear();

            return !contacts.IsEmpty;
        }

        public override void Reset()
        {
            newContacts.Clear();
            contacts.Clear();
            approachDirection = 0f;
        }

        private Vector2 GetDirection()
        {
            Vector2 edge = LevelBase.Transform(Vertices[1]) - LevelBase.Transform(Vertices[0]);
            // Left-hand normal of the world-space edge: an edge from (0,0) to (4,0) gives (0,4),
            // normalized to (0,1).
            return Vector2.Normalize(new Vector2(-edge.Y, edge.X));
        }

        public Vector2 GetRespawnPoint(int respawnCount, int index)
        {
            Vector2 start = LevelBase.Transform(Vertices[0]);
            Vector2 end = LevelBase.Transform(Vertices[1]);
            Vector2 midpoint = (start + end) * 0.5f;
            Vector2 direction = Vector2.Normalize(end - start);
            // Centres the group on the midpoint: with respawnCount 3, firstOffset is -2.05, so
            // indices 0, 1 and 2 land at -2.05, 0 and 2.05 along the edge.
            float firstOffset = (respawnCount - 1) * -0.5f * AvatarSeparation;
            return midpoint + direction * (firstOffset + index * AvatarSeparation);
        }

        public static void ReadXml(XmlReader r, Level l, int b)
        {
            Checkpoint c = new Checkpoint();
            l.AddEntity(b, c);
            l.Checkpoints.Add(c);

            r.ReadStartElement("checkpoint");

            l.ReadVertices(r, c.Vertices);

            r.ReadEndElement();
        }

        #endregion // Methods

        #region IContactNotify Interface

        public void BeginContact(Contact contact, Fixture fixture, IContactNotify other)
        {
            if (other is Avatar)
            {
                Avatar avatar = (Avatar)other;

                // Only the first contact after Reset fixes the side, shared by every avatar; an
                // avatar exactly on the line gives 0 and leaves it for the next contact.
                if (approachDirection == 0f)
                {
                    approachDirection = Vector2.Dot(avatar.Position - LevelBase.Transform(Vertices[0]), GetDirection());
                }

                newContacts.Add(avatar.Index);
                contacts.Add(avatar.Index);
                Globals.Level.WakeEntity(this);
            }
        }

        public void EndContact(Contact contact, Fixture fixture, IContactNotify other)
        {
            if (other is Avatar)
            {
                Avatar avatar = (Avatar)other;
                // Only contacts is trimmed; newContacts keeps the index until the next Update so a
                // brief touch is still checked.
                contacts.Remove(avatar.Index);
            }
        }

        public void PreSolve(Contact contact, Fixture fixture, IContactNotify other)
        {
        }

        public void PostSolve(Contact contact, Fixture fixture, IContactNotify other)
        {
        }

        #endregion // IContactNotify Interface
    }
}
