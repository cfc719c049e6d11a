/*
 * Defines the weight weapon, which for seven seconds pushes its holder toward negative y and draws
 * a small debug square offset from the holder.
 */
using Boost.Engine;
using Boost.Engine.Rendering;
using Microsoft.Xna.Framework;


namespace Boost
{
    class WeaponWeight : Weapon
    {
        public override string Name { get { return "weight"; } }
        public override float Duration { get { return 7f; } }
        public override Color IndicatorColor { get { return new Color(92, 59, 82); } }
        public override string Sound { get { return "Weight"; } }


        public WeaponWeight(int index) : base(index)
        {
        }


        public override Vector2 ApplyForce(Avatar player)
        {
            // Scaling by mass gives the same acceleration of 7 toward negative y whatever the
            // avatar's mass.
            return new Vector2(0, -7) * player.Mass;
        }


        public override void DrawDebug(Camera camera, RenderDebug2D d, Avatar player)
        {
            d.MoveTo(player.Position.X - 0.2f, player.Position.Y - 1.2f);
            d.LineTo(player.Position.X + 0.2f, player.Position.Y - 1.2f, player.Color);
            d.LineTo(player.Position.X + 0.2f, player.Position.Y - 1.6f, player.Color);
            d.LineTo(player.Position.X - 0.2f, player.Position.Y - 1.6f, player.Color);
            d.LineTo(player.Position.X - 0.2f, player.Position.Y - 1.2f, player.Color);
        }
    }
}
