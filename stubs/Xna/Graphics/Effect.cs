// Stand-in for XNA 4.0's Effect (Microsoft.Xna.Framework.Graphics): a placeholder from ContentManager.Load<Effect>;
// techniques and parameters exist under any name asked (made on first use); nothing is drawn.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class Effect
	{
		EffectTechnique currentTechnique;

		// Made by ContentManager.Load<Effect>.
		internal Effect()
		{
			Techniques = new EffectTechniqueCollection();
			Parameters = new EffectParameterCollection();
			currentTechnique = Techniques[0];
		}

		public EffectTechniqueCollection Techniques { get; private set; }

		public EffectParameterCollection Parameters { get; private set; }

		// The first technique until set.
		public EffectTechnique CurrentTechnique
		{
			get { return currentTechnique; }
			set { currentTechnique = value; }
		}
	}
}
