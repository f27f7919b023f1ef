/*
 * EWS scanning log events: missing EWS address, public folders skipped or failing, mailboxes
 * missing or failing, and abort requests.
 */
namespace BusinessRules.Antivirus.EwsBackgroundScanning {

    public enum EwsScanningLoggerEvent {
        EwsAddressNotFound,
        PublicFolderNotScannedBecauseOfGeneralError,
        PublicFolderNotScannedBecauseItIsEmpty,
        PublicFolderNotScannedBecauseItHasWrongPermissions,
        PublicFolderNotFound,
        PublicFolderScanError,
        MailboxNotFound,
        MailboxScanError,
        ScanAbortRequested,
    }
}
