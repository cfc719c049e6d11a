/*
 * Atomically swaps the variable to null, then releases the object it held, so two racing callers
 * release it only once.
 */
using System.Threading;

namespace Boost.Engine.Lifetime
{
	public static class SafeRelease
	{
		public static void Release<T>(ref T dispose) where T : class, IReferenceCount
		{
			var temp = Interlocked.Exchange(ref dispose, null);
			if (temp != null)
				temp.Release();
		}
	}
}
