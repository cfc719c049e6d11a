// Stand-in for Box2D.XNA's Body, BodyDef, Fixture and FixtureDef: rigid bodies that move for real, only the members the game uses.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
	public enum BodyType
	{
		Static,
		Kinematic,
		Dynamic
	}

	public class BodyDef
	{
		public BodyType type = BodyType.Static;
		public Vector2 position;
		public bool awake = true;
		public float angularVelocity;
	}

	public class FixtureDef
	{
		public Shape shape;
		public float density;
		public float restitution;
		public bool isSensor;
		public object userData;
		// Collides only with categories linked to it through World.CreateLink.
		public int filterCategory;
	}

	public class FixtureProxy
	{
		public Fixture fixture;
	}

	public class Fixture
	{
		internal Body body;
		internal Shape shape;
		internal float density;
		internal float restitution;
		internal float friction = 0.2f;
		internal bool isSensor;
		internal object userData;
		internal int category;
		internal int id;
		internal FixtureProxy proxy;
		// Mass data fixed at creation: later shape edits don't change the body's mass.
		internal float mass;
		internal Vector2 massCenter;
		internal float massInertia;
		// Bounds of the whole fixture and of each child, refreshed every step.
		internal AABB aabb;
		internal AABB[] childAABB = new AABB[0];

		internal Fixture(Body body, FixtureDef def, int id)
		{
			this.body = body;
			this.id = id;
			shape = def.shape.Clone();
			density = def.density;
			restitution = def.restitution;
			isSensor = def.isSensor;
			userData = def.userData;
			category = def.filterCategory;
			proxy = new FixtureProxy();
			proxy.fixture = this;
			shape.ComputeMass(density, out mass, out massCenter, out massInertia);
		}

		public object GetUserData()
		{
			return userData;
		}

		public bool IsSensor()
		{
			return isSensor;
		}

		public Shape GetShape()
		{
			return shape;
		}

		internal void UpdateAABB()
		{
			Transform xf = body.GetXf();
			int n = shape.ChildCount;
			if (childAABB.Length != n)
				childAABB = new AABB[n];
			for (int i = 0; i < n; i++)
			{
				childAABB[i] = shape.ComputeAABB(ref xf, i);
				if (i == 0)
					aabb = childAABB[0];
				else
					aabb.Include(ref childAABB[i]);
			}
		}
	}

	public class Body
	{
		internal World world;
		internal BodyType type;
		internal bool awake;
		// origin is the body position (Transform.Position); center the world centre of mass.
		internal Vector2 origin;
		internal Vector2 center;
		internal Vector2 localCenter;
		internal float angle;
		internal Vector2 velocity;
		internal float angularVelocity;
		internal Vector2 force;
		internal float torque;
		internal float mass, invMass, inertia, invI;
		internal List<Fixture> fixtures = new List<Fixture>();
		internal List<Joint> joints = new List<Joint>();
		internal ContactEdge contactList;

		internal Body(World world, BodyDef def)
		{
			this.world = world;
			type = def.type;
			awake = def.awake;
			origin = def.position;
			center = def.position;
			if (type != BodyType.Static)
				angularVelocity = def.angularVelocity;
		}

		public Fixture CreateFixture(FixtureDef def)
		{
			Fixture f = new Fixture(this, def, world.NextFixtureId());
			fixtures.Add(f);
			f.UpdateAABB();
			if (type == BodyType.Dynamic)
				ResetMass();
			return f;
		}

		void ResetMass()
		{
			mass = 0f;
			Vector2 moment = Vector2.Zero;
			float originInertia = 0f;
			foreach (Fixture f in fixtures)
			{
				mass += f.mass;
				moment += f.massCenter * f.mass;
				originInertia += f.massInertia;
			}
			if (mass > 0f)
			{
				localCenter = moment / mass;
				inertia = originInertia - mass * localCenter.LengthSquared();
			}
			else
			{
				// A dynamic body always has some mass.
				mass = 1f;
				localCenter = Vector2.Zero;
				inertia = 0f;
			}
			invMass = 1f / mass;
			invI = inertia > 0f ? 1f / inertia : 0f;
			UpdateCenter();
		}

		public Fixture GetFixtureList()
		{
			return fixtures.Count > 0 ? fixtures[0] : null;
		}

		public ContactEdge GetContactList()
		{
			return contactList;
		}

		public Vector2 GetWorldCenter()
		{
			return center;
		}

		public Vector2 GetLinearVelocity()
		{
			return velocity;
		}

		public void SetLinearVelocity(Vector2 v)
		{
			if (type == BodyType.Static)
				return;
			if (v != Vector2.Zero)
				awake = true;
			velocity = v;
		}

		public float GetAngularVelocity()
		{
			return angularVelocity;
		}

		public void SetAngularVelocity(float w)
		{
			if (type == BodyType.Static)
				return;
			if (w != 0f)
				awake = true;
			angularVelocity = w;
		}

		// Static and kinematic bodies have no mass.
		public float GetMass()
		{
			return type == BodyType.Dynamic ? mass : 0f;
		}

		public float GetAngle()
		{
			return angle;
		}

		// Setting either moves the body at once, without touching its velocity.
		public Vector2 Position
		{
			get { return origin; }
			set
			{
				origin = value;
				UpdateCenter();
			}
		}

		public float Rotation
		{
			get { return angle; }
			set
			{
				angle = value;
				UpdateCenter();
			}
		}

		public void SetAwake(bool flag)
		{
			if (type == BodyType.Static)
				return;
			awake = flag;
			if (!flag)
			{
				velocity = Vector2.Zero;
				angularVelocity = 0f;
				force = Vector2.Zero;
				torque = 0f;
			}
		}

		public bool IsAwake()
		{
			return awake;
		}

		public void ApplyForce(Vector2 force, Vector2 point)
		{
			if (type != BodyType.Dynamic || force == Vector2.Zero)
				return;
			awake = true;
			this.force += force;
			torque += MathUtils.Cross(point - center, force);
		}

		public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
		{
			if (type != BodyType.Dynamic || impulse == Vector2.Zero)
				return;
			awake = true;
			velocity += impulse * invMass;
			angularVelocity += invI * MathUtils.Cross(point - center, impulse);
		}

		public void GetTransform(out Transform xf)
		{
			xf = GetXf();
		}

		internal Transform GetXf()
		{
			return new Transform(origin, angle);
		}

		internal void UpdateCenter()
		{
			center = origin + new Mat22(angle).Apply(localCenter);
		}

		internal void UpdateOrigin()
		{
			origin = center - new Mat22(angle).Apply(localCenter);
		}

		// Inverse mass and inertia as the solver sees them: only awake dynamic bodies respond.
		internal float SolverInvMass { get { return type == BodyType.Dynamic && awake ? invMass : 0f; } }
		internal float SolverInvI { get { return type == BodyType.Dynamic && awake ? invI : 0f; } }

		// The solver's impulse P applied at r from the centre of mass, as velocity.
		internal void ApplySolverImpulse(Vector2 P, Vector2 r)
		{
			velocity += P * SolverInvMass;
			angularVelocity += SolverInvI * MathUtils.Cross(r, P);
		}

		// The solver's position impulse P applied at r from the centre of mass, as a move.
		internal void ApplySolverPush(Vector2 P, Vector2 r)
		{
			center += P * SolverInvMass;
			angle += SolverInvI * MathUtils.Cross(r, P);
			UpdateOrigin();
		}
	}
}
