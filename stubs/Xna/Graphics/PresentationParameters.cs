// Stand-in for XNA 4.0's PresentationParameters (Microsoft.Xna.Framework.Graphics): plain settings holder.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
	public class PresentationParameters
	{
		public bool IsFullScreen { get; set; }
		public IntPtr DeviceWindowHandle { get; set; }
		public SurfaceFormat BackBufferFormat { get; set; }
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public DepthFormat DepthStencilFormat { get; set; }
		public DisplayOrientation DisplayOrientation { get; set; }
		public int MultiSampleCount { get; set; }
		public PresentInterval PresentationInterval { get; set; }
		/// <summary>
		/// Defaults to PreserveContents here, while a new XNA instance defaults to DiscardContents.
		/// </summary>
		public RenderTargetUsage RenderTargetUsage { get; set; }
	}
}
