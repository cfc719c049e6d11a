/*
 * Draws a circle outline as 16 straight segments of 22.5 degrees each, starting at angle 0. The
 * last step lands back on the start point and closes the outline.
 */
using System;
using Microsoft.Xna.Framework;

namespace Boost
{
	class RenderDebug2D: Boost.Engine.Rendering.RenderDebug
	{
		const int CircleSegmentCount = 16;
		const double CircleSegmentAngle = Math.PI * 2.0 / CircleSegmentCount;

		public void DrawCircle(Vector2 center, float radius, Microsoft.Xna.Framework.Color color)
		{
			MoveTo(center + new Vector2(radius, 0f));
			for (int i = 1; i <= CircleSegmentCount; ++i)
			{
				double angle = CircleSegmentAngle * i;
				LineTo(center + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius, color);
			}
		}
	}
}
