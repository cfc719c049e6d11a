// Stand-in for XNA 4.0's Texture2D (Microsoft.Xna.Framework.Graphics): a size and the data it is given; loaded
// textures are 1x1 placeholders.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class Texture2D : Texture
	{
		Array data;

		// The placeholder made by ContentManager.Load<Texture2D>.
		Texture2D()
			: this(null, 1, 1)
		{
		}

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		public void SetData<T>(T[] data) where T : struct
		{
			this.data = data;
		}
	}
}
