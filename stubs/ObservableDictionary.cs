// Stand-in for DrWPF.Windows.Data.ObservableDictionary, an outside library that no package
// registry serves. It holds only what this program calls: Add, the indexer and enumeration of
// the pairs in the order they were added, as a combo box ItemsSource.
using System.Collections;
using System.Collections.Generic;

namespace DrWPF.Windows.Data
{
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly List<KeyValuePair<TKey, TValue>> pairs = new List<KeyValuePair<TKey, TValue>>();

        public void Add(TKey key, TValue value)
        {
            if (IndexOf(key) >= 0)
                throw new System.ArgumentException("An item with the same key has already been added.");
            pairs.Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        public TValue this[TKey key]
        {
            get
            {
                int index = IndexOf(key);
                if (index < 0)
                    throw new KeyNotFoundException();
                return pairs[index].Value;
            }
        }

        private int IndexOf(TKey key)
        {
            return pairs.FindIndex(p => EqualityComparer<TKey>.Default.Equals(p.Key, key));
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return pairs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
