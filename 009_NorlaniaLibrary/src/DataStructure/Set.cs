/*
 * An ordered set: the list gives the order of first insertion, and the HashSet answers membership;
 * both must always hold the same items.
 */
using System.Collections;
using System.Collections.Generic;

namespace Norlania.Library.DataStructure
{
    /// <summary>A set that keeps its items in the order they were first added.</summary>
    public class Set<T> : ICollection<T>, IReadOnlyCollection<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly HashSet<T> _lookup = new HashSet<T>();

        public Set()
        {
        }

        public Set(IEnumerable<T> items)
        {
            AddRange(items);
        }

        public int Count => _items.Count;
        public bool IsReadOnly => false;

        /// <summary>False when the item was already in the set.</summary>
        public bool Add(T item)
        {
            // The HashSet decides whether the item is new, so the list never gets a duplicate and
            // the first position is kept.
            if (!_lookup.Add(item)) return false;
            _items.Add(item);
            return true;
        }

        /// <summary>
        /// Through ICollection the bool result is dropped, so adding a duplicate there is silently
        /// ignored.
        /// </summary>
        void ICollection<T>.Add(T item) => Add(item);

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items) Add(item);
        }

        public bool Remove(T item)
        {
            // The list is touched only if the HashSet held the item. Its Remove is a linear
            // search.
            return _lookup.Remove(item) && _items.Remove(item);
        }

        public bool Contains(T item) => _lookup.Contains(item);

        public void Clear()
        {
            _items.Clear();
            _lookup.Clear();
        }

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
