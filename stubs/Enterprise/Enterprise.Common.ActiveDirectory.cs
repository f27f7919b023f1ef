// Stand-in for the namespace Enterprise.Common.ActiveDirectory of the maker's general utility library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Enterprise.Common.ActiveDirectory
{
    /// <summary>Access to the Active Directory global catalog (a service).</summary>
    public interface IDirectoryEntryFactory
    {
        /// <summary>
        /// The entries that match the LDAP filter, each as attribute name to values, holding the
        /// requested attributes.
        /// </summary>
        IEnumerable<IDictionary<string, AdPropertyValue[]>> SearchGlobalCatalog(string ldapFilter, string[] propertiesToLoad);
    }

    /// <summary>One value of a directory attribute.</summary>
    public sealed class AdPropertyValue
    {
        private readonly object _value;

        public AdPropertyValue(object value)
        {
            _value = value;
        }

        public string GetString()
        {
            return _value as string ?? Convert.ToString(_value);
        }

        /// <summary>The value as a GUID (held as a Guid, its 16 bytes, or its text).</summary>
        public Guid GetGuid()
        {
            return _value is Guid guid ? guid : _value is byte[] bytes ? new Guid(bytes) : Guid.Parse(GetString());
        }

        /// <summary>
        /// The value as a SID in its "S-1-5-21-..." text form (held as that text or in binary form). Text, not
        /// System.Security.Principal.SecurityIdentifier, which works on Windows only.
        /// </summary>
        public string GetSecurityIdentifier()
        {
            var bytes = _value as byte[];
            if (bytes == null)
            {
                return GetString();
            }

            // Binary form: revision, count of sub-authorities, 48-bit authority (big-endian), 32-bit sub-authorities (little-endian).
            long authority = 0;
            for (var index = 2; index < 8; index++)
            {
                authority = (authority << 8) | bytes[index];
            }

            var text = new StringBuilder("S-").Append(bytes[0]).Append('-').Append(authority);
            for (var index = 0; index < bytes[1]; index++)
            {
                text.Append('-').Append(BitConverter.ToUInt32(bytes, 8 + 4 * index));
            }

            return text.ToString();
        }
    }

    /// <summary>The entries a directory query found.</summary>
    public sealed class QueryResult
    {
        public QueryResult(IEnumerable<IDictionary<string, AdPropertyValue[]>> items)
        {
            Items = items.ToArray();
        }

        public IReadOnlyList<IDictionary<string, AdPropertyValue[]>> Items { get; }
    }

    /// <summary>Directory queries and entry helpers.</summary>
    public static class ActiveDirectoryHelper
    {
        public static QueryResult QueryInGlobalCatalog(this IDirectoryEntryFactory directoryEntryFactory, string ldapFilter, params string[] propertiesToLoad)
        {
            return new QueryResult(directoryEntryFactory.SearchGlobalCatalog(ldapFilter, propertiesToLoad));
        }

        /// <summary>Escapes a value for an LDAP filter (RFC 4515): \ * ( ) and NUL become \hh.</summary>
        public static string EscapeLdapString(string value)
        {
            var result = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\':
                        result.Append(@"\5c");
                        break;
                    case '*':
                        result.Append(@"\2a");
                        break;
                    case '(':
                        result.Append(@"\28");
                        break;
                    case ')':
                        result.Append(@"\29");
                        break;
                    case '\0':
                        result.Append(@"\00");
                        break;
                    default:
                        result.Append(c);
                        break;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// The entry's e-mail address: its "mail" attribute, otherwise its primary SMTP proxy
        /// address ("SMTP:..."), otherwise an empty string.
        /// </summary>
        public static string GetEmailAddress(this IDictionary<string, AdPropertyValue[]> entry)
        {
            AdPropertyValue[] values;
            if (entry.TryGetValue("mail", out values))
            {
                var mail = values.Select(value => value.GetString()).FirstOrDefault(text => !string.IsNullOrWhiteSpace(text));
                if (mail != null)
                {
                    return mail;
                }
            }

            if (entry.TryGetValue("proxyAddresses", out values))
            {
                var primary = values.Select(value => value.GetString())
                    .FirstOrDefault(text => text != null && text.StartsWith("SMTP:", StringComparison.Ordinal));
                if (primary != null)
                {
                    return primary.Substring("SMTP:".Length);
                }
            }

            return string.Empty;
        }
    }
}
