// Stand-in for XNA 4.0's FrameworkDispatcher (Microsoft.Xna.Framework): each Update is one frame for the gamepads.
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
	public static class FrameworkDispatcher
	{
		public static void Update()
		{
			GamePad.Advance();
		}
	}
}
