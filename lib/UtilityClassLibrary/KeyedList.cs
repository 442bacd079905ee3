using System.Collections;
using System.Collections.Generic;

namespace UtilityClassLibrary
{
    /// <summary>
    /// A dictionary that enumerates its pairs in the order the keys were first added.
    /// </summary>
    public class KeyedList<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        private Dictionary<K, V> map = new Dictionary<K, V>();
        private List<K> keys = new List<K>();

        /// <summary>
        /// Throws ArgumentException if the key is already present, like Dictionary.Add.
        /// </summary>
        public void Add(K key, V value)
        {
            map.Add(key, value);
            keys.Add(key);
        }

        public bool TryGetValue(K key, out V value)
        {
            return map.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            foreach (K key in keys)
            {
                yield return new KeyValuePair<K, V>(key, map[key]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
