/*
 * Looks up one scannable mailbox by its AD object GUID, combining the general mailbox filter with
 * an objectGUID clause.
 */
using System;
using System.Linq;
using Enterprise.Common.ActiveDirectory;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Mailboxes
{
	public sealed class MailboxProvider : IMailboxProvider
	{
		public MailboxProvider(IDirectoryEntryFactory directoryEntryFactory)
		{
			_directoryEntryFactory = directoryEntryFactory;
		}

		#region IMailboxProvider members

		public bool TryGetByGuid(Guid id, out MailboxDescriptor mailbox)
		{
			var result = _directoryEntryFactory.QueryScannableMailboxes(GetQueryForMailboxByObjectGuid(id));
			// SingleOrDefault throws if more than one entry matches; no match gives false with a
			// null mailbox.
			var item = result.Items.SingleOrDefault();
			mailbox = item != null ? item.GetMailboxDescriptor() : null;

			return mailbox != null;
		}

		private static string GetQueryForMailboxByObjectGuid(Guid id)
		{
			return
				$"(&" +
				$"{MailboxAdItemHelper.GeneralMailboxQuery}" +
				$"(objectGUID={ConvertGuidToOctetString(id)})" +
				$")";
		}

		private static string ConvertGuidToOctetString(Guid guid)
		{
			// LDAP filters match binary attributes by escaped bytes, in ToByteArray order. For
			// example, 00112233-4455-6677-8899-aabbccddeeff becomes
			// "\33\22\11\00\55\44\77\66\88\99\aa\bb\cc\dd\ee\ff", with 16 escapes.
			return guid.ToByteArray().Aggregate(string.Empty, (current, b) => current + (@"\" + b.ToString("x2")));
		}

		#endregion

		#region Fields

		private readonly IDirectoryEntryFactory _directoryEntryFactory;

		#endregion
	}
}
