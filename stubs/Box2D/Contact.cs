// Stand-in for Box2D.XNA's contacts (Contact, ContactEdge, Manifold, IContactListener): real circle collision and an impulse solver.
// Only pairs with at least one circle are handled: circle vs circle, polygon, edge and loop edge. Polygon vs polygon and
// polygon vs loop are not needed (only the hinge would meet those) and never make a contact.
// Every contact has at most one point. Against a non-circle the circle is fixture B; the normal points from A to B.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
	public struct ManifoldPoint
	{
		// Accumulated normal impulse of the last step.
		public float NormalImpulse;
	}

	public struct Manifold
	{
		public FixedArray2<ManifoldPoint> _points;
		public int _pointCount;
	}

	public struct WorldManifold
	{
		public Vector2 _normal;
	}

	public struct ContactImpulse
	{
	}

	public interface IContactListener
	{
		void BeginContact(Contact contact);
		void EndContact(Contact contact);
		void PreSolve(Contact contact, ref Manifold oldManifold);
		void PostSolve(Contact contact, ref ContactImpulse impulse);
	}

	public class ContactEdge
	{
		public Contact Contact;
		public ContactEdge Next;
		internal ContactEdge Prev;
	}

	public class Contact
	{
		const float RestitutionThreshold = 1f;
		const float Slop = 0.005f;
		const float PositionFactor = 0.2f;
		const float MaxCorrection = 0.2f;

		internal Fixture fixtureA, fixtureB;
		internal int childA;
		internal int stamp;
		internal bool touching, enabled = true, destroyed;
		internal Vector2 normal, point;
		internal float separation;
		internal float normalImpulse, tangentImpulse;
		internal ContactEdge edgeA = new ContactEdge(), edgeB = new ContactEdge();
		// Solver values for the current step.
		float normalMass, tangentMass, bias;
		Vector2 rA, rB;

		internal Contact(Fixture a, int childA, Fixture b)
		{
			fixtureA = a;
			fixtureB = b;
			this.childA = childA;
			edgeA.Contact = this;
			edgeB.Contact = this;
		}

		internal bool IsSensor { get { return fixtureA.isSensor || fixtureB.isSensor; } }

		public Fixture GetFixtureA()
		{
			return fixtureA;
		}

		public Fixture GetFixtureB()
		{
			return fixtureB;
		}

		public bool IsTouching()
		{
			return touching;
		}

		// Only for this step; Step enables every contact again.
		public void SetEnabled(bool flag)
		{
			enabled = flag;
		}

		public void GetManifold(out Manifold manifold)
		{
			manifold = new Manifold();
			if (touching && !IsSensor)
			{
				manifold._pointCount = 1;
				manifold._points[0] = new ManifoldPoint { NormalImpulse = normalImpulse };
			}
		}

		public void GetWorldManifold(out WorldManifold worldManifold)
		{
			worldManifold = new WorldManifold();
			if (touching && !IsSensor)
				worldManifold._normal = normal;
		}

		// Narrow phase with the current positions and shape values. Negative separation means overlap.
		internal void Evaluate(out Vector2 n, out Vector2 p, out float sep)
		{
			CircleShape circle = (CircleShape)fixtureB.shape;
			Transform xfB = fixtureB.body.GetXf();
			Vector2 c = MathUtils.Multiply(ref xfB, circle._p);
			float rB = circle._radius;
			Transform xfA = fixtureA.body.GetXf();
			Shape shapeA = fixtureA.shape;
			float rA = shapeA._radius;
			Vector2 q;

			if (shapeA is CircleShape)
			{
				q = MathUtils.Multiply(ref xfA, ((CircleShape)shapeA)._p);
				n = Direction(c - q, new Vector2(0f, 1f));
				sep = (c - q).Length() - rA - rB;
			}
			else if (shapeA is PolygonShape)
			{
				PolygonShape poly = (PolygonShape)shapeA;
				// Deepest face: the largest distance of the centre beyond a face line.
				float best = float.MinValue;
				int face = 0;
				for (int i = 0; i < poly._count; i++)
				{
					float s = Vector2.Dot(xfA.R.Apply(poly._normals[i]), c - MathUtils.Multiply(ref xfA, poly._vertices[i]));
					if (s > best)
					{
						best = s;
						face = i;
					}
				}
				if (best <= 0f)
				{
					// Centre inside: push out through the nearest face.
					n = xfA.R.Apply(poly._normals[face]);
					q = c - n * best;
					sep = best - rA - rB;
				}
				else
				{
					// Centre outside: nearest point on the outline.
					q = c;
					float bestDist = float.MaxValue;
					for (int i = 0; i < poly._count; i++)
					{
						Vector2 v1 = MathUtils.Multiply(ref xfA, poly._vertices[i]);
						Vector2 v2 = MathUtils.Multiply(ref xfA, poly._vertices[(i + 1) % poly._count]);
						Vector2 s = ClosestOnSegment(v1, v2, c);
						float d = (c - s).LengthSquared();
						if (d < bestDist)
						{
							bestDist = d;
							q = s;
						}
					}
					n = Direction(c - q, xfA.R.Apply(poly._normals[face]));
					sep = (c - q).Length() - rA - rB;
				}
			}
			else
			{
				Vector2 v1, v2;
				if (shapeA is EdgeShape)
				{
					EdgeShape edge = (EdgeShape)shapeA;
					v1 = MathUtils.Multiply(ref xfA, edge._vertex1);
					v2 = MathUtils.Multiply(ref xfA, edge._vertex2);
				}
				else
					((LoopShape)shapeA).GetEdge(ref xfA, childA, out v1, out v2);
				q = ClosestOnSegment(v1, v2, c);
				Vector2 e = v2 - v1;
				n = Direction(c - q, Direction(new Vector2(-e.Y, e.X), new Vector2(0f, 1f)));
				sep = (c - q).Length() - rA - rB;
			}
			// Halfway between the two surfaces.
			p = ((q + n * rA) + (c - n * rB)) * 0.5f;
		}

		static Vector2 Direction(Vector2 d, Vector2 fallback)
		{
			float len = d.Length();
			return len > 1e-6f ? d / len : fallback;
		}

		static Vector2 ClosestOnSegment(Vector2 v1, Vector2 v2, Vector2 c)
		{
			Vector2 e = v2 - v1;
			float ee = e.LengthSquared();
			if (ee <= 0f)
				return v1;
			float t = MathHelper.Clamp(Vector2.Dot(c - v1, e) / ee, 0f, 1f);
			return v1 + e * t;
		}

		internal void Update()
		{
			Evaluate(out normal, out point, out separation);
			touching = separation < 0f;
			if (!touching)
			{
				normalImpulse = 0f;
				tangentImpulse = 0f;
			}
		}

		// Set up the solver for this step, before any impulse of this step is applied.
		internal void PrepareSolver()
		{
			Body a = fixtureA.body, b = fixtureB.body;
			float mA = a.SolverInvMass, mB = b.SolverInvMass, iA = a.SolverInvI, iB = b.SolverInvI;
			rA = point - a.center;
			rB = point - b.center;
			Vector2 t = new Vector2(normal.Y, -normal.X);
			float rnA = MathUtils.Cross(rA, normal), rnB = MathUtils.Cross(rB, normal);
			float kN = mA + mB + iA * rnA * rnA + iB * rnB * rnB;
			normalMass = kN > 0f ? 1f / kN : 0f;
			float rtA = MathUtils.Cross(rA, t), rtB = MathUtils.Cross(rB, t);
			float kT = mA + mB + iA * rtA * rtA + iB * rtB * rtB;
			tangentMass = kT > 0f ? 1f / kT : 0f;

			float vn = Vector2.Dot(RelativeVelocity(), normal);
			float restitution = Math.Max(fixtureA.restitution, fixtureB.restitution);
			bias = vn < -RestitutionThreshold ? -restitution * vn : 0f;
		}

		// Apply last step's impulses again, scaled to this step's length.
		internal void WarmStart(float dtRatio)
		{
			Vector2 t = new Vector2(normal.Y, -normal.X);
			normalImpulse *= dtRatio;
			tangentImpulse *= dtRatio;
			ApplyImpulse(normal * normalImpulse + t * tangentImpulse);
		}

		Vector2 RelativeVelocity()
		{
			Body a = fixtureA.body, b = fixtureB.body;
			return b.velocity + MathUtils.Cross(b.angularVelocity, rB) - a.velocity - MathUtils.Cross(a.angularVelocity, rA);
		}

		void ApplyImpulse(Vector2 P)
		{
			fixtureA.body.ApplySolverImpulse(-P, rA);
			fixtureB.body.ApplySolverImpulse(P, rB);
		}

		// One velocity iteration: friction within the friction cone, then the non-negative normal impulse.
		internal void SolveVelocity()
		{
			Vector2 t = new Vector2(normal.Y, -normal.X);
			float friction = (float)Math.Sqrt(fixtureA.friction * fixtureB.friction);

			float lambda = -tangentMass * Vector2.Dot(RelativeVelocity(), t);
			float maxFriction = friction * normalImpulse;
			float newImpulse = MathHelper.Clamp(tangentImpulse + lambda, -maxFriction, maxFriction);
			lambda = newImpulse - tangentImpulse;
			tangentImpulse = newImpulse;
			ApplyImpulse(t * lambda);

			lambda = -normalMass * (Vector2.Dot(RelativeVelocity(), normal) - bias);
			newImpulse = Math.Max(normalImpulse + lambda, 0f);
			lambda = newImpulse - normalImpulse;
			normalImpulse = newImpulse;
			ApplyImpulse(normal * lambda);
		}

		// One position iteration: push the bodies part of the way out of overlap.
		internal void SolvePosition()
		{
			Body a = fixtureA.body, b = fixtureB.body;
			float mA = a.SolverInvMass, mB = b.SolverInvMass, iA = a.SolverInvI, iB = b.SolverInvI;
			Vector2 n, p;
			float sep;
			Evaluate(out n, out p, out sep);
			float C = MathHelper.Clamp(PositionFactor * (sep + Slop), -MaxCorrection, 0f);
			if (C >= 0f)
				return;
			Vector2 ra = p - a.center, rb = p - b.center;
			float rnA = MathUtils.Cross(ra, n), rnB = MathUtils.Cross(rb, n);
			float k = mA + mB + iA * rnA * rnA + iB * rnB * rnB;
			if (k <= 0f)
				return;
			Vector2 P = n * (-C / k);
			a.ApplySolverPush(-P, ra);
			b.ApplySolverPush(P, rb);
		}
	}
}
