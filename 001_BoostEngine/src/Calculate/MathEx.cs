/*
 * Rounds an int up to a power of two by filling in every bit below the highest one; 5 becomes 8,
 * and 8 stays 8.
 */
namespace Boost.Engine.Calculate
{
	public static class MathEx
	{
		public static int NextPowerOfTwo(int value)
		{
			value--;
			value |= value >> 1;
			value |= value >> 2;
			value |= value >> 4;
			value |= value >> 8;
			value |= value >> 16;
			value++;
			return value;
		}
	}
}
