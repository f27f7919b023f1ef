/*
 * Reports EWS background-scanning problems with public folders, mailboxes and scan abortion. Each
 * public method gets a localized message from the resource provider. It passes the message to Log
 * with a scanning event and a fixed event ID. Log writes it to the component logger and to the
 * event log under the configured category.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning;
using Common.Logging;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;

namespace BusinessRules.Antivirus
{
    public sealed class EwsScanningLogger : IEwsScanningLogger
    {
        private readonly IResourceProvider _resourceProvider;
        /// <summary>
        /// Category attached to every event log entry this logger writes.
        /// </summary>
        private readonly string _eventLogCategory;
        private readonly IComponentLogger<EwsScanningLoggerEvent> _logger;
        private readonly IEventLogLogger _eventLogLogger;

        public EwsScanningLogger(
            IComponentLogger<EwsScanningLoggerEvent> logger,
            IEventLogLogger eventLogLogger,
            IResourceProvider resourceProvider,
            string eventLogCategory)
        {
            _resourceProvider = resourceProvider;
            _eventLogCategory = eventLogCategory;
            _logger = logger;
            _eventLogLogger = eventLogLogger;
        }

        public void LogSkippedPublicFolder(SkippedPublicFolderDescriptor publicFolderDescriptor)
        {
            var publicFolderPath = publicFolderDescriptor.FullFolderName;

            // Skip reasons are matched as exact, case-sensitive strings; any other value,
            // including null, takes the default branch.
            switch (publicFolderDescriptor.SkipReason)
            {
                // Empty public folders get their own message and event ID 1017.
                case "No items":

                    Log(_resourceProvider.GetString_EwsBackgroundScan_PublicFolderNotScannedNoItems(publicFolderPath),
                        EwsScanningLoggerEvent.PublicFolderNotScannedBecauseItIsEmpty,
                        1017);

                    break;

                case "Wrong permissions":
                    Log(_resourceProvider.GetString_EwsBackgroundScan_PublicFolderNotScannedWrongPermissions(publicFolderPath),
                        EwsScanningLoggerEvent.PublicFolderNotScannedBecauseItHasWrongPermissions,
                        1018);

                    break;

                // The general message includes the raw skip reason, so unrecognized reasons still
                // appear in the log.
                default:
                    Log(_resourceProvider.GetString_EwsBackgroundScan_PublicFolderNotScanned(publicFolderPath, publicFolderDescriptor.SkipReason),
                        EwsScanningLoggerEvent.PublicFolderNotScannedBecauseOfGeneralError,
                        1019);

                    break;
            }
        }

        public void LogPublicFolderNotFound(string folderPath)
        {
            Log(_resourceProvider.GetString_EwsScan_PublicNotFound(folderPath),
                EwsScanningLoggerEvent.PublicFolderNotFound,
                1020);
        }

        public void LogPublicFolderScanError(PublicFolderDescriptor publicFolder)
        {
            Log(_resourceProvider.GetString_EwsScan_PublicFolderError(publicFolder.FullFolderName),
                EwsScanningLoggerEvent.PublicFolderScanError,
                1021);
        }

        public void LogMailboxNotFound(string mailbox)
        {
            Log(_resourceProvider.GetString_EwsScan_MailboxNotFound(mailbox),
                EwsScanningLoggerEvent.MailboxNotFound,
                1022);
        }

        public void LogMailboxScanError(MailboxDescriptor mailboxDescriptor)
        {
            Log(_resourceProvider.GetString_EwsScan_MailboxScanError(mailboxDescriptor.MailboxName),
                EwsScanningLoggerEvent.MailboxScanError,
                1023);
        }

        public void LogScannerRequestAbortion()
        {
            Log(_resourceProvider.GetString_EwsScan_Abortion(),
                EwsScanningLoggerEvent.ScanAbortRequested,
                1024);
        }

        /// <summary>
        /// Both sinks receive the same text. The event log entry is always written at Warning
        /// severity whatever the event, with event IDs 1017 to 1024 telling the cases apart.
        /// </summary>
        private void Log(string message, EwsScanningLoggerEvent scanningEvent, int eventId)
        {
            _logger.Write(message, scanningEvent);
            _eventLogLogger.Write(message, EventSeverity.Warning, _eventLogCategory, eventId);
        }
    }
}
