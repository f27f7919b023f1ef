/*
 * Logging for EWS scanning problems: skipped or missing public folders, public folder and mailbox
 * scan errors, missing mailboxes, and abort requests.
 */
namespace BusinessRules.Antivirus.EwsBackgroundScanning {
    public interface IEwsScanningLogger {

        void LogSkippedPublicFolder(SkippedPublicFolderDescriptor publicFolderDescriptor);

        void LogPublicFolderNotFound(string folderPath);
        
        void LogPublicFolderScanError(PublicFolderDescriptor publicFolder);

        void LogMailboxNotFound(string mailbox);

        void LogMailboxScanError(MailboxDescriptor mailboxDescriptor);

        void LogScannerRequestAbortion();
    }
}
