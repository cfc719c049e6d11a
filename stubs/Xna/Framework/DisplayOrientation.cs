// Stand-in for XNA 4.0's DisplayOrientation (Microsoft.Xna.Framework): only Default is used.
namespace Microsoft.Xna.Framework
{
	public enum DisplayOrientation
	{
		Default = 0,
	}
}
