/*
 * Generic antivirus scan context over a class-typed message, extending the message scan context
 * with the antivirus scanner result. It exposes a modified copy, scanned object descriptions, a
 * settable backup flag, the verdict, KSN detection and an optional bases issue date.
 */
using System.Collections.Generic;
using BusinessRules.Scanning;
using Enterprise.AmPDK.Interfaces;
using Enterprise.ObjectStore;

namespace BusinessRules.Antivirus {
    public interface IAntivirusMessageScanContext<TMessage>
        : IMessageScanContext<TMessage, AntivirusScannerResult> where TMessage: class {

        IStoreObject ModifiedCopy { get; }
        ICollection<ScannedObjectDescription> Objects { get; }

        bool MustBeBackupedByAntivirus { get; set; }

        bool MessageWasOrWillBeModifiedByAntivirus { get; }

        BusinessRulesAntivirusVerdict AntivirusVerdict { get; }

        bool IsDetectedByKsn { get; }

        System.DateTime? BasesIssueDate { get; }

    }

}
