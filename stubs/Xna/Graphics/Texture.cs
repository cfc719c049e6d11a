// Stand-in for XNA 4.0's Texture (Microsoft.Xna.Framework.Graphics): the base class, used only as a parameter type.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public abstract class Texture : IDisposable
	{
		public void Dispose()
		{
		}
	}
}
