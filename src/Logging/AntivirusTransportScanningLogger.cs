/*
 * Writes scan log entries for antivirus transport messages on top of the shared transport scanning
 * logger. It adds the context's joined keywords to each log record and turns the filter actions
 * into an "Action performed" word. The two action fields are checked in a fixed order, so a
 * message-level delete outranks a clean.
 */
using System;
using BusinessRules.Scanning.AcceptedDomains;
using BusinessRules.Scanning.Logging;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;

namespace BusinessRules.Antivirus.Logging
{
    public sealed class AntivirusTransportScanningLogger :
        TransportScanningLoggerBase<IAntivirusTransportMessage, AntivirusScannerResult, IAntivirusTransportMessageScanContext>
    {
        public AntivirusTransportScanningLogger(IComponentLogger<ScanningLoggerEvents> componentLogger, string handlerName, ICurrentTimeProvider currentTimeProvider, ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger, string messageProcessedRole, IAcceptedDomainsProvider acceptedDomainsProvider) : base(componentLogger, handlerName, currentTimeProvider, csvFileDataLogger, messageProcessedRole, acceptedDomainsProvider)
        {
        }

        /// <summary>
        /// Lets the base build the record first, then overwrites Keywords from the scan context.
        /// </summary>
        protected override ScanningLoggerMessage CreateScanningLoggerMessage(IAntivirusTransportMessageScanContext scanningContext, DateTime? baseIssueDate, string originalVerdict, string originalDetectMethod, string scanningType, string overridedVerdict)
        {
            var scanningLoggerMessage = base.CreateScanningLoggerMessage(scanningContext, baseIssueDate, originalVerdict, originalDetectMethod, scanningType, overridedVerdict);
            scanningLoggerMessage.Keywords = scanningContext.GetJoinedKeywords();
            return scanningLoggerMessage;
        }

        /// <summary>
        /// If either action field asks for a message delete the result is "Delete". For example,
        /// FilterAction DeleteObject together with AttachmentFilteringAction DeleteMessage gives
        /// "Delete", not "Clean".
        /// </summary>
        protected override string GetActionPerformed(IAntivirusTransportMessageScanContext scanningContext)
        {
            if (scanningContext.FilterAction == FilterAction.DeleteMessage || scanningContext.AttachmentFilteringAction == AttachmentFilteringAction.DeleteMessage)
            {
                return "Delete";
            }
           
            // Reached only when neither field asks for a message delete. An object delete or an
            // attachment delete then counts as "Clean".
            if (scanningContext.FilterAction == FilterAction.DeleteObject || scanningContext.AttachmentFilteringAction == AttachmentFilteringAction.DeleteAttach)
            {
                return "Clean";
            }

            // Covers every other combination of the two fields.
            return "Pass";
        }
    }
}
