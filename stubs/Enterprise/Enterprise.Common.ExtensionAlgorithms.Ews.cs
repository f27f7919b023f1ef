// Stand-in for the namespace Enterprise.Common.ExtensionAlgorithms of the maker's general utility library: the helper only the EWS scanning code uses.
using System.Globalization;

namespace Enterprise.Common.ExtensionAlgorithms
{
    /// <summary>Culture-independent formatting.</summary>
    public static class EwsFormatHelpers
    {
        /// <summary>string.Format with the invariant culture.</summary>
        public static string FormatInvariant(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
