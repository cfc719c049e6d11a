// Stand-in for XNA 4.0's MathHelper (Microsoft.Xna.Framework): real maths; Pi and TwoPi are const float.
using System;

namespace Microsoft.Xna.Framework
{
	public static class MathHelper
	{
		public const float Pi = (float)Math.PI;
		public const float TwoPi = (float)(Math.PI * 2.0);

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		public static float Lerp(float a, float b, float amount)
		{
			return a + (b - a) * amount;
		}
	}
}
