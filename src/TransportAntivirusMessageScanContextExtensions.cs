/*
 * Provides predicates and formatting over the antivirus transport scan context. Each detection
 * check requires both the feature's enabled flag and a matching detection. The
 * removed-or-disinfected check also succeeds when the message has infected attachments that should
 * be removed.
 */
using System.Linq;
using Enterprise.Scanning.Antivirus;
using BusinessRules.Antivirus.OnScanActions;
using Enterprise.Common.Collections;

namespace BusinessRules.Antivirus
{
    public static class TransportAntivirusMessageScanContextExtensions
    {
        public static bool HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected(this IAntivirusTransportMessageScanContext scanContext)
        {
            // Either the scan result qualifies on its own, or the message flag alone makes the
            // check true.
            return scanContext.ScanResult.HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected()
                   || scanContext.Message.HasInfectedAttachmentsThatShouldBeRemoved;
        }

        public static bool IsAttachmentFilteringEnabledAndDetected(this IAntivirusTransportMessageScanContext scanContext)
        {
            return scanContext.IsAttachmentFilteringEnabled && scanContext.ContainsAttachmentFilteringDetection();
        }

        public static bool IsAntivirusEnabledAndDetected(this IAntivirusTransportMessageScanContext scanContext)
        {
            return scanContext.IsAntivirusScanningEnabled && scanContext.ScanResult.ContainsAntivirusSpecificThreats();
        }

        /// <summary>
        /// Threat names come first, followed by triggered attachment-filtering rule names, joined
        /// with the given separator. For example, threat X and rule R with ", " give "X, R".
        /// </summary>
        public static string GetThreatsAndTriggeredAttachmentFilters(this IAntivirusTransportMessageScanContext scanContext, string threatSeparator)
        {
            var threatNames = scanContext.ScanResult.GetThreatNames();
            var attachmentFilteringRuleNames = scanContext.GetTriggeredAttachmentFiltersRuleNames();

            return threatNames.Concat(attachmentFilteringRuleNames).JoinToString(threatSeparator);
        }
    }
}
