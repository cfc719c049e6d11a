// Stand-in for Box2D.XNA's World, revolute joint and DebugDraw: a small working simulation with category-link filtering.
// Collision covers only pairs with a circle (see Contact.cs); polygon vs polygon and polygon vs loop are not needed.
// No sleeping of its own, no continuous collision, no debug drawing (the game never asks for it).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
	// Subclassed by the game; never called, since the game never draws debug data.
	public abstract class DebugDraw
	{
		public abstract void DrawPolygon(ref FixedArray8<Vector2> vertices, int count, Color color);
		public abstract void DrawSolidPolygon(ref FixedArray8<Vector2> vertices, int count, Color color);
		public abstract void DrawCircle(Vector2 center, float radius, Color color);
		public abstract void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, Color color);
		public abstract void DrawSegment(Vector2 p1, Vector2 p2, Color color);
		public abstract void DrawTransform(ref Transform xf);
	}

	public class JointDef
	{
	}

	public class RevoluteJointDef : JointDef
	{
		internal Body bodyA, bodyB;
		internal Vector2 localAnchorA, localAnchorB;
		public float maxMotorTorque;
		public float motorSpeed;
		public bool enableMotor;

		public void Initialize(Body bodyA, Body bodyB, Vector2 worldAnchor)
		{
			this.bodyA = bodyA;
			this.bodyB = bodyB;
			localAnchorA = ToLocal(bodyA, worldAnchor);
			localAnchorB = ToLocal(bodyB, worldAnchor);
		}

		static Vector2 ToLocal(Body b, Vector2 p)
		{
			Transform xf = b.GetXf();
			Vector2 d = p - xf.Position;
			return new Vector2(Vector2.Dot(d, xf.R.col1), Vector2.Dot(d, xf.R.col2));
		}
	}

	// Only revolute joints: keeps both anchors together; the motor's torque is limited by maxMotorTorque.
	public class Joint
	{
		internal Body bodyA, bodyB;
		Vector2 localAnchorA, localAnchorB;
		float maxMotorTorque, motorSpeed;
		bool enableMotor;
		Vector2 rA, rB;
		float k11, k12, k22, motorImpulse, maxImpulse;

		internal Joint(RevoluteJointDef def)
		{
			bodyA = def.bodyA;
			bodyB = def.bodyB;
			localAnchorA = def.localAnchorA;
			localAnchorB = def.localAnchorB;
			maxMotorTorque = def.maxMotorTorque;
			motorSpeed = def.motorSpeed;
			enableMotor = def.enableMotor;
		}

		// Anchors relative to the centres of mass, and the 2x2 point mass matrix.
		void Compute()
		{
			rA = new Mat22(bodyA.angle).Apply(localAnchorA - bodyA.localCenter);
			rB = new Mat22(bodyB.angle).Apply(localAnchorB - bodyB.localCenter);
			float mA = bodyA.SolverInvMass, mB = bodyB.SolverInvMass, iA = bodyA.SolverInvI, iB = bodyB.SolverInvI;
			k11 = mA + mB + iA * rA.Y * rA.Y + iB * rB.Y * rB.Y;
			k12 = -iA * rA.X * rA.Y - iB * rB.X * rB.Y;
			k22 = mA + mB + iA * rA.X * rA.X + iB * rB.X * rB.X;
		}

		Vector2 SolveK(Vector2 b)
		{
			float det = k11 * k22 - k12 * k12;
			if (det == 0f)
				return Vector2.Zero;
			det = 1f / det;
			return new Vector2(det * (k22 * b.X - k12 * b.Y), det * (k11 * b.Y - k12 * b.X));
		}

		internal void PrepareSolver(float dt)
		{
			motorImpulse = 0f;
			maxImpulse = maxMotorTorque * dt;
		}

		internal void SolveVelocity()
		{
			Compute();
			float iA = bodyA.SolverInvI, iB = bodyB.SolverInvI;
			if (enableMotor && iA + iB > 0f)
			{
				float imp = -(bodyB.angularVelocity - bodyA.angularVelocity - motorSpeed) / (iA + iB);
				float old = motorImpulse;
				motorImpulse = MathHelper.Clamp(old + imp, -maxImpulse, maxImpulse);
				imp = motorImpulse - old;
				bodyA.angularVelocity -= iA * imp;
				bodyB.angularVelocity += iB * imp;
			}
			Vector2 cdot = bodyB.velocity + MathUtils.Cross(bodyB.angularVelocity, rB)
				- bodyA.velocity - MathUtils.Cross(bodyA.angularVelocity, rA);
			Vector2 P = SolveK(-cdot);
			bodyA.ApplySolverImpulse(-P, rA);
			bodyB.ApplySolverImpulse(P, rB);
		}

		internal void SolvePosition()
		{
			Compute();
			Vector2 C = bodyB.center + rB - bodyA.center - rA;
			Vector2 P = SolveK(-C);
			bodyA.ApplySolverPush(-P, rA);
			bodyB.ApplySolverPush(P, rB);
		}
	}

	public class World
	{
		Vector2 gravity;
		List<Body> bodies = new List<Body>();
		List<Joint> joints = new List<Joint>();
		List<Contact> contacts = new List<Contact>();
		Dictionary<(Fixture, int, Fixture), Contact> contactMap = new Dictionary<(Fixture, int, Fixture), Contact>();
		HashSet<(int, int)> links = new HashSet<(int, int)>();
		int fixtureIds;
		int stamp;
		float previousDt;

		public World(Vector2 gravity, bool doSleep)
		{
			this.gravity = gravity;
		}

		public DebugDraw DebugDraw { get; set; }
		public IContactListener ContactListener { get; set; }
		public bool ContinuousPhysics { get; set; }

		// Categories need no registration here: only links decide what meets what.
		public void CreateCategory(int category)
		{
		}

		public void CreateLink(int catA, int catB)
		{
			links.Add((catA, catB));
			links.Add((catB, catA));
		}

		internal int NextFixtureId()
		{
			return fixtureIds++;
		}

		public Body CreateBody(BodyDef def)
		{
			Body b = new Body(this, def);
			bodies.Add(b);
			return b;
		}

		// Touching contacts of the body end (with EndContact) before it goes.
		public void DestroyBody(Body body)
		{
			foreach (Joint j in body.joints.ToArray())
			{
				joints.Remove(j);
				j.bodyA.joints.Remove(j);
				j.bodyB.joints.Remove(j);
			}
			while (body.contactList != null)
				DestroyContact(body.contactList.Contact);
			bodies.Remove(body);
		}

		public Joint CreateJoint(JointDef def)
		{
			Joint j = new Joint((RevoluteJointDef)def);
			joints.Add(j);
			j.bodyA.joints.Add(j);
			j.bodyB.joints.Add(j);
			return j;
		}

		// Calls back for every fixture of the category whose current bounds overlap the box, until it returns false.
		public void QueryAABB(Func<FixtureProxy, bool> callback, int category, ref AABB aabb)
		{
			foreach (Body b in bodies.ToArray())
			{
				foreach (Fixture f in b.fixtures.ToArray())
				{
					if (f.category != category)
						continue;
					f.UpdateAABB();
					if (AABB.Overlap(ref f.aabb, ref aabb) && !callback(f.proxy))
						return;
				}
			}
		}

		public void Step(float dt, int velocityIterations, int positionIterations)
		{
			Collide();
			if (dt > 0f)
				Solve(dt, velocityIterations, positionIterations);
			foreach (Body b in bodies)
			{
				b.force = Vector2.Zero;
				b.torque = 0f;
			}
		}

		bool ShouldCollide(Fixture a, Fixture b)
		{
			if (a.body == b.body)
				return false;
			if (a.body.type != BodyType.Dynamic && b.body.type != BodyType.Dynamic)
				return false;
			if (!(a.shape is CircleShape) && !(b.shape is CircleShape))
				return false;
			foreach (Joint j in a.body.joints)
				if (j.bodyA == b.body || j.bodyB == b.body)
					return false;
			return links.Contains((a.category, b.category));
		}

		// Contacts exist while bounds overlap; touching, Begin, End and PreSolve come from the shapes.
		void Collide()
		{
			stamp++;
			foreach (Body b in bodies)
				foreach (Fixture f in b.fixtures)
					f.UpdateAABB();
			// SetEnabled(false) lasts one step.
			foreach (Contact c in contacts)
				c.enabled = true;

			foreach (Body b1 in bodies)
			{
				if (b1.type != BodyType.Dynamic)
					continue;
				foreach (Fixture f1 in b1.fixtures)
					foreach (Body b2 in bodies)
						foreach (Fixture f2 in b2.fixtures)
						{
							if (!AABB.Overlap(ref f1.aabb, ref f2.aabb) || !ShouldCollide(f1, f2))
								continue;
							// The circle is B; two circles are ordered by creation.
							Fixture a = f1, b = f2;
							if (!(b.shape is CircleShape) || (a.shape is CircleShape && a.id > b.id))
							{
								a = f2;
								b = f1;
							}
							for (int i = 0; i < a.childAABB.Length; i++)
							{
								if (!AABB.Overlap(ref a.childAABB[i], ref b.aabb))
									continue;
								Contact c;
								if (!contactMap.TryGetValue((a, i, b), out c))
								{
									c = new Contact(a, i, b);
									AddContact(c);
								}
								c.stamp = stamp;
							}
						}
			}

			foreach (Contact c in contacts.ToArray())
			{
				if (c.destroyed)
					continue;
				if (c.stamp != stamp)
				{
					DestroyContact(c);
					continue;
				}
				bool was = c.touching;
				c.Update();
				if (c.touching != was)
				{
					if (!c.IsSensor)
					{
						c.fixtureA.body.SetAwake(true);
						c.fixtureB.body.SetAwake(true);
					}
					if (ContactListener != null)
					{
						if (c.touching)
							ContactListener.BeginContact(c);
						else
							ContactListener.EndContact(c);
					}
				}
				if (!c.destroyed && c.touching && !c.IsSensor && ContactListener != null)
				{
					Manifold old;
					c.GetManifold(out old);
					ContactListener.PreSolve(c, ref old);
				}
			}
		}

		void AddContact(Contact c)
		{
			contacts.Add(c);
			contactMap.Add((c.fixtureA, c.childA, c.fixtureB), c);
			Link(c.edgeA, c.fixtureA.body);
			Link(c.edgeB, c.fixtureB.body);
		}

		static void Link(ContactEdge e, Body b)
		{
			e.Prev = null;
			e.Next = b.contactList;
			if (b.contactList != null)
				b.contactList.Prev = e;
			b.contactList = e;
		}

		static void Unlink(ContactEdge e, Body b)
		{
			if (e.Prev != null)
				e.Prev.Next = e.Next;
			else
				b.contactList = e.Next;
			if (e.Next != null)
				e.Next.Prev = e.Prev;
		}

		void DestroyContact(Contact c)
		{
			if (c.destroyed)
				return;
			c.destroyed = true;
			contacts.Remove(c);
			contactMap.Remove((c.fixtureA, c.childA, c.fixtureB));
			Unlink(c.edgeA, c.fixtureA.body);
			Unlink(c.edgeB, c.fixtureB.body);
			if (c.touching && ContactListener != null)
				ContactListener.EndContact(c);
			c.touching = false;
		}

		void Solve(float dt, int velocityIterations, int positionIterations)
		{
			float dtRatio = previousDt > 0f ? dt / previousDt : 0f;
			previousDt = dt;

			// A solid contact with an awake dynamic body wakes a sleeping dynamic partner.
			List<Contact> solved = new List<Contact>();
			foreach (Contact c in contacts)
			{
				Body a = c.fixtureA.body, b = c.fixtureB.body;
				if (!c.touching || c.IsSensor || !c.enabled)
				{
					c.normalImpulse = 0f;
					c.tangentImpulse = 0f;
					continue;
				}
				bool aMoves = a.type == BodyType.Dynamic && a.awake, bMoves = b.type == BodyType.Dynamic && b.awake;
				if (!aMoves && !bMoves)
					continue;
				if (a.type == BodyType.Dynamic)
					a.awake = true;
				if (b.type == BodyType.Dynamic)
					b.awake = true;
				solved.Add(c);
			}

			foreach (Body b in bodies)
				if (b.type == BodyType.Dynamic && b.awake)
				{
					b.velocity += (gravity + b.force * b.invMass) * dt;
					b.angularVelocity += b.torque * b.invI * dt;
				}

			foreach (Joint j in joints)
				j.PrepareSolver(dt);
			foreach (Contact c in solved)
				c.PrepareSolver();
			foreach (Contact c in solved)
				c.WarmStart(dtRatio);
			for (int i = 0; i < velocityIterations; i++)
			{
				foreach (Joint j in joints)
					j.SolveVelocity();
				foreach (Contact c in solved)
					c.SolveVelocity();
			}

			foreach (Body b in bodies)
				if (b.type != BodyType.Static && b.awake)
				{
					b.center += b.velocity * dt;
					b.angle += b.angularVelocity * dt;
					b.UpdateOrigin();
				}

			for (int i = 0; i < positionIterations; i++)
			{
				foreach (Joint j in joints)
					j.SolvePosition();
				foreach (Contact c in solved)
					c.SolvePosition();
			}

			if (ContactListener != null)
				foreach (Contact c in solved)
					if (!c.destroyed)
					{
						ContactImpulse impulse = new ContactImpulse();
						ContactListener.PostSolve(c, ref impulse);
					}
		}
	}
}
