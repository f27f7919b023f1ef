using System.Collections.Generic;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Mailboxes
{
    /// <summary>
    /// Lists the mailboxes the background scan goes through.
    /// </summary>
    public interface IMailboxListProvider
    {
        IEnumerable<MailboxDescriptor> GetScannableMailboxes();
    }
}
