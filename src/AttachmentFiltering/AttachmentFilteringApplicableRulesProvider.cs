/*
 * Selects the configured attachment filtering rules that apply to a transport message. A
 * dictionary of per-rule address matchers, keyed by rule id, is built in the constructor and
 * rebuilt whole each time the expanded-users rule settings change event fires; each rebuild
 * replaces the field reference instead of editing the old dictionary. GetApplicableRules walks the
 * rules from the attachment filtering settings and keeps those that are enabled, have a matcher
 * under their id and whose matcher accepts the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.Common.Mailing;
using Enterprise.Common.Threading;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets;
using InterceptorContext;

namespace BusinessRules.Antivirus.AttachmentFiltering {

    /// <summary>
    /// Предоставляет списки правил фильтрации вложений, применимые к указанному сообщению.
    /// </summary>
    [Concurrent]
    public sealed class AttachmentFilteringApplicableRulesProvider {
        private readonly TransportAntivirusSettings _antivirusSettings;
        private readonly BusinessRules.Scanning.AcceptedDomains.IAcceptedDomainsProvider _acceptedDomainsProvider;
        private readonly IComponentLogger _logger;
        /// <summary>
        /// Replaced as a whole on each rebuild; a reader works with whichever instance it read.
        /// </summary>
        private IReadOnlyDictionary<Guid, AttachmentFilteringAggregatedByRuleAddressListsMatcher> _emailAddressesByRuleMatchers;

        /// <summary>
        /// Создает экземпляр заданных параметров.
        /// </summary>
        public AttachmentFilteringApplicableRulesProvider(
            TransportAntivirusSettings antivirusSettings,
            BusinessRules.Scanning.AcceptedDomains.IAcceptedDomainsProvider acceptedDomainsProvider,
            IComponentLogger logger) {
            _antivirusSettings = antivirusSettings;
            _acceptedDomainsProvider = acceptedDomainsProvider;
            _logger = logger;

            // Built before GetApplicableRules can run; without this call the lookup would hit a
            // null field until the first change event.
            CreateEmailAddressesMatchersDictionary();

            _antivirusSettings.OnRuleBasedGroupExpandedUsersAttachementFilteringRulesChanged +=
                CreateEmailAddressesMatchersDictionary;
        }

        /// <summary>
        /// Предоставляет все правила фильтрации вложений, которым удовлетворяет письмо.
        /// </summary>
        public IAttachmentFilteringRule2[] GetApplicableRules(ITransportMessage message) {
            // Keeps the order of the configured rules; an empty array means no rule applies.
            return _antivirusSettings.AttachmentFilteringSettings.Rules.Where(rule => RuleIsApplicable(rule, message))
                .ToArray();
        }

        private bool RuleIsApplicable(IAttachmentFilteringRule2 attachmentFilteringRule, ITransportMessage message) {
            // A rule enabled in the settings but missing from the matcher dictionary is treated as
            // not applicable.
            bool result = attachmentFilteringRule.IsRuleEnabled &&
                _emailAddressesByRuleMatchers.TryGetValue(attachmentFilteringRule.RuleId, out var matchers) &&
                matchers.AreAnyOfMessageUsersMatchesRuleUsersScanSettings(message);
            _logger.WriteVerbose(
                $"Attachment filtering rule {attachmentFilteringRule.RuleId} applicability check result: {result}");
            return result;
        }

        private void CreateEmailAddressesMatchersDictionary() {
            // ToDictionary throws if two expanded rules share a RuleId.
            _emailAddressesByRuleMatchers =
                _antivirusSettings.TransportRuleBasedGroupExpandedUsersAttachmentFilteringRules.List
                    .ToDictionary(
                        rule => rule.RuleId,
                        rule => new AttachmentFilteringAggregatedByRuleAddressListsMatcher(
                            rule,
                            _acceptedDomainsProvider));
        }
    }
}
