/*
 * Routes Box2D contact events to the objects stored as fixture user data. When both fixtures carry
 * an IContactNotify, each is called with its own fixture and the other object, so both sides of a
 * pair see every begin, end, pre-solve and post-solve event. BeginContact alone has a fallback
 * that still tells an Avatar on either side about a contact whose other side does not implement
 * the interface, passing null as the other.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Box2D.XNA;

#endregion // Using Statements

namespace Boost
{
    internal class ContactListener : IContactListener
    {
        #region IContactListener Interface

        public void BeginContact(Contact contact)
        {
            object udA = contact.GetFixtureA().GetUserData();
            object udB = contact.GetFixtureB().GetUserData();
            if (udA != null && udB != null)
            {
                IContactNotify cnA = udA as IContactNotify;
                IContactNotify cnB = udB as IContactNotify;
                if (cnA != null && cnB != null)
                {
                    cnA.BeginContact(contact, contact.GetFixtureA(), cnB);
                    cnB.BeginContact(contact, contact.GetFixtureB(), cnA);
                    // Returning here skips the fallback below, so an avatar in such a pair is not
                    // told twice.
                    return;
                }
            }

            if (udA != null)
            {
                Avatar avatarA = udA as Avatar;
                if (avatarA != null)
                {
                    // Reached when the other fixture has no user data or its user data is not an
                    // IContactNotify; the avatar is then told with a null other.
                    avatarA.BeginContact(contact, contact.GetFixtureA(), null);
                }
            }

            if (udB != null)
            {
                Avatar avatarB = udB as Avatar;
                if (avatarB != null)
                {
                    avatarB.BeginContact(contact, contact.GetFixtureB(), null);
                }
            }
        }

        /// <summary>
        /// Unlike BeginContact, ends are passed on only when both sides implement IContactNotify.
        /// </summary>
        public void EndContact(Contact contact)
        {
            object udA = contact.GetFixtureA().GetUserData();
            object udB = contact.GetFixtureB().GetUserData();
            if (udA != null && udB != null)
            {
                IContactNotify cnA = udA as IContactNotify;
                IContactNotify cnB = udB as IContactNotify;
                if (cnA != null && cnB != null)
                {
                    cnA.EndContact(contact, contact.GetFixtureA(), cnB);
                    cnB.EndContact(contact, contact.GetFixtureB(), cnA);
                }
            }
        }

        /// <summary>
        /// The old manifold here, and the impulse in PostSolve, are not forwarded; receivers get
        /// only the contact and fixtures.
        /// </summary>
        public void PreSolve(Contact contact, ref Manifold oldManifold)
        {
            object udA = contact.GetFixtureA().GetUserData();
            object udB = contact.GetFixtureB().GetUserData();
            if (udA != null && udB != null)
            {
                IContactNotify cnA = udA as IContactNotify;
                IContactNotify cnB = udB as IContactNotify;
                if (cnA != null && cnB != null)
                {
                    cnA.PreSolve(contact, contact.GetFixtureA(), cnB);
                    cnB.PreSolve(contact, contact.GetFixtureB(), cnA);
                }
            }
        }

        public void PostSolve(Contact contact, ref ContactImpulse impulse)
        {
            object udA = contact.GetFixtureA().GetUserData();
            object udB = contact.GetFixtureB().GetUserData();
            if (udA != null && udB != null)
            {
                IContactNotify cnA = udA as IContactNotify;
                IContactNotify cnB = udB as IContactNotify;
                if (cnA != null && cnB != null)
                {
                    cnA.PostSolve(contact, contact.GetFixtureA(), cnB);
                    cnB.PostSolve(contact, contact.GetFixtureB(), cnA);
                }
            }
        }

        #endregion // IContactListener Interface
    }
}
