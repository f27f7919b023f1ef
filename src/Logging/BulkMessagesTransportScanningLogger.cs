/*
 * Binds the shared transport scanning logger to the bulk-messages filtering scan context. It adds
 * no overrides, so record creation and the action text come entirely from the base class.
 */
using BusinessRules.Scanning.AcceptedDomains;
using BusinessRules.Scanning.Logging;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Logging;
using InterceptorContext;

namespace BusinessRules.Antivirus.Logging
{
    public sealed class BulkMessagesTransportScanningLogger
        : TransportScanningLoggerBase<IAntivirusTransportMessage, AntivirusScannerResult, BulkMessagesFiltering.BulkMessagesFilteringScanContext>
    {
        /// <summary>
        /// Passes every dependency straight to the base constructor.
        /// </summary>
        public BulkMessagesTransportScanningLogger(IComponentLogger<ScanningLoggerEvents> componentLogger, string handlerName, ICurrentTimeProvider currentTimeProvider, ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger, string messageProcessedRole, IAcceptedDomainsProvider acceptedDomainsProvider) : base(componentLogger, handlerName, currentTimeProvider, csvFileDataLogger, messageProcessedRole, acceptedDomainsProvider)
        {
        }
    }
}
