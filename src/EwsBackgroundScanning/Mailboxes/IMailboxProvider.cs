using System;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Mailboxes
{
    /// <summary>
    /// Finds one scannable mailbox by its GUID (the on-demand scan names mailboxes that way).
    /// </summary>
    public interface IMailboxProvider
    {
        bool TryGetByGuid(Guid id, out MailboxDescriptor mailbox);
    }
}
