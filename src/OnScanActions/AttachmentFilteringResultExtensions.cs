/*
 * Answers attachment-filtering questions about a transport scan context. Most helpers read its
 * triggered rules, while GetTriggeredAttachmentFilters builds a fixed-order list of
 * caller-supplied labels for the kinds of filtering that fired. The per-object detects, the
 * oversized attachments and the keyword detects are each checked independently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange.AttachmentFiltering;
namespace BusinessRules.Antivirus.OnScanActions
{
    public static class AttachmentFilteringResultExtensions
    {
        public static bool ContainsAttachmentFilteringDetection(this IAntivirusTransportMessageScanContext scanContext)
        {
            // True as soon as at least one rule has triggered, whatever kind of detection it was.
            return scanContext.TriggeredRules.Any();
        }

        public static bool HasTriggeredRuleWithSaveToBackupOption(this IAntivirusTransportMessageScanContext scanContext)
        {
            // A single triggered rule that asks for an original copy is enough to return true.
            return scanContext.TriggeredRules.Any(rule => rule.DoSaveOriginalCopyToBackup);
        }

        public static String[] GetTriggeredAttachmentFiltersRuleNames(this IAntivirusTransportMessageScanContext scanContext)
        {
            // The names keep the order of TriggeredRules, and duplicates are not removed.
            return scanContext.TriggeredRules.Select(rule => rule.RuleName).ToArray();
        }

        public static Guid[] GetTriggeredAttachmentFiltersRuleIds(this IAntivirusTransportMessageScanContext scanContext)
        {
            return scanContext.TriggeredRules.Select(rule => rule.RuleId).ToArray();
        }

        /// <summary>
        /// Adds each label at most once, in the fixed order format, mask, size, macro, protected,
        /// keywords. For example, a mask detect combined with a keyword hit returns [filterByMask,
        /// filterByKeywords], and no detections at all returns an empty array.
        /// </summary>
        public static String[] GetTriggeredAttachmentFilters(this IAntivirusTransportMessageScanContext scanContext,
                                                             String filterByFormat,
                                                             String filterByMask,
                                                             String filterBySize,
                                                             String filterByMacro,
                                                             String filterByProtected,
                                                             String filterByKeywords)
        {
            var result = new List<String>();

            Boolean ContainDetects(IReadOnlyCollection<Enterprise.AmPDK.Interfaces.ObjectProcessingInfo> infos,
                                   Func<Enterprise.AmPDK.Interfaces.ContentFilteringPerRuleDetectInfo, Boolean> isDetected)
            {
                // True when any processed object has any per-rule detect that matches the given
                // predicate.
                return infos.Any(info => info.ContentFilteringPerRuleDetects.Any(isDetected));
            }

            var scanResult      = scanContext.ScanResult;
            // Materialized once, so the four ContainDetects checks share the same array.
            var processingInfos = scanResult.ObjectProcessingInfos.ToArray();

            if(ContainDetects(processingInfos, detectInfo => detectInfo.IsDetectedByFormat))
            {
                result.Add(filterByFormat);
            }

            if(ContainDetects(processingInfos, detectInfo => detectInfo.IsDetectedByMask))
            {
                result.Add(filterByMask);
            }

            // Size and keyword hits come from collections on the scan context rather than from the
            // per-object detects.
            if(scanContext.AttachmentsMoreThanUserSpecifiedSize.Any())
            {
                result.Add(filterBySize);
            }

            if(ContainDetects(processingInfos, detectInfo => detectInfo.IsDetectedAsDocumentWithMacros))
            {
                result.Add(filterByMacro);
            }

            if(ContainDetects(processingInfos, detectInfo => detectInfo.IsDetectedAsPasswordProtected))
            {
                result.Add(filterByProtected);
            }

            if(scanContext.KeywordDetects.Any())
            {
                result.Add(filterByKeywords);
            }

            return result.ToArray();
        }
    }
}
