/*
 * The weapon that enlarges its target: it lasts 10 Duration units, shows an orange-red indicator
 * of RGB 255, 72, 0, plays the "Enlarge" sound and returns 1 from ChangeRadius.
 */
namespace Boost
{
    class WeaponEnlarge : Weapon
    {
        public WeaponEnlarge(int index)
            :base(index) { }

        public override string Name
        {
            get { return "enlarge"; }
        }

        public override float Duration
        {
            get { return 10; }
        }

        public override Microsoft.Xna.Framework.Color IndicatorColor
        {
            get { return new Microsoft.Xna.Framework.Color(255, 72, 0); }
        }

        public override string Sound
        {
            get { return "Enlarge"; }
        }
        public override float ChangeRadius()
        {
            // as long as we return 1 during the effect's duration it will enlarge
            return 1f;
        }

		/// <summary>
		/// Draws nothing in debug view.
		/// </summary>
		public override void DrawDebug(Camera camera, RenderDebug2D d, Avatar player) { }
    }
}
