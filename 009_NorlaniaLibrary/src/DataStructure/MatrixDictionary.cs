/*
 * Two keyed containers built on Dictionary. MatrixDictionary keeps one inner dictionary per first
 * key. NonUniqueHashTable keeps one list of values per key.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norlania.Library.DataStructure
{
    /// <summary>A table of values addressed by two keys (row and column).</summary>
    public interface IMatrixDictionary<TKey1, TKey2, TValue>
    {
        void Put(TKey1 key1, TKey2 key2, TValue value);
        /// <summary>The stored value, or the default of TValue when the pair is not there.</summary>
        TValue Get(TKey1 key1, TKey2 key2);
        bool ContainsKeys(TKey1 key1, TKey2 key2);
        IEnumerable<TValue> ValuesByKey1(TKey1 key1);
    }

    public class MatrixDictionary<TKey1, TKey2, TValue> : IMatrixDictionary<TKey1, TKey2, TValue>
    {
        /// <summary>
        /// Inner dictionaries are created only on the first Put for a row key. Nothing ever removes
        /// them.
        /// </summary>
        private readonly Dictionary<TKey1, Dictionary<TKey2, TValue>> _rows = new Dictionary<TKey1, Dictionary<TKey2, TValue>>();

        public void Put(TKey1 key1, TKey2 key2, TValue value)
        {
            // On the first value for key1, its row is created and stored before the value is
            // written. A repeated key pair overwrites the earlier value.
            if (!_rows.TryGetValue(key1, out var row)) _rows.Add(key1, row = new Dictionary<TKey2, TValue>());
            row[key2] = value;
        }

        public TValue Get(TKey1 key1, TKey2 key2)
        {
            // A stored default value and a missing pair both return the same thing here;
            // ContainsKeys tells the two apart.
            return _rows.TryGetValue(key1, out var row) && row.TryGetValue(key2, out var value) ? value : default(TValue);
        }

        public bool ContainsKeys(TKey1 key1, TKey2 key2)
        {
            return _rows.TryGetValue(key1, out var row) && row.ContainsKey(key2);
        }

        public IEnumerable<TValue> ValuesByKey1(TKey1 key1)
        {
            // Returns a new list of the row's values, so later Puts do not change it. An unknown
            // key gives an empty list.
            return _rows.TryGetValue(key1, out var row) ? row.Values.ToList() : new List<TValue>();
        }
    }

    /// <summary>A dictionary in which a key can hold several values.</summary>
    public class NonUniqueHashTable<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> _values = new Dictionary<TKey, List<TValue>>();

        public int Count => _values.Count;
        public ICollection<TKey> Keys => _values.Keys;

        public void Add(TKey key, TValue value)
        {
            // Values under one key keep the order in which they were added, and duplicates are
            // kept.
            if (!_values.TryGetValue(key, out var list)) _values.Add(key, list = new List<TValue>());
            list.Add(value);
        }

        public IList<TValue> GetValues(TKey key)
        {
            // For a known key, this returns the stored list itself, so changing it changes the
            // table. For an unknown key, it returns a new empty list that is not stored.
            return _values.TryGetValue(key, out var list) ? list : new List<TValue>();
        }
    }
}
