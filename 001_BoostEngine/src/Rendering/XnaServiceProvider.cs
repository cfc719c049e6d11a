/*
 * Answers requests for IGraphicsDeviceService with the wrapped object, and returns null for any
 * other service type.
 */
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Boost.Engine.Rendering
{
	public class XnaServiceProvider : IServiceProvider
	{
		IGraphicsDeviceService graphicsDeviceService;

		public XnaServiceProvider(IGraphicsDeviceService g)
		{
			graphicsDeviceService = g;
		}

		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IGraphicsDeviceService))
				return graphicsDeviceService;
			return null;
		}
	}
}
