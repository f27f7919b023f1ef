// Stand-in for the namespace Enterprise.Common.ExtensionAlgorithms of the maker's general utility library.
using System;

namespace Enterprise.Common.ExtensionAlgorithms
{
    /// <summary>String comparison helpers.</summary>
    public static class StringAlgorithms
    {
        /// <summary>Ordinal comparison that ignores case; two nulls are equal.</summary>
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
