// Stand-in for the Active Directory global catalog of Enterprise.Common.ActiveDirectory: one user entry per mailbox of the in-memory Exchange store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data.Server;

namespace Enterprise.Common.ActiveDirectory
{
    /// <summary>
    /// Answers LDAP filters (<c>&amp;</c>, <c>|</c>, <c>!</c>, equality with <c>\hh</c> escapes, presence <c>=*</c>
    /// and the bitwise-or matching rule) over the users of <see cref="ExchangeStore.Current"/>: GUID, SID, addresses,
    /// store name, legacyExchangeDN. The store knows one GUID per mailbox, so objectGUID and msExchMailboxGuid are
    /// that GUID. The store has no groups, so group queries find nothing.
    /// </summary>
    public sealed class ExchangeStoreDirectoryEntryFactory : IDirectoryEntryFactory
    {
        private const string Organization = "/o=First Organization/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)";
        private const string BitOrRule = "1.2.840.113556.1.4.804";

        public IEnumerable<IDictionary<string, AdPropertyValue[]>> SearchGlobalCatalog(string ldapFilter, string[] propertiesToLoad)
        {
            var text = ldapFilter.Trim();
            text = text.StartsWith("(", StringComparison.Ordinal) ? text : "(" + text + ")";
            var position = 0;
            var filter = Parse(text, ref position);
            var store = ExchangeStore.Current;
            List<Dictionary<string, object[]>> entries;
            lock (store.SyncRoot)
            {
                entries = store.Mailboxes.Select(CreateEntry).ToList();
            }

            return entries.Where(filter).Select(entry => (IDictionary<string, AdPropertyValue[]>)propertiesToLoad.ToDictionary(
                name => name,
                name => entry.TryGetValue(name, out var values) ? values.Select(value => new AdPropertyValue(value)).ToArray() : new AdPropertyValue[0],
                StringComparer.OrdinalIgnoreCase)).ToList();
        }

        private static Dictionary<string, object[]> CreateEntry(StoreMailbox mailbox)
        {
            var nickname = mailbox.SmtpAddress.Split('@')[0];
            var domain = string.Join(",", mailbox.SmtpAddress.Split('@')[1].Split('.').Select(part => "DC=" + part));
            // Every entry gets recipient type 1, the user-mailbox value, unlike Active Directory,
            // where shared or room mailboxes carry other values.
            return new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase)
            {
                ["objectClass"] = new object[] { "top", "person", "organizationalPerson", "user" },
                ["objectGUID"] = new object[] { mailbox.Guid },
                ["msExchMailboxGuid"] = new object[] { mailbox.Guid },
                ["objectSid"] = new object[] { mailbox.Sid },
                ["proxyAddresses"] = new object[] { "SMTP:" + mailbox.SmtpAddress },
                ["mail"] = new object[] { mailbox.SmtpAddress },
                ["mailNickname"] = new object[] { nickname },
                ["displayName"] = new object[] { mailbox.DisplayName },
                ["distinguishedName"] = new object[] { "CN=" + mailbox.DisplayName + ",CN=Users," + domain },
                ["legacyExchangeDN"] = new object[] { Organization + "/cn=Recipients/cn=" + nickname },
                ["homeMDB"] = new object[] { "CN=" + mailbox.DatabaseName + ",CN=Databases,CN=Exchange Administrative Group (FYDIBOHF23SPDLT),CN=Administrative Groups,CN=First Organization,CN=Microsoft Exchange,CN=Services,CN=Configuration," + domain },
                // The store runs in this process, so its server is this machine.
                ["msExchHomeServerName"] = new object[] { Organization + "/cn=Configuration/cn=Servers/cn=" + Environment.MachineName },
                ["msExchRecipientTypeDetails"] = new object[] { 1L },
            };
        }

        /// <summary>The filter that starts at the "(" at <paramref name="position"/>; leaves the position after its ")".</summary>
        private static Func<Dictionary<string, object[]>, bool> Parse(string text, ref int position)
        {
            Expect(text, ref position, '(');
            var kind = text[position];
            if (kind == '&' || kind == '|' || kind == '!')
            {
                position++;
                var parts = new List<Func<Dictionary<string, object[]>, bool>>();
                while (position < text.Length && text[position] == '(')
                {
                    parts.Add(Parse(text, ref position));
                }

                Expect(text, ref position, ')');
                return kind == '&' ? entry => parts.All(part => part(entry))
                    : kind == '|' ? entry => parts.Any(part => part(entry))
                    : entry => !parts.Single()(entry);
            }

            var end = text.IndexOf(')', position);
            var item = text.Substring(position, end - position);
            position = end + 1;
            // Only the first '=' splits the item, so ">=", "<=" and "~=" leave their first
            // character on the attribute name, which no entry holds; such a test matches nothing
            // here, unlike Active Directory, which compares by order or approximately.
            var equals = item.IndexOf('=');
            var attribute = item.Substring(0, equals);
            var value = item.Substring(equals + 1);
            if (attribute.EndsWith(":" + BitOrRule + ":", StringComparison.Ordinal))
            {
                var mask = long.Parse(value, CultureInfo.InvariantCulture);
                attribute = attribute.Substring(0, attribute.IndexOf(':'));
                return entry => Values(entry, attribute).Any(found => (Convert.ToInt64(found, CultureInfo.InvariantCulture) & mask) != 0);
            }

            if (attribute.Contains(':'))
            {
                throw new NotSupportedException("The directory stand-in does not know the matching rule of " + item + ".");
            }

            if (value == "*")
            {
                return entry => Values(entry, attribute).Any();
            }

            // A value holding '*' beside other text is compared as literal text, so "mail=ann*"
            // matches only "ann*", unlike Active Directory, which treats it as a substring
            // pattern.
            var bytes = Unescape(value);
            return entry => Values(entry, attribute).Any(found => found is Guid guid
                ? guid.ToByteArray().SequenceEqual(bytes)
                : string.Equals(Convert.ToString(found, CultureInfo.InvariantCulture), Encoding.UTF8.GetString(bytes), StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<object> Values(Dictionary<string, object[]> entry, string attribute)
        {
            return entry.TryGetValue(attribute, out var values) ? values : Enumerable.Empty<object>();
        }

        /// <summary>The bytes of an assertion value: "\hh" is one byte, other characters their UTF-8 bytes.</summary>
        private static byte[] Unescape(string value)
        {
            var bytes = new List<byte>();
            var index = 0;
            while (index < value.Length)
            {
                if (value[index] == '\\' && index + 2 < value.Length)
                {
                    bytes.Add(byte.Parse(value.Substring(index + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    index += 3;
                    continue;
                }

                var next = value.IndexOf('\\', index + 1);
                var end = next < 0 ? value.Length : next;
                bytes.AddRange(Encoding.UTF8.GetBytes(value.Substring(index, end - index)));
                index = end;
            }

            return bytes.ToArray();
        }

        private static void Expect(string text, ref int position, char expected)
        {
            if (position >= text.Length || text[position] != expected)
            {
                throw new FormatException("Malformed LDAP filter at " + position + ": " + text);
            }

            position++;
        }
    }
}
