/*
 * Holds the combined outcome of a keyword scan in get-only properties. It records whether a spam
 * confidence level header should be added, the keyword detections, the attachment-filtering rules
 * and keywords that triggered, and whether the scan timed out.
 */
using Configuration.SecurityForExchange.AttachmentFiltering;
using InterceptorContext;
using Enterprise.Common;

namespace BusinessRules.Antivirus
{
    public class OverallKeywordsScanResult
    {
        /// <summary>
        /// Arguments are stored as passed, with no null checks or copying, so the arrays are shared
        /// with the caller.
        /// </summary>
        public OverallKeywordsScanResult(bool addSpamConfidenceLevelHeader,
                                         string[] keywordDetects,
                                         IAttachmentFilteringRule2[] triggeredRules,
                                         string[] triggeredKeywords,
                                         bool isTimedOut)
        {
            AddSpamConfidenceLevelHeader = addSpamConfidenceLevelHeader;
            KeywordDetects = keywordDetects;
            TriggeredRules = triggeredRules;
            TriggeredKeywords = triggeredKeywords;
            IsTimedOut = isTimedOut;
        }

        public bool AddSpamConfidenceLevelHeader { get; }

        public string[] KeywordDetects { get; }

        public IAttachmentFilteringRule2[] TriggeredRules { get; }

        public string[] TriggeredKeywords { get; }

        public bool IsTimedOut { get; }

        /// <summary>
        /// One shared static instance, created once, whose arrays are zero-length rather than null
        /// and whose flags are both false.
        /// </summary>
        public static OverallKeywordsScanResult Empty { get; } = new OverallKeywordsScanResult(
            addSpamConfidenceLevelHeader: false,
            keywordDetects: new string[0],
            triggeredRules: new IAttachmentFilteringRule2 [0],
            triggeredKeywords: new string[0],
            isTimedOut: false);
    }
}
