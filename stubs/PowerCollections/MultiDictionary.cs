// Stand-in for Wintellect.PowerCollections (not served by the package registry): a dictionary
// that maps each key to a collection of values, with the members the simulator calls.
using System;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    [Serializable]
    public class MultiDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> items = new Dictionary<TKey, List<TValue>>();
        private readonly bool allowDuplicateValues;

        /// <param name="allowDuplicateValues">Whether a key may hold the same value more than once.</param>
        public MultiDictionary(bool allowDuplicateValues)
        {
            this.allowDuplicateValues = allowDuplicateValues;
        }

        public bool ContainsKey(TKey key)
        {
            return items.ContainsKey(key);
        }

        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!items.TryGetValue(key, out values))
                items.Add(key, values = new List<TValue>());
            if (allowDuplicateValues || !values.Contains(value))
                values.Add(value);
        }

        /// <summary>Removes one occurrence of value from key; the key goes with its last value.</summary>
        public bool Remove(TKey key, TValue value)
        {
            List<TValue> values;
            if (!items.TryGetValue(key, out values) || !values.Remove(value))
                return false;
            if (values.Count == 0)
                items.Remove(key);
            return true;
        }

        /// <summary>The values of key; empty when the key is absent.</summary>
        public ICollection<TValue> this[TKey key]
        {
            get
            {
                List<TValue> values;
                return items.TryGetValue(key, out values) ? values.AsReadOnly() : (ICollection<TValue>)new TValue[0];
            }
        }

        public void Clear()
        {
            items.Clear();
        }
    }
}
