/*
 * Holds either a Texture2D or a Background in one object field, and isBackground records which
 * constructor ran. The Texture and Background properties cast without checking, so reading the one
 * that does not match throws. GetTexture2D checks the flag and returns the underlying Texture2D in
 * both cases.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Boost
{
    internal class ArtworkTexture
    {
        private object texture;
        private bool isBackground;

        public bool IsBackground { get { return isBackground; } }
        
        public Texture2D Texture { get { return (Texture2D)texture; } }
        public Background Background { get { return (Background)texture; } }
        
        public Texture2D GetTexture2D()
        {
            if (IsBackground)
            {
                return Background.Texture;
            }
            return Texture;
        }

        public ArtworkTexture(Texture2D texture2D)
        {
            texture = texture2D;
            isBackground = false;
        }

        public ArtworkTexture(Background background)
        {
            texture = background;
            isBackground = true;
        }
    }
}
