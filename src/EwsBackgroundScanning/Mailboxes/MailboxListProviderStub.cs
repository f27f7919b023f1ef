/*
 * Implements IMailboxListProvider with an always-empty list and never touches the directory.
 */
using System.Collections.Generic;
using System.Linq;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Mailboxes
{
	public sealed class MailboxListProviderStub : IMailboxListProvider
	{
		public IEnumerable<MailboxDescriptor> GetScannableMailboxes()
		{
			return Enumerable.Empty<MailboxDescriptor>();
		}
	}
}
