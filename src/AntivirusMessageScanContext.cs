/*
 * Base scan context for one message. The constructor copies the scanner result, verdict, verdict
 * name, store objects, timing, bases date and KSN flag out of a parameters object, and records the
 * message subject as it is at that moment. Most values are then get-only. FilterAction, both
 * backup flags and ScanningTime can still be set after construction. Derived types decide whether
 * the antivirus modifies the message and which spam confidence level to report.
 */
using System;
using System.Collections.Generic;
using BusinessRules.Scanning;
using Enterprise.AmPDK.Interfaces;
using Enterprise.ObjectStore;
using InterceptorContext;

namespace BusinessRules.Antivirus
{
    public abstract class AntivirusMessageScanContext<TMessage> :
        IAntivirusMessageScanContext<TMessage>
        where TMessage : class, IMessage
    {
        /// <summary>
        /// Starts empty for each instance and has no setter, so callers add to this list instead of
        /// replacing it.
        /// </summary>
        public ICollection<ScannedObjectDescription> Objects { get; } =
            new List<ScannedObjectDescription>();

        protected AntivirusMessageScanContext(
            AntivirusScanContextParameters<TMessage> parameters)
        {
            Message = parameters.Message;
            ScanResult = parameters.ScanResult;
            AntivirusVerdict = parameters.AntivirusVerdict;
            ModifiedCopy = parameters.ModifiedCopy;
            OriginalStoreObject = parameters.OriginalStoreObject;
            // Subject is read once here, so OriginalSubject keeps this value even if
            // Message.Subject changes later; a null Message throws NullReferenceException at this
            // line.
            OriginalSubject = Message.Subject;
            ScanningTime = parameters.ScanningTime;
            BasesIssueDate = parameters.BasesIssueDate;
            VerdictName = parameters.VerdictName;
            IsDetectedByKsn = parameters.IsDetectedByKsn;
        }

        public TMessage Message { get; }

        public IStoreObject OriginalStoreObject { get; }

        public IStoreObject ModifiedCopy { get; }

        public string OriginalSubject { get; }

        public string VerdictName { get; }

        public AntivirusScannerResult ScanResult { get; }

        public FilterAction FilterAction { get; set; }

        public bool MustBeBackupedByAntivirus { get; set; }

        public BusinessRulesAntivirusVerdict AntivirusVerdict { get; }

        public bool WasBackuped { get; set; }

        public TimeSpan ScanningTime { get; set; }

        public bool IsDetectedByKsn { get; }

        public DateTime? BasesIssueDate { get; }

        public abstract bool MessageWasOrWillBeModifiedByAntivirus { get; }

        public abstract int GetSpamConfidenceLevel();
    }
}
