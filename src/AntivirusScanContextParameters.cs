/*
 * Bundles everything a scan produced for one message into one constructor argument for scan
 * contexts: scanner result, verdict and its name, original and modified store objects, scan
 * duration, KSN detection, bases issue date and keyword scan result. All properties are get-only.
 * The constructor stores each argument as given, without checks, so null references pass straight
 * through.
 */
using System;
using Enterprise.AmPDK.Interfaces;
using Enterprise.ObjectStore;
using BusinessRules.Scanning;
using InterceptorContext;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// TMessage is not limited to reference types here, while AntivirusMessageScanContext requires
    /// TMessage to be a class implementing IMessage.
    /// </summary>
    public class AntivirusScanContextParameters<TMessage>
        where TMessage : IMessage
    {
        public AntivirusScanContextParameters(TMessage message,
            AntivirusScannerResult scanResult,
            BusinessRulesAntivirusVerdict antivirusVerdict,
            string verdictName,
            IStoreObject modifiedCopy,
            IStoreObject originalStoreObject,
            TimeSpan scanningTime,
            bool isDetectedByKsn,
            DateTime? basesIssueDate,
            OverallKeywordsScanResult overallKeywordsScanResult)
        {
            Message = message;
            ScanResult = scanResult;
            AntivirusVerdict = antivirusVerdict;
            VerdictName = verdictName;
            ModifiedCopy = modifiedCopy;
            OriginalStoreObject = originalStoreObject;
            ScanningTime = scanningTime;
            IsDetectedByKsn = isDetectedByKsn;
            BasesIssueDate = basesIssueDate;
            OverallKeywordsScanResult = overallKeywordsScanResult;
        }

        public TMessage Message { get; }

        public AntivirusScannerResult ScanResult { get; }

        public BusinessRulesAntivirusVerdict AntivirusVerdict { get; }

        public string VerdictName { get; }

        public IStoreObject ModifiedCopy { get; }

        public IStoreObject OriginalStoreObject { get; }

        public TimeSpan ScanningTime { get; }

        public bool IsDetectedByKsn { get; }

        /// <summary>
        /// Null means no bases issue date was supplied for this scan.
        /// </summary>
        public DateTime? BasesIssueDate { get; }

        public OverallKeywordsScanResult OverallKeywordsScanResult { get; }
    }
}
