/*
 * Adapts the physics library's debug-draw callbacks to a pen-style line renderer, where MoveTo
 * sets the pen position and LineTo draws a coloured line from it. Polygons become closed outlines
 * with a short normal tick at each edge midpoint. Solid shapes reuse the outline forms. Solid
 * circles add a radius line along their axis. A transform is drawn as two short lines for its
 * local axes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Boost.Engine.Calculate;
using Box2D.XNA;

namespace Boost
{
	internal class PhysicsDebugDraw : DebugDraw
	{
		private const float TransformAxisLength = 0.4f;
		private static readonly Color TransformXAxisColor = Color.Red;
		private static readonly Color TransformYAxisColor = Color.Green;

		private RenderDebug2D d;
		
		public PhysicsDebugDraw(RenderDebug2D d)
		{
			this.d = d;
		}

		public override void DrawPolygon(ref FixedArray8<Vector2> vertices, int count, Color color)
		{
			this.d.MoveTo(vertices[0]);
			for (int i = 1; i < count; ++i)
			{
				this.d.LineTo(vertices[i], color);
			}
			// Closes the outline back to the first vertex.
			this.d.LineTo(vertices[0], color);

			// Draw edge normals
			for (int i = 0; i < count; ++i)
			{
				var a = vertices[i];
				// The last edge wraps round to vertex 0.
				var b = i + 1 < count ? vertices[i + 1] : vertices[0];
				this.d.MoveTo((a + b) * 0.5f);
				// (dy, -dx) is the edge turned a quarter turn; the tick is one tenth of the edge
				// length. For the edge (0,0)→(1,0), it runs from (0.5,0) to (0.5,-0.1).
				this.d.LineTo((a + b) * 0.5f + new Vector2((b - a).Y, -(b - a).X) * 0.1f, color);
			}
		}

		public override void DrawSolidPolygon(ref FixedArray8<Vector2> vertices, int count, Color color)
		{
			this.DrawPolygon(ref vertices, count, color);
		}

		public override void DrawCircle(Vector2 center, float radius, Color color)
		{
			this.d.DrawCircle(center, radius, color);
		}

		public override void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, Color color)
		{
			this.DrawCircle(center, radius, color);
			this.d.MoveTo(center);
			this.d.LineTo(center + axis * radius, color);
		}

		public override void DrawSegment(Vector2 p1, Vector2 p2, Color color)
		{
			this.d.MoveTo(p1);
			this.d.LineTo(p2, color);			
		}

		public override void DrawTransform(ref Transform xf)
		{
			this.d.MoveTo(xf.Position);
			// The rotation's columns are the body's local x and y axes, drawn 0.4 units long in
			// red and green.
			this.d.LineTo(xf.Position + xf.R.col1 * TransformAxisLength, TransformXAxisColor);
			this.d.MoveTo(xf.Position);
			this.d.LineTo(xf.Position + xf.R.col2 * TransformAxisLength, TransformYAxisColor);
		}
	}
}
