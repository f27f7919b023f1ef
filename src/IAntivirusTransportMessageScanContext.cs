/*
 * Antivirus scan context for transport messages. Besides read-only switches for antivirus scanning
 * and attachment filtering, it carries settable per-message results: the filtering action, a
 * backup flag, and name arrays for oversized, to-delete, filtered-out, infected and
 * replacement-file attachments. It also holds the triggered rules, keyword detects and triggered
 * keywords, a keyword timeout flag and the spam confidence header switch.
 */
using Configuration.SecurityForExchange.AttachmentFiltering;
using Enterprise.AmPDK.Interfaces;
using InterceptorContext;

namespace BusinessRules.Antivirus {

    public interface IAntivirusTransportMessageScanContext : IAntivirusMessageScanContext<IAntivirusTransportMessage> {

        bool IsAntivirusScanningEnabled { get; }
        bool IsAttachmentFilteringEnabled { get; }

        AttachmentFilteringAction AttachmentFilteringAction { get; set; }

        bool MustBeBackupedByAttachmentFilter { get; set; }

        string[] AttachmentsMoreThanUserSpecifiedSize { get; set; }
        
        string[] AttachmentsToDelete { get; set; }

        string[] DeletedByFilteringAttachesAndObjects { get; set; }

        string[] DeletedInfected { get; set; }
        
        IAttachmentFilteringRule2[] TriggeredRules { get; set; }

        string[] AttachmentsListedInAntivirusReplacementFile { get; set; }

        string[] KeywordDetects { get; set; }

        string[] TriggeredKeywords { get; set; }

        bool IsTimedOutByKeywords { get; set; }

        bool AddSpamConfidenceLevelHeader { get; set; }


    }

}
