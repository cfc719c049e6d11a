// Stand-in for XNA 4.0's EffectPass and EffectPassCollection (Microsoft.Xna.Framework.Graphics): passes exist under
// any index asked; Apply() does nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
	public class EffectPass
	{
		internal EffectPass()
		{
		}

		public void Apply()
		{
		}
	}

	public class EffectPassCollection
	{
		readonly List<EffectPass> passes = new List<EffectPass>();

		internal EffectPassCollection()
		{
		}

		public EffectPass this[int index]
		{
			get
			{
				lock (passes)
				{
					while (passes.Count <= index)
						passes.Add(new EffectPass());
					return passes[index];
				}
			}
		}
	}
}
