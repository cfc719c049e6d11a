/*
 * Describes one batch of indexed primitives with its layer, texture, parallax factor and
 * world-space bounds, and tests whether it reaches the clip area. GetTransformedBounds offsets the
 * bounds by the camera position scaled by InvParallax, transforms the four corners and takes their
 * axis-aligned box. IsVisible rejects batches with no primitives and those whose box misses the
 * clip rectangle.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Boost
{
	internal class DrawCall
	{
		public int Base;
		public int Layer;
		public Boost.Engine.Calculate.RectangleF Bounds;
		public float InvParallax;
		public ArtworkTexture Texture;

		public int MinVertexIndex;
		public int NumVertices;
		public int StartIndex;
		public int PrimitiveCount;

		public Boost.Engine.Calculate.RectangleF GetTransformedBounds(Vector2 cameraPosition, Matrix transform)
		{
			// For example, with InvParallax 0.5 and the camera at (100, 0), each corner shifts by
			// (50, 0) before the transform.
			var tl = Vector2.Transform(new Vector2(this.Bounds.Left, this.Bounds.Top) + cameraPosition * this.InvParallax, transform);
			var bl = Vector2.Transform(new Vector2(this.Bounds.Left, this.Bounds.Bottom) + cameraPosition * this.InvParallax, transform);
			var tr = Vector2.Transform(new Vector2(this.Bounds.Right, this.Bounds.Top) + cameraPosition * this.InvParallax, transform);
			var br = Vector2.Transform(new Vector2(this.Bounds.Right, this.Bounds.Bottom) + cameraPosition * this.InvParallax, transform);
			// All four corners are needed because the transform may rotate or flip the rectangle,
			// so any corner can be the extreme one.
			float minX = Math.Min(Math.Min(Math.Min(tl.X, bl.X), tr.X), br.X);
			float minY = Math.Min(Math.Min(Math.Min(tl.Y, bl.Y), tr.Y), br.Y);
			float maxX = Math.Max(Math.Max(Math.Max(tl.X, bl.X), tr.X), br.X);
			float maxY = Math.Max(Math.Max(Math.Max(tl.Y, bl.Y), tr.Y), br.Y);
			return new Boost.Engine.Calculate.RectangleF(minX, minY, maxX, maxY);
		}

		public bool IsVisible(Vector2 cameraPosition, Matrix transform, Boost.Engine.Calculate.RectangleF clipRect)
		{
			// Checked first so empty batches skip the corner transforms.
			if (PrimitiveCount <= 0)
				return false;

			var bounds = GetTransformedBounds(cameraPosition, transform);
			if (Boost.Engine.Calculate.RectangleF.Intersect(bounds, clipRect).IsEmpty)
				return false;

			return true;
		}
	}

}
