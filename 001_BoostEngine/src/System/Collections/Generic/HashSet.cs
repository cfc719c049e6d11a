#if XBOX
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Collections.Generic
{
    /// <summary>
    /// Set semantics over a dictionary: keys are the elements and the Boolean value is unused.
    /// </summary>
    public class HashSet<T> : IEnumerable<T>
    {
        Dictionary<T, Boolean> hash;

        public HashSet() { hash = new Dictionary<T, bool>(); }

        public HashSet(IEnumerable<T> collection)
        {
            hash = new Dictionary<T, bool>();
            // Indexer assignment lets duplicates in the source collection collapse silently
            // instead of throwing.
            foreach (T t in collection) hash[t] = true;
        }

        public Int32 Count { get { return hash.Count; } }

        public void Add(T element)
        {
            // Adding an existing element is a no-op; a null element throws from the dictionary.
            if (!hash.ContainsKey(element)) hash.Add(element, true);
        }

        public void Clear()
        {
            hash.Clear();
        }

        public Boolean Contains(T element)
        {
            return hash.ContainsKey(element);
        }

        public void Remove(T element)
        {
            hash.Remove(element);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration order is whatever the dictionary's key order is, not insertion order.
            return hash.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return hash.Keys.GetEnumerator();
        }
    }
}
#endif
