// Stand-in for XNA 4.0's EffectParameter and EffectParameterCollection (Microsoft.Xna.Framework.Graphics): a parameter
// exists under any name asked (made on first use) and keeps the last value set.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// Unlike XNA, where an unknown name gives null, the indexer makes a parameter on first use;
	/// SetValue only stores the value and checks no type.
	/// </summary>
	public class EffectParameter
	{
		object value;

		internal EffectParameter(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public void SetValue(float value)
		{
			this.value = value;
		}

		public void SetValue(Vector2 value)
		{
			this.value = value;
		}

		public void SetValue(Vector4 value)
		{
			this.value = value;
		}

		public void SetValue(Vector4[] value)
		{
			this.value = value;
		}

		public void SetValue(Matrix value)
		{
			this.value = value;
		}

		public void SetValue(Texture value)
		{
			this.value = value;
		}
	}

	public class EffectParameterCollection
	{
		readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

		internal EffectParameterCollection()
		{
		}

		public EffectParameter this[string name]
		{
			get
			{
				lock (parameters)
				{
					EffectParameter parameter;
					if (!parameters.TryGetValue(name, out parameter))
					{
						parameter = new EffectParameter(name);
						parameters.Add(name, parameter);
					}
					return parameter;
				}
			}
		}
	}
}
