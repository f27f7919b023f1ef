/*
 * Lists the mailboxes to scan. It queries the global catalog with the general mailbox filter,
 * converts each result into a MailboxDescriptor, and returns what the base class's
 * GetContainersInScanEnabledStorages yields for that array.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.Common.ActiveDirectory;
using Enterprise.Configuration;
using Common.Logging;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Mailboxes
{
	public sealed class MailboxListProvider : EwsScannableItemsListProviderBase, IMailboxListProvider
	{
		public MailboxListProvider(IDirectoryEntryFactory directoryEntryFactory, IConfigurationManager configurationManager, ISubsetLogger subsetLogger, string serverHostname) :
			base(configurationManager, subsetLogger, serverHostname, true)
		{
			_directoryEntryFactory = directoryEntryFactory;
		}

		#region IMailboxListProvider members

		public IEnumerable<MailboxDescriptor> GetScannableMailboxes()
		{
			var result = _directoryEntryFactory.QueryScannableMailboxes(GetScannableMailboxesQuery());
			// ToArray materializes the descriptors once, before they are handed to the base class.
			var mailboxes = result.Items.Select(item => item.GetMailboxDescriptor()).ToArray();
			return GetContainersInScanEnabledStorages(mailboxes);
		}

		private static string GetScannableMailboxesQuery()
		{
			// Wrapping the helper's bare clauses in "(&...)" joins them into one AND filter.
			return
				$"(&" +
				$"{MailboxAdItemHelper.GeneralMailboxQuery}" +
				$")";
		}
		#endregion
		
		#region Fields

		private readonly IDirectoryEntryFactory _directoryEntryFactory;
		#endregion
	}
}
