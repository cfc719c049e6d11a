using System;
using Microsoft.Xna.Framework;

namespace Boost
{
	/// <summary>
	/// Bubble weapon. A hit stops the target's velocity, and for four seconds the weapon applies a
	/// force of (0, 6) scaled by the player's mass. The debug view draws a dashed ring around the
	/// player.
	/// </summary>
	internal class WeaponBubble : Weapon
	{
		public override string Name { get { return "bubble"; } }
		public override float Duration { get { return 4.0f; } }

		public override Color IndicatorColor { get { return new Color(0, 107, 152); } }
		public override string Sound { get { return "Bubble"; } }

		public WeaponBubble(int index)
			: base(index)
		{
		}

		public override void BeginEffect(Avatar shooter, Avatar target)
		{
			target.KillVelocity();
		}

		public override Vector2 ApplyForce(Avatar player)
		{
			// Scaling by mass gives every player the same acceleration regardless of weight.
			return new Vector2(0, 6f) * player.Mass;
		}
		
		public override void DrawDebug(Camera camera, RenderDebug2D d, Avatar player)
		{
			// a runs 0, 2, …, 14, drawing eight arcs of π/8 each with equal gaps, on a ring of
			// radius 1.2.
			for (int a = 0; a < 16; a += 2)
			{
				double angle = Math.PI * 0.125 * a;
				d.MoveTo(player.Position + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * 1.2f);
				angle += Math.PI * 0.125;
				d.LineTo(player.Position + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * 1.2f, player.Color);
			}
		}
	}
}
