// Stand-in for XNA 4.0's SpriteBatch (Microsoft.Xna.Framework.Graphics): accepts the calls and draws nothing.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// Every call draws nothing; unlike XNA, Draw outside Begin and End doesn't throw.
	/// </summary>
	public class SpriteBatch : IDisposable
	{
		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
		}

		public void Begin()
		{
		}

		public void Begin(SpriteSortMode sortMode, BlendState blendState)
		{
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
		{
		}

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
		{
		}

		public void End()
		{
		}

		public void Dispose()
		{
		}
	}
}
