// Stand-in for XNA 4.0's EffectTechnique and EffectTechniqueCollection (Microsoft.Xna.Framework.Graphics):
// a technique exists under any name or index asked; the first one asked by index 0 is the default.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
	public class EffectTechnique
	{
		internal EffectTechnique(string name)
		{
			Name = name;
			Passes = new EffectPassCollection();
		}

		public string Name { get; private set; }

		public EffectPassCollection Passes { get; private set; }
	}

	public class EffectTechniqueCollection
	{
		readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

		internal EffectTechniqueCollection()
		{
		}

		// Index 0 is the default technique; others are made on demand.
		public EffectTechnique this[int index]
		{
			get
			{
				lock (techniques)
				{
					while (techniques.Count <= index)
						techniques.Add(new EffectTechnique("Technique" + techniques.Count));
					return techniques[index];
				}
			}
		}

		public EffectTechnique this[string name]
		{
			get
			{
				lock (techniques)
				{
					foreach (EffectTechnique technique in techniques)
						if (technique.Name == name)
							return technique;
					EffectTechnique added = new EffectTechnique(name);
					techniques.Add(added);
					return added;
				}
			}
		}
	}
}
