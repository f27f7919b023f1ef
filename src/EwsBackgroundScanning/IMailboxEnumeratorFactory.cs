/*
 * Creates a mailbox enumerator for one mailbox and its scan parameters.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;

namespace BusinessRules.Antivirus.EwsBackgroundScanning {

    public interface IMailboxEnumeratorFactory {

        MailboxEnumerator Create(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters);
    }
}
