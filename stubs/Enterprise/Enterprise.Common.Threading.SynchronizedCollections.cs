// Stand-in for the namespace Enterprise.Common.Threading.SynchronizedCollections of the maker's general utility library.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Enterprise.Common.Threading.SynchronizedCollections
{
    /// <summary>A list guarded by a lock; enumeration walks a snapshot.</summary>
    public sealed class SynchronizedList<T> : IEnumerable<T>
    {
        private readonly object _sync = new object();
        private readonly List<T> _items;

        public SynchronizedList(IEnumerable<T> items)
        {
            _items = new List<T>(items);
        }

        public void Add(T item)
        {
            lock (_sync)
            {
                _items.Add(item);
            }
        }

        public int RemoveAll(Predicate<T> match)
        {
            lock (_sync)
            {
                return _items.RemoveAll(match);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] snapshot;
            lock (_sync)
            {
                snapshot = _items.ToArray();
            }

            return ((IEnumerable<T>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
