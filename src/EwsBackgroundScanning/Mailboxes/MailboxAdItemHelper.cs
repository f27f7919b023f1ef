/*
 * Queries the global catalog for mailbox users and turns each returned attribute set into a
 * MailboxDescriptor. GeneralMailboxQuery requires the mailbox GUID, proxy addresses, nickname and
 * home server attributes to be present. It also requires recipient-type details to share at least
 * one bit with ScannableMailboxTypes, using the LDAP bitwise-OR matching rule.
 * QueryScannableMailboxes requests exactly the four attributes that GetMailboxDescriptor reads.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.Common.ActiveDirectory;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Mailboxes
{
	public static class MailboxAdItemHelper
	{
		public static MailboxDescriptor GetMailboxDescriptor(this System.Collections.Generic.IDictionary<string, AdPropertyValue[]> item)
		{
			return new MailboxDescriptor(GetMailboxGuid(item), item.GetPrimarySmtpAddress(), GetObjectSid(item), GetStoreName(item));
		}

		public static QueryResult QueryScannableMailboxes(this IDirectoryEntryFactory directoryEntryFactory, string query)
		{
			return directoryEntryFactory.QueryInGlobalCatalog(
				query,
				MsExchMailboxGuidAttributeName,
				ProxyAddressesAttributeName,
				ObjectSidAttributeName,
				HomeMdbAttribute);
		}

		/// <summary>
		/// The clauses are concatenated with no operator, so callers must wrap them, as in
		/// "(&amp;...)", to form a valid filter.
		/// </summary>
		public static readonly string GeneralMailboxQuery =
			$"({MsExchMailboxGuidAttributeName}=*)" +
			$"({ProxyAddressesAttributeName}=*)" +
			$"({MailNicknameAttributeName}=*)" +
			$"({MsExchHomeServerNameAttributeName}=*)" +
			$"({MsExchRecipientTypeDetailsAttributeName}:{LdapMatchingRuleBitOr}:={ScannableMailboxTypes})";

		private static Guid GetMailboxGuid(System.Collections.Generic.IDictionary<string, AdPropertyValue[]> item)
		{
			// The indexer throws when the attribute key is absent, and First() throws when it has
			// no values.
			return item[MsExchMailboxGuidAttributeName].First().GetGuid();
		}

		private static string GetObjectSid(System.Collections.Generic.IDictionary<string, AdPropertyValue[]> item)
		{
			var objectSid = item[ObjectSidAttributeName].FirstOrDefault();
			// A missing SID becomes an empty string, which MailboxDescriptor treats as no SID.
			return objectSid != null ? objectSid.GetSecurityIdentifier().ToString() : string.Empty;
		}

		private static string GetStoreName(System.Collections.Generic.IDictionary<string, AdPropertyValue[]> item)
		{
			var homeMdbItems = item[HomeMdbAttribute];
			if (homeMdbItems.Any())
			{
				var extractStoreNameRegex = new Regex("CN=(?<storeName>.+?),CN=");
				var homeMdb = homeMdbItems.First().GetString();
				var match = extractStoreNameRegex.Match(homeMdb);

				// The lazy group stops at the first ",CN=", so "CN=DB01,CN=Databases,..." yields
				// "DB01".
				return match.Result("${storeName}");
			}

			// With no homeMDB value the store name is empty, which makes the descriptor invalid.
			return string.Empty;
		}

		private const long ScannableMailboxTypes = 55L;

		private const string LdapMatchingRuleBitOr = "1.2.840.113556.1.4.804"; 

		private const string MsExchMailboxGuidAttributeName = "msExchMailboxGuid";
		private const string ProxyAddressesAttributeName = "proxyAddresses";
		private const string MailNicknameAttributeName = "mailNickname";
		private const string MsExchHomeServerNameAttributeName = "msExchHomeServerName";
		private const string MsExchRecipientTypeDetailsAttributeName = "msExchRecipientTypeDetails";
		private const string ObjectSidAttributeName = "objectSid";
		private const string HomeMdbAttribute = "homeMDB";
	}
}
