// Stand-in for the namespace Enterprise.Common.Text of the maker's general utility library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Enterprise.Common.Text
{
    /// <summary>
    /// Matches strings against a set of wildcard patterns ('*' any run of characters, '?' one
    /// character), ignoring case; a pattern must match the whole string.
    /// </summary>
    public sealed class WildcardSequenceMatcher
    {
        private readonly Regex[] _patterns;

        /// <summary>A matcher without patterns: nothing matches.</summary>
        public WildcardSequenceMatcher()
            : this(Enumerable.Empty<string>())
        {
        }

        public WildcardSequenceMatcher(IEnumerable<string> wildcards)
        {
            _patterns = (wildcards ?? Enumerable.Empty<string>())
                .Where(wildcard => !string.IsNullOrEmpty(wildcard))
                .Select(ToRegex)
                .ToArray();
        }

        public bool IsMatched(string value)
        {
            return value != null && _patterns.Any(pattern => pattern.IsMatch(value));
        }

        public bool AnyMatched(IEnumerable<string> values)
        {
            return values != null && values.Any(IsMatched);
        }

        private static Regex ToRegex(string wildcard)
        {
            var pattern = "^" + Regex.Escape(wildcard.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
        }
    }
}
