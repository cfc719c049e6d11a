// Stand-in for XNA 4.0's Short2 (Microsoft.Xna.Framework.Graphics.PackedVector): two 16-bit ints, X then Y (4 bytes).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Short2
	{
		short x;
		short y;

		public Short2(float x, float y)
		{
			this.x = (short)Math.Round(x);
			this.y = (short)Math.Round(y);
		}
	}
}
