// Stand-in for XNA 4.0's DisplayMode (Microsoft.Xna.Framework.Graphics): size; the whole screen is title-safe.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
	public class DisplayMode
	{
		internal DisplayMode(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		public Rectangle TitleSafeArea
		{
			get { return new Rectangle(0, 0, Width, Height); }
		}
	}
}
