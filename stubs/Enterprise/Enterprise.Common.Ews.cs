// Stand-in for the namespace Enterprise.Common of the maker's general utility library: the helpers only the EWS scanning code uses.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Enterprise.Common
{
    /// <summary>Marks a parameter that may be null.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NullIsOkAttribute : Attribute
    {
    }

    /// <summary>Measures the time left of a span that starts when the timer is made.</summary>
    public sealed class CountdownTimer
    {
        public CountdownTimer(TimeSpan duration)
        {
            _duration = duration;
            _stopwatch = Stopwatch.StartNew();
        }

        /// <summary>The time left, or zero once the span has passed.</summary>
        public TimeSpan GetNonNegativeRemainingTime()
        {
            var remaining = _duration - _stopwatch.Elapsed;
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }

        private readonly TimeSpan _duration;
        private readonly Stopwatch _stopwatch;
    }

    /// <summary>String and stream conversions of the EWS scanning code.</summary>
    public static class EwsTextHelpers
    {
        /// <summary>The string, or "" for null.</summary>
        public static string GetEmptyIfNull([NullIsOk] this string value)
        {
            return value ?? string.Empty;
        }

        /// <summary>The string, or the default when it is null, empty or white space.</summary>
        public static string GetDefaultIfNullOrWhiteSpace([NullIsOk] this string value, string defaultValue)
        {
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }

        /// <summary>True when the string is a well-formed URI of the given kind.</summary>
        public static bool IsWellFormedUri([NullIsOk] this string value, UriKind uriKind)
        {
            return value != null && Uri.IsWellFormedUriString(value, uriKind);
        }

        /// <summary>The text as UTF-8 bytes (no byte-order mark) in a stream at position 0.</summary>
        public static Stream ToUtf8Content([NullIsOk] this string text)
        {
            return new MemoryStream(new UTF8Encoding(false).GetBytes(text ?? string.Empty), false);
        }

        /// <summary>The text in a stream at position 0, encoded with the encoding (UTF-8 when null).</summary>
        public static Stream ConvertToStream([NullIsOk] this string text, [NullIsOk] Encoding encoding)
        {
            return new MemoryStream((encoding ?? new UTF8Encoding(false)).GetBytes(text ?? string.Empty), false);
        }

        /// <summary>Reads the stream from its position to the end as text; the stream stays open.</summary>
        public static string ConvertToString(this Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
        {
            using (var reader = new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks, 4096, leaveOpen: true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
