// Stand-in for the organization's accepted domains as the transport server knows them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BusinessRules.Scanning.AcceptedDomains
{
    /// <summary>
    /// An address is internal when its domain is one of the given domains ("example.com"), or, for an entry
    /// "*.example.com", that domain or any of its subdomains. Case is ignored.
    /// </summary>
    public sealed class AcceptedDomainsProvider : IAcceptedDomainsProvider
    {
        private readonly string[] _domains;

        public AcceptedDomainsProvider(IEnumerable<string> domains)
        {
            _domains = (domains ?? Enumerable.Empty<string>())
                .Where(domain => !string.IsNullOrWhiteSpace(domain))
                .Select(domain => domain.Trim().ToLowerInvariant())
                .ToArray();
        }

        public bool IsAddressInternal(string emailAddress)
        {
            var at = emailAddress?.LastIndexOf('@') ?? -1;
            if (at < 0)
            {
                return false;
            }

            var domain = emailAddress.Substring(at + 1).Trim().TrimEnd('>').ToLowerInvariant();
            return domain.Length > 0 && _domains.Any(accepted => Matches(domain, accepted));
        }

        private static bool Matches(string domain, string accepted)
        {
            if (accepted.StartsWith("*.", StringComparison.Ordinal))
            {
                var parent = accepted.Substring(2);
                return domain == parent || domain.EndsWith("." + parent, StringComparison.Ordinal);
            }

            return domain == accepted;
        }
    }
}
