/*
 * Scans one mailbox or one public folder with the given parameters and a report passed in by the
 * caller.
 */
namespace BusinessRules.Antivirus.EwsBackgroundScanning {

    public interface IAntivirusMailboxScanner {

        void ScanMailbox(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters, 
                EwsMessagesScanningReport report);

        void ScanPublicFolder(PublicFolderDescriptor publicFolder, MailBoxScanParameters scanParameters, 
                EwsMessagesScanningReport report);
    }
}
