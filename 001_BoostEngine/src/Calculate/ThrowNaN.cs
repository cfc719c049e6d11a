/*
 * Offers a static Enable call whose body is empty, so it changes nothing.
 */
using Microsoft.Xna.Framework;
using System.Runtime;

namespace Boost.Engine.Calculate
{
	public static class ThrowNaN
	{
		public static void Enable()
		{
		}
	}
}
