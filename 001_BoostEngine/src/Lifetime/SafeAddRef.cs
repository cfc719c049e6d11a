/*
 * Calls AddRef on a reference-counted object, and does nothing when it is null.
 */
namespace Boost.Engine.Lifetime
{
	public static class SafeAddRef
	{
		public static void AddRef(IReferenceCount addref)
		{
			if (addref != null)
				addref.AddRef();
		}
	}
}
