/*
 * Weapon subclass whose InvertControls override always returns true; the other overrides supply a
 * fixed name, a duration of 10.0, a mid-grey indicator colour and a sound name, and its debug
 * drawing does nothing.
 */
using Boost.Engine.Calculate;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Boost
{
    class WeaponInvert : Weapon
    {
        public override string Name
        {
            get { return "invert"; }
        }

        public override float Duration
        {
            get { return 10.0f; }
        }

        public override Color IndicatorColor
        {
            get { return new Color(128, 128, 128); }
        }

        public override string Sound
        {
            get { return "Invert"; }
        }

        /// <summary>
        /// The index is passed unchanged to the Weapon base constructor.
        /// </summary>
        public WeaponInvert(int index)
            : base(index)
        {
        }

        public override bool InvertControls()
        {
            return true;
        }

        public override void DrawDebug(Camera camera, RenderDebug2D d, Avatar player)
        {
        }
    }
}
