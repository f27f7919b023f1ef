// Stand-in for the namespace Enterprise.Common.Threading.SynchronizedCollections of the maker's general utility library: the dictionary the EWS scanning code uses.
using System;
using System.Collections.Generic;

namespace Enterprise.Common.Threading.SynchronizedCollections
{
    /// <summary>A dictionary guarded by a lock; the Execute methods run their action under that lock.</summary>
    public sealed class SynchronizedDictionary<TKey, TValue>
    {
        public void Add(TKey key, TValue value)
        {
            lock (_sync)
            {
                _items.Add(key, value);
            }
        }

        public bool Remove(TKey key)
        {
            lock (_sync)
            {
                return _items.Remove(key);
            }
        }

        /// <summary>Runs the action on the value of the key; nothing happens for an unknown key.</summary>
        public void ExecuteIfKeyExists(TKey key, Action<TValue> action)
        {
            lock (_sync)
            {
                if (_items.TryGetValue(key, out var value))
                {
                    action(value);
                }
            }
        }

        /// <summary>The function's result on the value of the key, or the default result for an unknown key.</summary>
        public TResult ExecuteIfKeyExists<TResult>(TKey key, Func<TValue, TResult> function, TResult defaultResult)
        {
            lock (_sync)
            {
                return _items.TryGetValue(key, out var value) ? function(value) : defaultResult;
            }
        }

        private readonly object _sync = new object();
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
    }
}
