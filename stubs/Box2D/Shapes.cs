// Stand-in for Box2D.XNA's shapes (circle, convex polygon, edge, closed two-sided loop): geometry, bounds and mass only.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
	public abstract class Shape
	{
		// Thin skin kept around polygons, edges and loops; the circle's real radius.
		internal const float Skin = 0.01f;

		public float _radius;

		// Edges of a loop are separate children, each with its own bounds and contacts.
		internal virtual int ChildCount { get { return 1; } }

		internal abstract AABB ComputeAABB(ref Transform xf, int child);

		// Mass, centroid and second moment about the body origin, for the given density.
		internal virtual void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
		{
			mass = 0f;
			center = Vector2.Zero;
			inertia = 0f;
		}

		// The body keeps its own copy; the game edits that copy later (radius, loop vertices).
		internal Shape Clone()
		{
			return (Shape)MemberwiseClone();
		}
	}

	public class CircleShape : Shape
	{
		public Vector2 _p;

		internal override AABB ComputeAABB(ref Transform xf, int child)
		{
			Vector2 c = MathUtils.Multiply(ref xf, _p);
			return new AABB(c, c, _radius);
		}

		internal override void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
		{
			mass = density * (float)Math.PI * _radius * _radius;
			center = _p;
			inertia = mass * (0.5f * _radius * _radius + _p.LengthSquared());
		}
	}

	// Convex, counter-clockwise, up to 8 vertices.
	public class PolygonShape : Shape
	{
		internal Vector2[] _vertices = new Vector2[0];
		internal Vector2[] _normals = new Vector2[0];
		internal int _count;

		public PolygonShape()
		{
			_radius = Skin;
		}

		public void Set(Vector2[] vertices, int count)
		{
			_count = count;
			_vertices = new Vector2[count];
			_normals = new Vector2[count];
			Array.Copy(vertices, _vertices, count);
			for (int i = 0; i < count; i++)
			{
				Vector2 e = _vertices[(i + 1) % count] - _vertices[i];
				// Outward normal of a counter-clockwise edge.
				Vector2 n = new Vector2(e.Y, -e.X);
				float len = n.Length();
				_normals[i] = len > 0f ? n / len : Vector2.Zero;
			}
		}

		public void SetAsBox(float hx, float hy, Vector2 center, float angle)
		{
			Transform xf = new Transform(center, angle);
			Vector2[] v = new Vector2[] {
				MathUtils.Multiply(ref xf, new Vector2(-hx, -hy)),
				MathUtils.Multiply(ref xf, new Vector2(hx, -hy)),
				MathUtils.Multiply(ref xf, new Vector2(hx, hy)),
				MathUtils.Multiply(ref xf, new Vector2(-hx, hy))
			};
			Set(v, 4);
		}

		internal override AABB ComputeAABB(ref Transform xf, int child)
		{
			Vector2 first = MathUtils.Multiply(ref xf, _vertices[0]);
			AABB box = new AABB(first, first, _radius);
			for (int i = 1; i < _count; i++)
			{
				Vector2 p = MathUtils.Multiply(ref xf, _vertices[i]);
				AABB b = new AABB(p, p, _radius);
				box.Include(ref b);
			}
			return box;
		}

		// Sum over triangles (origin, v[i], v[i+1]); signed areas make the origin's place irrelevant.
		internal override void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
		{
			float area = 0f;
			Vector2 moment = Vector2.Zero;
			float second = 0f;
			for (int i = 0; i < _count; i++)
			{
				Vector2 a = _vertices[i];
				Vector2 b = _vertices[(i + 1) % _count];
				float t = 0.5f * MathUtils.Cross(a, b);
				area += t;
				moment += (a + b) * (t / 3f);
				second += t / 6f * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b));
			}
			mass = density * area;
			center = area != 0f ? moment / area : Vector2.Zero;
			inertia = density * second;
		}
	}

	public class EdgeShape : Shape
	{
		internal Vector2 _vertex1;
		internal Vector2 _vertex2;

		public EdgeShape()
		{
			_radius = Skin;
		}

		public void Set(Vector2 v1, Vector2 v2)
		{
			_vertex1 = v1;
			_vertex2 = v2;
		}

		internal override AABB ComputeAABB(ref Transform xf, int child)
		{
			return new AABB(MathUtils.Multiply(ref xf, _vertex1), MathUtils.Multiply(ref xf, _vertex2), _radius);
		}
	}

	// Closed: the last vertex joins the first. Two-sided.
	public class LoopShape : Shape
	{
		public Vector2[] _vertices;
		public int _count;

		public LoopShape()
		{
			_radius = Skin;
		}

		internal override int ChildCount { get { return _count; } }

		internal void GetEdge(ref Transform xf, int child, out Vector2 v1, out Vector2 v2)
		{
			v1 = MathUtils.Multiply(ref xf, _vertices[child]);
			v2 = MathUtils.Multiply(ref xf, _vertices[(child + 1) % _count]);
		}

		internal override AABB ComputeAABB(ref Transform xf, int child)
		{
			Vector2 v1, v2;
			GetEdge(ref xf, child, out v1, out v2);
			return new AABB(v1, v2, _radius);
		}
	}
}
