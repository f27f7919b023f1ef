/*
 * Produces the attachment filtering rule settings with user groups expanded into individual users.
 * Load wraps the base class's cached parsed set in a loading result. ExpandExclusionList reads the
 * current exclusion subset and, only when attachment filtering is enabled, appends one settings
 * object per enabled rule. Each object gets the rule's id and its sender and recipient scopes, and
 * all four of its user lists are expanded through the base class.
 */
using Configuration.SecurityForExchange.AttachmentFiltering;
using Common.UserScanExclusion;
using Enterprise.Common.Collections;
using Enterprise.Configuration;
using Enterprise.Configuration.Storage;
using System.Collections.Generic;
using System.Linq;

namespace BusinessRules.Antivirus.AttachmentFiltering {
    /// <summary>
    /// Предоставляет информацию о правилах сканирования вложений с учетом параметров настроек правил.
    /// </summary>
    public sealed class AttachmentFilteringRuleBasedGroupExpandedUsersScanSettingsProvider
        : GroupExpandedUserScanSettingsProviderBase<IAttachmentFilteringSettings4,
            IGroupExpandedUsersAttachementFilteringRules> {
        /// <summary>
        /// Создает экземпляр с заданными параметрами.
        /// </summary>
        public AttachmentFilteringRuleBasedGroupExpandedUsersScanSettingsProvider(
            GroupExpandedUserScanExclusionsProviderArguments<IAttachmentFilteringSettings4> arguments)
            : base(arguments) {
        }

        /// <summary>
        /// Выполняет загрузку подкомпонента.
        /// </summary>
        public override SubsetLoadingResult Load() {
            return new SubsetLoadingResult(GetCachedParsedExclusionSet());
        }

        /// <summary>
        /// Синтезирует исключения из семейства групп пользователей, указанных в правилах, с отдельными пользователями.
        /// </summary>
        protected override void ExpandExclusionList(IGroupExpandedUsersAttachementFilteringRules result) {
            var currentExclusionSet = Arguments.UserScanExclusionSubsetHolder.Value;
            // When filtering is off the result list is left as it was, so no rule settings are
            // added.
            if (!currentExclusionSet.IsAttachmentFilteringEnabled) {
                return;
            }
            result.List.AddRange(currentExclusionSet.Rules
                .Where(rule => rule.IsRuleEnabled)
                .Select(CreateRuleBasedGroupExpandedUsersScanSettings));
        }

        private IRuleBasedGroupExpandedUsersScanSettings CreateRuleBasedGroupExpandedUsersScanSettings(
            IAttachmentFilteringRule2 rule) {
            var settings = Arguments.SubsetTypeManager.CreateObject<IRuleBasedGroupExpandedUsersScanSettings>();
            settings.RuleId = rule.RuleId;
            // Only the sender and recipient lists carry a scope; the two exclusion lists are
            // expanded without one.
            settings.Senders.Scope = rule.Senders.Scope;
            settings.Recipients.Scope = rule.Recipients.Scope;
            ExpandUsersToTargetList(rule.Senders.List, settings.Senders.List);
            ExpandUsersToTargetList(rule.Recipients.List, settings.Recipients.List);
            ExpandUsersToTargetList(rule.ExcludedSenders.List, settings.ExcludedSenders.List);
            ExpandUsersToTargetList(rule.ExcludedRecipients.List, settings.ExcludedRecipients.List);
            return settings;
        }
    }
}
