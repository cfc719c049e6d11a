// Stand-in for XNA 4.0's Point (Microsoft.Xna.Framework): two public int fields.
namespace Microsoft.Xna.Framework
{
	public struct Point
	{
		public int X;
		public int Y;
	}
}
