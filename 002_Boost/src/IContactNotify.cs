/*
 * Receives the four Box2D contact callbacks, each with the other party.
 */
using Box2D.XNA;

namespace Boost
{
	interface IContactNotify
	{
		void BeginContact(Contact contact, Fixture fixture, IContactNotify other);
		void EndContact(Contact contact, Fixture fixture, IContactNotify other);
		void PreSolve(Contact contact, Fixture fixture, IContactNotify other);
		void PostSolve(Contact contact, Fixture fixture, IContactNotify other);
	}
}
