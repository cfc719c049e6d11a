/*
 * The abstract base for weapon effects, plus a static table of six instances in which each
 * instance's Index equals its position. Subclasses supply the name, duration, indicator colour,
 * sound and debug drawing. The virtual hooks default to no effect.
 */
using System;
using Boost.Engine.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boost
{
    abstract class Weapon
    {
        /// <summary>
        /// The array order must match the constants below. Swap names the WeaponTeleport slot.
        /// </summary>
        public static Weapon[] Weapons = new Weapon[]
        {
            new WeaponBubble(0),
			new WeaponWeight(1),
            new WeaponMagnet(2),
            new WeaponTeleport(3),
            new WeaponEnlarge(4),
            new WeaponInvert(5)
        };

        // Indices into Weapons, as the instructions name them
        public const int Bubble = 0, Weight = 1, Magnet = 2, Swap = 3, Enlarge = 4, Invert = 5;

        public int Index { get; private set; }

        public Weapon(int index)
        {
            Index = index;
        }
        public abstract string Name { get; }
        public abstract float Duration { get; }
        public abstract Color IndicatorColor { get; }
        public abstract string Sound { get; }
        
        /// <summary>
        /// By default there is no start action, no force, no change of radius, no control inversion
        /// and no swap.
        /// </summary>
        public virtual void BeginEffect(Avatar shooter, Avatar target)
        {
            // does nothing by itself
        }
        public virtual Vector2 ApplyForce(Avatar player)
        {
            return Vector2.Zero;
        }
        public virtual float ChangeRadius()
        {
            return 0;
        }

		public virtual bool InvertControls()
		{
			return false;
		}
		
		public virtual void SwapStuff(int original, int swap)
		{
		}

		public abstract void DrawDebug(Camera camera, RenderDebug2D d, Avatar player);
    }
}
