/*
 * Carries a bulk-filtering verdict to the scanning logger in the shape of a message scan context.
 * OriginalStoreObject is never assigned, so it stays null. WasBackuped stays false unless a caller
 * sets it. The spam confidence is always 0.
 */
using System;
using BusinessRules.Scanning;
using Enterprise.AmPDK.Interfaces;
using Enterprise.ObjectStore;
using InterceptorContext;
using Configuration.SecurityForExchange.Antivirus;

namespace BusinessRules.Antivirus.BulkMessagesFiltering
{
    public sealed class BulkMessagesFilteringScanContext : IMessageScanContext<IAntivirusTransportMessage, AntivirusScannerResult>
    {
        public IAntivirusTransportMessage Message { get; }

        public AntivirusScannerResult ScanResult { get; }

        public IStoreObject OriginalStoreObject { get; }

        public FilterAction FilterAction { get; set; }

        public bool WasBackuped { get; set; }

        public TimeSpan ScanningTime { get; }

        public string OriginalSubject { get; }

        public string VerdictName { get; }

        public BulkMessagesFilteringScanContext(IAntivirusTransportMessage message, AntivirusScannerResult scanResult,
            FilterAction filterAction, TimeSpan scanningTime, string originalSubject, string verdictName)
        {
            Message = message;
            ScanResult = scanResult;
            FilterAction = filterAction;
            ScanningTime = scanningTime;
            OriginalSubject = originalSubject;
            VerdictName = verdictName;
        }

        public int GetSpamConfidenceLevel()
        {
            return 0;
        }
    }
}
