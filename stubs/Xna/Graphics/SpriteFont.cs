// Stand-in for XNA 4.0's SpriteFont (Microsoft.Xna.Framework.Graphics): an empty placeholder from ContentManager.Load<SpriteFont>.
namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class SpriteFont
	{
		SpriteFont()
		{
		}
	}
}
