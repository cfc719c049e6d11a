// Stand-in for XNA 4.0's ContentManager (Microsoft.Xna.Framework.Content): Load<T> reads no file and gives a blank
// placeholder made by T's parameterless constructor (public or not), e.g. a 1x1 Texture2D or an Effect whose
// techniques and parameters exist under any name. Each asset name gives the same object until Dispose.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Content
{
	public class ContentManager : IDisposable
	{
		readonly IServiceProvider serviceProvider;
		readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

		public ContentManager(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
			RootDirectory = "";
		}

		public string RootDirectory { get; set; }

		public T Load<T>(string assetName)
		{
			lock (loaded)
			{
				object asset;
				if (!loaded.TryGetValue(assetName, out asset))
				{
					asset = Activator.CreateInstance(typeof(T), true);
					loaded.Add(assetName, asset);
				}
				return (T)asset;
			}
		}

		// Disposes every loaded asset that can be disposed.
		public void Dispose()
		{
			lock (loaded)
			{
				foreach (object asset in loaded.Values)
				{
					IDisposable disposable = asset as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
				loaded.Clear();
			}
		}
	}
}
