// Stand-in for XNA 4.0's GamerServicesDispatcher and GamerServicesNotAvailableException
// (Microsoft.Xna.Framework.GamerServices): Update raises the pending sign-in events on the calling (main) thread.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	public static class GamerServicesDispatcher
	{
		private static bool initialized;

		public static bool IsInitialized { get { return initialized; } }

		public static IntPtr WindowHandle { get; set; }

		// No title update is ever installed, so this is never raised.
#pragma warning disable 67
		public static event EventHandler<EventArgs> InstallingTitleUpdate;
#pragma warning restore 67

		public static void Initialize(IServiceProvider serviceProvider)
		{
			initialized = true;
		}

		public static void Update()
		{
			SignedInGamer.RaisePendingEvents();
		}
	}

	public class GamerServicesNotAvailableException : Exception
	{
	}
}
