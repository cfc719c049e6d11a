// Stand-in for XNA 4.0's RenderTarget2D (Microsoft.Xna.Framework.Graphics): a texture of the given size; nothing is drawn into it.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class RenderTarget2D : Texture2D
	{
		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat)
			: base(graphicsDevice, width, height)
		{
		}
	}
}
