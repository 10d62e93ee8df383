// Stand-in for Wintellect.PowerCollections (not served by the package registry): a set kept in
// the sort order of its items, reachable by index, with the members the simulator calls. It
// serializes with BinaryFormatter and, as a collection of T, with XmlSerializer.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    [Serializable]
    public class OrderedSet<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>The item at index in sort order; ArgumentOutOfRangeException past the end.</summary>
        public T this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>Adds item, replacing an equal one. Returns whether the set already held an equal item.</summary>
        public bool Add(T item)
        {
            int index = items.BinarySearch(item);
            if (index >= 0)
            {
                items[index] = item;
                return true;
            }
            items.Insert(~index, item);
            return false;
        }

        public void AddMany(IEnumerable<T> collection)
        {
            foreach (T item in collection)
                Add(item);
        }

        public bool Contains(T item)
        {
            return items.BinarySearch(item) >= 0;
        }

        public bool Remove(T item)
        {
            int index = items.BinarySearch(item);
            if (index < 0)
                return false;
            items.RemoveAt(index);
            return true;
        }

        /// <summary>Removes the items of collection; returns how many were in the set.</summary>
        public int RemoveMany(IEnumerable<T> collection)
        {
            int removed = 0;
            foreach (T item in collection)
                if (Remove(item))
                    removed++;
            return removed;
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>A new set of the items of this set that are not in otherSet.</summary>
        public OrderedSet<T> Difference(OrderedSet<T> otherSet)
        {
            var result = new OrderedSet<T>();
            foreach (T item in items)
                if (!otherSet.Contains(item))
                    result.items.Add(item);
            return result;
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
