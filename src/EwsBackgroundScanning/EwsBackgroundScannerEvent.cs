/*
 * Background EWS scan stages: mailbox and public folder scanning, their reports, and completion.
 */
namespace BusinessRules.Antivirus.EwsBackgroundScanning {

    public enum EwsBackgroundScannerEvent {

        MailboxScanning,
        PublicFolderScanning,
        MailboxScanReportCreated,
        PublicFolderScanReportCreated,
        ScanComplete,
    }
}
