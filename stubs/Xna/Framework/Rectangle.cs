// Stand-in for XNA 4.0's Rectangle (Microsoft.Xna.Framework): integer rectangle with public fields.
using System;

namespace Microsoft.Xna.Framework
{
	public struct Rectangle
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public int Left { get { return X; } }
		public int Right { get { return X + Width; } }
		public int Top { get { return Y; } }
		public int Bottom { get { return Y + Height; } }

		// The overlap of a and b, or an all-zero rectangle when they don't overlap.
		public static Rectangle Intersect(Rectangle a, Rectangle b)
		{
			int left = Math.Max(a.Left, b.Left);
			int top = Math.Max(a.Top, b.Top);
			int right = Math.Min(a.Right, b.Right);
			int bottom = Math.Min(a.Bottom, b.Bottom);
			if (right <= left || bottom <= top)
				return new Rectangle(0, 0, 0, 0);
			return new Rectangle(left, top, right - left, bottom - top);
		}

		public override string ToString()
		{
			return "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}";
		}
	}
}
