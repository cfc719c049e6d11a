/*
 * Turns a list of outline vertices into Box2D fixtures on the owning base's body, and draws that
 * outline. UnTransform first makes the vertices relative to the base origin. BuildPhysics then
 * fills a FixtureDef with the base's category, density 0.5 and the GetFixtureDef hook, and picks
 * the shape path from the resulting category. The polygon path clips an ear, grows it with
 * ValidExtension into a larger convex piece, emits that piece, and drops the piece's interior
 * vertices from a working copy.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Boost.Engine;

namespace Boost
{
	class Figure: Entity
	{
		public List<Vector2> Vertices;

		public Figure()
		{
			Vertices = new List<Vector2>();
		}

		public override void UnTransform(Base b)
		{
			for (int i = 0; i < Vertices.Count; ++i)
				Vertices[i] -= b.GetOrigin();
		}

		protected virtual void GetFixtureDef(ref FixtureDef fd) { }

		public override void BuildPhysics(Level l, World physics, Base b)
		{
			FixtureDef fd = new FixtureDef();
			fd.filterCategory = b.GetCategory();
			fd.density = 0.5f;

			// The hook runs before the category check, so a subclass that changes filterCategory
			// also chooses which path is taken.
			GetFixtureDef(ref fd);

			// LevelStatic bodies get a single loop shape. Other bodies are decomposed into
			// convex polygons of at most 8 vertices, which Box2D requires for polygons.
			if (fd.filterCategory != CollisionFilter.LevelStatic)
			{
				// Triangulate and build each polygon
				// build polygon from vertices
				List<Vector2> concave = new List<Vector2>(Vertices);

				while (concave.Count >= 3)
				{
					// find ear
					int a = 0;
					int mid = 1;
					int c = 2;
					// The search starts at vertices 0,1,2 and slides around the list. Once a wraps
					// back to 0, no ear was found and the method returns, keeping any fixtures it
					// already created.
					while (!ValidEar(concave, a, mid, c))
					{
						a = (a + 1) % concave.Count;
						mid = (mid + 1) % concave.Count;
						c = (c + 1) % concave.Count;
						// Something failed...
						if (a == 0)
							return;
					}

					int startv = a;
					int endv = c;
					int vertices = VertexCount(concave, startv, endv);

					// try end
					while (vertices < 8 && vertices < concave.Count && ValidExtension(concave, startv, endv, (endv + 1) % concave.Count))
					{
						endv = (endv + 1) % concave.Count;
						vertices++;
					}
					// try start
					while (vertices < 8 && vertices < concave.Count && ValidExtension(concave, startv, endv, (startv + concave.Count - 1) % concave.Count))
					{
						startv = (startv + concave.Count - 1) % concave.Count;
						vertices++;
					}

					// Example with six vertices, startv 4 and endv 1: v gets [4,5,0,1], then
					// vertices 5 and 0 are removed, leaving [1,2,3,4]. The endpoints stay because
					// the remaining outline still uses them. For a square, ear 0,1,2 extends to
					// vertex 3, v holds all four, and removing 1 and 2 leaves two vertices, which
					// ends the loop.
					Vector2[] v = new Vector2[VertexCount(concave, startv, endv)];
					if (startv < endv)
					{
						concave.CopyTo(startv, v, 0, endv - startv + 1);
						concave.RemoveRange(startv + 1, endv - startv - 1);
					}
					else
					{
						concave.CopyTo(startv, v, 0, concave.Count - startv);
						concave.CopyTo(0, v, concave.Count - startv, endv + 1);
						concave.RemoveRange(startv + 1, concave.Count - startv - 1);
						concave.RemoveRange(0, endv);
					}

					PolygonShape p = new PolygonShape();
					p.Set(v, v.Length);
					fd.shape = p;
					b.Body.CreateFixture(fd);
				}
			}
			else
			{
				LoopShape loop = new LoopShape();
				loop._vertices = Vertices.ToArray();
				loop._count = Vertices.Count;
				fd.shape = loop;
				b.Body.CreateFixture(fd);
			}
		}

		/// <summary>
		/// Counts from start to end inclusive, wrapping past the end of the list. For 6 vertices, 4
		/// to 1 gives 6-4+1+1 = 4.
		/// </summary>
		int VertexCount(List<Vector2> concave, int start, int end)
		{
			if (start < end)
				return end - start + 1;
			else
				return concave.Count - start + end + 1;
		}

		/// <summary>
		/// All three cross products must be positive, so the ear has to turn counter-clockwise. The
		/// rest solves p = K*L + M*W for every other vertex, with L from a to c and W from a to b.
		/// A vertex inside the triangle or on its edges rejects the ear.
		/// </summary>
		bool ValidEar(List<Vector2> v, int a, int b, int c)
		{
			// Check for convexity first
			Vector2 av = v[b] - v[a];
			Vector2 bv = v[c] - v[b];
			Vector2 cv = v[a] - v[c];
			if (MathUtils.Cross(av, -cv) <= 0f ||
					MathUtils.Cross(bv, -av) <= 0f ||
					MathUtils.Cross(cv, -bv) <= 0f)
				return false;

			// Check to see if we have lines on either side
			Vector2 L = -cv;
			Vector2 W = av;
			float E = Vector2.Dot(L, L);
			float F = Vector2.Dot(L, W);
			float G = Vector2.Dot(W, W);
			float invDet = 1f / (E * G - F*F);

			for (int i = 0; i < v.Count; ++i)
			{
				if (i == a || i == b || i == c)
					continue;

				Vector2 p = v[i] - v[a];
				float I = Vector2.Dot(L, p);
				float J = Vector2.Dot(W, p);
				float K = (G*I - F*J) * invDet;
				float M = (E*J - F*I) * invDet;
				if (K >= 0f && M >= 0f && K + M <= 1f)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Checks that adding vertex add to the piece start..end keeps it convex and empty. The new
		/// vertex must lie on the correct side of the edge from end to start, and the corners at
		/// start and end must stay convex. No vertex outside the range may fall in the triangle
		/// end, start, add, which is tested with the same K/M coordinates as ValidEar.
		/// </summary>
		bool ValidExtension(List<Vector2> v, int start, int end, int add)
		{
			// Check convexity
			Vector2 d = v[start] - v[end];
			Vector2 s = v[add] - v[end];
			if (MathUtils.Cross(d, s) >= 0)
				return false;

			// check lines
			Vector2 L = d;
			Vector2 W = s;

			// check start convexity
			int si = (start + 1) % v.Count;

			d = v[si] - v[start];
			s = v[add] - v[start];
			if (MathUtils.Cross(d, s) <= 0)
				return false;

			// check end convexity
			int ei = (end + v.Count - 1) % v.Count;

			d = v[end] - v[ei];
			s = v[add] - v[ei];
			if (MathUtils.Cross(d, s) <= 0)
				return false;

			float E = Vector2.Dot(L, L);
			float F = Vector2.Dot(L, W);
			float G = Vector2.Dot(W, W);
			float invDet = 1f / (E * G - F*F);

			// before
			if (start < end)
			{
				for (int i = end + 1; i < v.Count; ++i)
				{
					if (i == add)
						continue;

					Vector2 p = v[i] - v[end];
					float I = Vector2.Dot(L, p);
					float J = Vector2.Dot(W, p);
					float K = (G*I - F*J) * invDet;
					float M = (E*J - F*I) * invDet;
					if (K >= 0f && M >= 0f && K + M <= 1f)
						return false;
				}
				for (int i = 0; i < start; ++i)
				{
					if (i == add)
						continue;

					Vector2 p = v[i] - v[end];
					float I = Vector2.Dot(L, p);
					float J = Vector2.Dot(W, p);
					float K = (G*I - F*J) * invDet;
					float M = (E*J - F*I) * invDet;
					if (K >= 0f && M >= 0f && K + M <= 1f)
						return false;
				}
			}
			else
			{
				for (int i = end + 1; i < start; ++i)
				{
					if (i == add)
						continue;

					Vector2 p = v[i] - v[end];
					float I = Vector2.Dot(L, p);
					float J = Vector2.Dot(W, p);
					float K = (G*I - F*J) * invDet;
					float M = (E*J - F*I) * invDet;
					if (K >= 0f && M >= 0f && K + M <= 1f)
						return false;
				}
			}

			return true;
		}

		protected virtual Microsoft.Xna.Framework.Color GetColor() { return Microsoft.Xna.Framework.Color.Transparent; }
		
		public override void Render(Camera camera, Base b, RenderDebug2D d)
		{
			Microsoft.Xna.Framework.Color color = GetColor();

			// Transparent, the default, draws nothing. The last line back to the first vertex
			// closes the outline.
			if (color != Microsoft.Xna.Framework.Color.Transparent)
			{
				d.MoveTo(b.Transform(Vertices[0]));
				for (int i = 1; i < Vertices.Count; ++i)
					d.LineTo(b.Transform(Vertices[i]), color);
				d.LineTo(b.Transform(Vertices[0]), color);
			}
		}
	}
}
