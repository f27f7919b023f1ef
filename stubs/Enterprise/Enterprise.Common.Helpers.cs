// Stand-in for the namespace Enterprise.Common.Helpers of the maker's general utility library.
using System;
using System.Collections.Generic;

namespace Enterprise.Common.Helpers
{
    /// <summary>
    /// A fixed one-to-one map built with <see cref="DefineMapping"/>; mapping an undefined value
    /// throws.
    /// </summary>
    public sealed class OneToOneMapper<TFrom, TTo>
    {
        private readonly Dictionary<TFrom, TTo> _forward = new Dictionary<TFrom, TTo>();
        private readonly HashSet<TTo> _targets = new HashSet<TTo>();

        public OneToOneMapper<TFrom, TTo> DefineMapping(TFrom from, TTo to)
        {
            if (_forward.ContainsKey(from))
            {
                throw new ArgumentException(string.Format("A mapping for '{0}' is already defined.", from));
            }

            if (!_targets.Add(to))
            {
                throw new ArgumentException(string.Format("'{0}' is already the target of another mapping.", to));
            }

            _forward.Add(from, to);
            return this;
        }

        public TTo Map(TFrom from)
        {
            TTo to;
            if (!_forward.TryGetValue(from, out to))
            {
                throw new ArgumentOutOfRangeException(nameof(from), from, "No mapping is defined for this value.");
            }

            return to;
        }
    }
}
