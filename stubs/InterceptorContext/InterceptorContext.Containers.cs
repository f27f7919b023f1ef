// Stand-in for the namespace InterceptorContext.Containers of the interceptors' shared library (the raw property set of a message).
using System;
using System.Collections.Generic;

namespace InterceptorContext.Containers
{
    /// <summary>
    /// The named properties of one message as the interceptor hands them over; the typed
    /// message-property classes read and write through it.
    /// </summary>
    public sealed class PropertySet
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

        /// <summary>The names of the properties that hold a value.</summary>
        public IEnumerable<string> Names
        {
            get { return _values.Keys; }
        }

        public bool Contains(string name)
        {
            return _values.ContainsKey(name);
        }

        /// <summary>The value of the property, or the default of <typeparamref name="T"/> when it is not set.</summary>
        public T Get<T>(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) && value is T typed ? typed : default(T);
        }

        public void Set<T>(string name, T value)
        {
            _values[name] = value;
        }
    }
}
