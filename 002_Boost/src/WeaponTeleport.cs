/*
 * A weapon that swaps the shooter's and target's positions, then has the avatars and every weapon
 * swap their per-index state, so that state follows each avatar.
 */
using System;
using Microsoft.Xna.Framework;
using Boost.Engine.Rendering;

namespace Boost
{
    class WeaponTeleport : Weapon
    {
        public override string Name { get { return "teleport"; } }
        public override float Duration { get { return 2; } }
        public override Color IndicatorColor { get { return new Color(93, 127, 0); } }
        public override string Sound { get { return "Teleport"; } }

        public WeaponTeleport(int index)
            : base(index)
        {
        }

        // Swap your position with target's position
        public override void BeginEffect(Avatar shooter, Avatar target)
        {
            // The target's position is held in pos because it is overwritten before the shooter
            // receives it.
            Vector2 pos = target.Position;
            target.Position = shooter.Position;
            shooter.Position = pos;

            shooter.SwapStuff(target);

            // Swap wepons too
            foreach (Weapon w in Weapons)
                w.SwapStuff(shooter.Index, target.Index);
        }

        public override void DrawDebug(Camera camera, RenderDebug2D d, Avatar player)
        {
        }
    }
}
