// Stand-in for the namespace Enterprise.Common.Collections of the maker's general utility library: the helper only the EWS scanning code uses.
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Common.Collections
{
    /// <summary>Sequence helpers of the EWS scanning code.</summary>
    public static class EwsCollectionHelpers
    {
        /// <summary>The items' texts joined with the separator, for example "Ann;Bob".</summary>
        public static string JoinToString<T>(this IEnumerable<T> source, char separator)
        {
            return string.Join(separator, source);
        }

        /// <summary>The sequence, or an empty one for null.</summary>
        public static IEnumerable<T> GetEmptyIfNull<T>([NullIsOk] this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }
}
