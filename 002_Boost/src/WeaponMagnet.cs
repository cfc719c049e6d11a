using Microsoft.Xna.Framework;
using Boost.Engine.Rendering;

namespace Boost
{
    class WeaponMagnet : Weapon
    {
        public override string Name { get { return "magnet"; } }
        public override float Duration { get { return 3; } }
        public override Color IndicatorColor { get { return new Color(255, 0, 0); } }
        public override string Sound { get { return "Magnet"; } }

        // Pulling direction of everyone affected
        // Since you can't have more than one magnet on at once, we don't need to store vectors per type of magnet
        // We could have magnets have different strengths, but they would both affect the other the same way.
        private Vector2[] orientations;

        public WeaponMagnet(int index)
            : base(index)
        {
        }

        /// <summary>
        /// Gives UnitX before any magnet has been fired, and otherwise the pull direction, which
        /// points from the target back toward the shooter.
        /// </summary>
        public Vector2 GetOrientation(Avatar target)
        {
            if (orientations == null)
                return Vector2.UnitX;

            return -orientations[target.Index];
        }

        public override void BeginEffect(Avatar shooter, Avatar target)
        {
            // Build the indexing lazily
            if (orientations == null)
                orientations = new Vector2[Globals.AvatarCount];

            // A target at the shooter's exact position gives a zero vector, and normalizing it
            // yields NaN components.
            orientations[target.Index] = Vector2.Normalize(target.Position - shooter.Position);
        }

        /// <summary>
        /// The array may be created here by a teleport before any magnet fires, so both indexes
        /// must be below AvatarCount.
        /// </summary>
        public override void SwapStuff(int original, int swap)
        {
            // Build the indexing lazily
            if (orientations == null)
                orientations = new Vector2[Globals.AvatarCount];

            Vector2 orientation = orientations[original];
            orientations[original] = orientations[swap];
            orientations[swap] = orientation;
        }

        public override Vector2 ApplyForce(Avatar player)
        {
            // Scaling by mass gives every avatar the same acceleration toward the shooter, 12
            // units per second squared.
            return -orientations[player.Index] * 12 * player.Mass;
        }

        public override void DrawDebug(Camera camera, RenderDebug2D d, Avatar player)
        {
            // Draws an arrowhead along the pull direction, its tip 1.5 units from the avatar.
            Vector2 normal = orientations[player.Index];
            Vector2 turn = new Vector2(normal.Y, -normal.X);

            d.MoveTo(player.Position + normal * -1 + turn * .25f);
            d.LineTo(player.Position + normal * -1.25f + turn * .25f, player.Color);
            d.LineTo(player.Position + normal * -1.50f, player.Color);
            d.LineTo(player.Position + normal * -1.25f + turn * -.25f, player.Color);
            d.LineTo(player.Position + normal * -1 + turn * -.25f, player.Color);
        }
    }
}
