// Stand-in for Wintellect.PowerCollections (not served by the package registry): an unordered set
// with the members the simulator calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    [Serializable]
    public class Set<T> : IEnumerable<T>
    {
        private readonly HashSet<T> items = new HashSet<T>();

        /// <summary>Adds item, replacing an equal one. Returns whether the set already held an equal item.</summary>
        public bool Add(T item)
        {
            bool found = items.Remove(item);
            items.Add(item);
            return found;
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
