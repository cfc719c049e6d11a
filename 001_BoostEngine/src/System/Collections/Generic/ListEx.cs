#if XBOX
using System;

namespace System.Collections.Generic
{
	public static class ListEx
	{
		/// <summary>
		/// Returns a new list in original order; the source list is left unchanged.
		/// </summary>
		public static List<T> FindAll<T>(this List<T> list, Predicate<T> match)
		{
			var result = new List<T>();
			foreach (T t in list)
				if (match(t))
					result.Add(t);
			return result;
		}
	}
}
#endif
