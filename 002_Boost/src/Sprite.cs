/*
 * Value type that bundles two integer indices, a texture name, a SpriteType and a RectangleF; the
 * constructor copies each argument into its matching field.
 */
using System;
using Boost.Engine.Calculate;

namespace Boost
{
    internal struct Sprite
    {
        public int Base;
        public int Layer;
        public string Texture;

        public SpriteType Type;
        public RectangleF Rectangle;
        public Sprite(int b, int l, string a, SpriteType t, RectangleF r)
        {
            Base = b;
            Layer = l;
            Texture = a;

            Type = t;
            Rectangle = r;
        }
    }
}
