/*
 * Scan context for a transport message that adds attachment filtering and keyword results to the
 * base antivirus context. The constructor copies both enable flags from the processor task, sets
 * the filtering action to DoNothing and every name list to an empty array, and keeps the triggered
 * rules it is given. Later processing steps may replace these settable values. The context reports
 * message modification only when antivirus-specific threats are present, and reports a spam
 * confidence level of either 9 or 0.
 */
using Configuration.SecurityForExchange.AttachmentFiltering;
using InterceptorContext;
using Enterprise.Scanning.Antivirus;

namespace BusinessRules.Antivirus
{
    public sealed class AntivirusTransportMessageScanContext :
        AntivirusMessageScanContext<IAntivirusTransportMessage>,
        IAntivirusTransportMessageScanContext
    {
        public AntivirusTransportMessageScanContext(
            AntivirusScanContextParameters<IAntivirusTransportMessage> parameters,
            AntivirusProcessorTask<IAntivirusTransportMessage> task,
            IAttachmentFilteringRule2[] triggeredRules) : base(parameters)
        {
            IsAttachmentFilteringEnabled = task.IsAttachmentFilteringEnabled;
            IsAntivirusScanningEnabled = task.IsAntivirusScanningEnabled;
            AttachmentFilteringAction = AttachmentFilteringAction.DoNothing;
            // Empty arrays rather than null let readers enumerate these lists before any step
            // assigns them.
            DeletedByFilteringAttachesAndObjects = new string[] { };
            DeletedInfected = new string[] { };
            AttachmentsMoreThanUserSpecifiedSize = new string[] { };
            AttachmentsToDelete = new string[] { };
            AttachmentsListedInAntivirusReplacementFile = new string[] { };
            // Stored exactly as passed; no empty default is applied to this array.
            TriggeredRules = triggeredRules;
            KeywordDetects = new string[] { };
            TriggeredKeywords = new string[] { };
        }

        public bool IsAntivirusScanningEnabled { get; }

        public bool IsAttachmentFilteringEnabled { get; }

        public AttachmentFilteringAction AttachmentFilteringAction { get; set; }

        public bool MustBeBackupedByAttachmentFilter { get; set; }

        public string[] DeletedByFilteringAttachesAndObjects { get; set; }

        public string[] DeletedInfected { get; set; }

        public string[] AttachmentsMoreThanUserSpecifiedSize { get; set; }

        public string[] AttachmentsToDelete { get; set; }

        public IAttachmentFilteringRule2[] TriggeredRules { get; set; }

        public string[] TriggeredKeywords { get; set; }

        public string[] AttachmentsListedInAntivirusReplacementFile { get; set; }

        //Сработавшие ключевые слова
        public string[] KeywordDetects { get; set; }
        public bool IsTimedOutByKeywords { get; set; }

        public bool AddSpamConfidenceLevelHeader { get; set; }

        public override bool MessageWasOrWillBeModifiedByAntivirus
        {
            get
            {
                // Both parts must hold: antivirus-specific threats exist, and the content was
                // updated, or infected attachments must be removed, or some action other than
                // PerformNothing is set. Example: threats found, content unchanged, no removable
                // attachments and FilterAction PerformNothing gives false.
                return
                    ScanResult.ContainsAntivirusSpecificThreats() &&
                    (ScanResult.IsContentUpdated() ||
                     Message.HasInfectedAttachmentsThatShouldBeRemoved ||
                     FilterAction != FilterAction.PerformNothing);
            }
        }

        public override int GetSpamConfidenceLevel()
        {
            // Returns 9 only when the header flag is set and 0 otherwise; the scan results do not
            // affect the value.
            if (!AddSpamConfidenceLevelHeader)
            {
                return 0;
            }

            return 9;
        }
    }
}
