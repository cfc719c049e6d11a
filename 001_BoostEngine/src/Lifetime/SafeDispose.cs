/*
 * Atomically swaps the variable to null, then disposes the object it held, so two racing callers
 * dispose it only once.
 */
using System;
using System.Threading;

namespace Boost.Engine.Lifetime
{
	public static class SafeDispose
	{
		public static void Dispose<T>(ref T dispose) where T : class, IDisposable
		{
			var temp = Interlocked.Exchange(ref dispose, null);
			if (temp != null)
				temp.Dispose();
		}
	}
}
