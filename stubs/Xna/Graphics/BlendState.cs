// Stand-in for XNA 4.0's BlendState (Microsoft.Xna.Framework.Graphics): keeps the blend factors it is given.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class BlendState : IDisposable
	{
		public Blend ColorSourceBlend { get; set; }
		public Blend AlphaSourceBlend { get; set; }
		public Blend ColorDestinationBlend { get; set; }
		public Blend AlphaDestinationBlend { get; set; }

		public void Dispose()
		{
		}
	}
}
