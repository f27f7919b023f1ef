// Stand-in for the namespace Enterprise.Common.ActiveDirectory of the maker's general utility library: the entry helper the EWS scanning code uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Common.ActiveDirectory
{
    /// <summary>Mailbox entry helpers.</summary>
    public static class EwsDirectoryEntryHelpers
    {
        /// <summary>
        /// The primary SMTP address of an entry: the "proxyAddresses" value with the upper-case "SMTP:" prefix,
        /// without it; "" when the entry has none.
        /// </summary>
        public static string GetPrimarySmtpAddress(this IDictionary<string, AdPropertyValue[]> entry)
        {
            const string PrimarySmtpPrefix = "SMTP:";
            AdPropertyValue[] values;
            if (!entry.TryGetValue("proxyAddresses", out values) || values == null)
            {
                return string.Empty;
            }

            var primary = values.Select(value => value.GetString())
                .FirstOrDefault(address => address != null && address.StartsWith(PrimarySmtpPrefix, StringComparison.Ordinal));
            return primary == null ? string.Empty : primary.Substring(PrimarySmtpPrefix.Length);
        }
    }
}
