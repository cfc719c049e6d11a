// Stand-in for XNA 4.0's DeviceLostException (Microsoft.Xna.Framework.Graphics): caught by the engine, never thrown here.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class DeviceLostException : Exception
	{
	}
}
