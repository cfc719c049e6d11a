// Stand-in for XNA 4.0's PlayerIndex (Microsoft.Xna.Framework): One=0 .. Four=3 (used as array indices).
namespace Microsoft.Xna.Framework
{
	public enum PlayerIndex
	{
		One = 0,
		Two = 1,
		Three = 2,
		Four = 3,
	}
}
