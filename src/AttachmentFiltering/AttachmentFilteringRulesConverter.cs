/*
 * Maps attachment filtering rules, one to one and in the same order, to the per-rule content
 * filtering parameters of the antivirus scanning library.
 */
using System.Linq;

using Configuration.SecurityForExchange.AttachmentFiltering;

using Enterprise.Scanning.Antivirus;

namespace BusinessRules.Antivirus.AttachmentFiltering {

    internal static class AttachmentFilteringRulesConverter {

        public static ContentFilteringPerRuleParameters[] Convert(IAttachmentFilteringRule2[] rules) {
            return rules.Select(Convert).ToArray();
        }

        private static ContentFilteringPerRuleParameters Convert(IAttachmentFilteringRule2 rule) {
            return new ContentFilteringPerRuleParameters {
                RuleId = rule.RuleId,
                DeleteDetectedObject = rule.FilteringAction == AttachmentFilteringAction.Delete,
                IsFilteringByDocumentsWithMacrosEnabled = rule.DetectDocumentsWithMacros,
                IsFilteringByPasswordProtectedEnabled = rule.DetectPasswordProtected,
                FileMasks = rule.FileMasks.List,
                FormatIds = rule.FormatIds.List,
                ExcludedFileMasks = rule.ExcludedFileMasks.List,
                ExcludedFormatIds = rule.ExcludedFormatIds.List
            };
        }

    }

}
