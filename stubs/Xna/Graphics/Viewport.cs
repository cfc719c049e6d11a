// Stand-in for XNA 4.0's Viewport (Microsoft.Xna.Framework.Graphics): position and size; the whole viewport is title-safe.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
	public struct Viewport
	{
		public Viewport(int x, int y, int width, int height)
			: this()
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		public Rectangle TitleSafeArea
		{
			get { return new Rectangle(X, Y, Width, Height); }
		}
	}
}
