/*
 * Decides whether one attachment filtering rule covers a transport message by testing its sender
 * and recipient addresses. The constructor turns the rule's four expanded user lists into email
 * matchers once, but the sender and recipient scopes are read from the settings object on every
 * check. The public check applies the exclusions first and the inclusions second. External scope
 * asks the accepted domains provider which addresses are internal.
 */
using System.Linq;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.Common;
using Enterprise.Common.Mailing;
using Enterprise.Configuration.Subsets;
using InterceptorContext;

namespace BusinessRules.Antivirus.AttachmentFiltering {
    /// <summary>
    /// Содержит списки рассылки правила фильтрации вложений и предоставляет операции, связанные с их валидацией.
    /// </summary>
    public sealed class AttachmentFilteringAggregatedByRuleAddressListsMatcher {
        /// <summary>
        /// Source of the Senders and Recipients scopes read on each check; its user lists are read
        /// only in the constructor.
        /// </summary>
        private readonly IRuleBasedGroupExpandedUsersScanSettings _attachmentFilteringRuleUsersScanSettings;
        private readonly BusinessRules.Scanning.AcceptedDomains.IAcceptedDomainsProvider _acceptedDomainsProvider;
        /// <summary>
        /// Inclusion matchers, consulted only when the matching scope is ContainsInList.
        /// </summary>
        private readonly ImmutableEmailAddressListMatcher _sendersAddressListMatchers;
        private readonly ImmutableEmailAddressListMatcher _recipientsAddressListMatchers;
        /// <summary>
        /// Exclusion matchers, consulted on every check whatever the scopes are.
        /// </summary>
        private readonly ImmutableEmailAddressListMatcher _excludedSendersAddressListMatchers;
        private readonly ImmutableEmailAddressListMatcher _excludedRecipientsAddressListMatchers;

        /// <summary>
        /// Создает экземпляр для дальнейшей проверки сообщений на попадание в указанные правила.
        /// </summary>
        public AttachmentFilteringAggregatedByRuleAddressListsMatcher(
            IRuleBasedGroupExpandedUsersScanSettings attachmentFilteringRuleUsersScanSettings,
            BusinessRules.Scanning.AcceptedDomains.IAcceptedDomainsProvider acceptedDomainsProvider) {
            _attachmentFilteringRuleUsersScanSettings = attachmentFilteringRuleUsersScanSettings;
            _acceptedDomainsProvider = acceptedDomainsProvider;
            _sendersAddressListMatchers = new ImmutableEmailAddressListMatcher(
                GroupExpandedUsersToEmailsArray(_attachmentFilteringRuleUsersScanSettings.Senders));
            _recipientsAddressListMatchers = new ImmutableEmailAddressListMatcher(
                GroupExpandedUsersToEmailsArray(_attachmentFilteringRuleUsersScanSettings.Recipients));
            _excludedSendersAddressListMatchers = new ImmutableEmailAddressListMatcher(
                GroupExpandedUsersToEmailsArray(_attachmentFilteringRuleUsersScanSettings.ExcludedSenders));
            _excludedRecipientsAddressListMatchers = new ImmutableEmailAddressListMatcher(
                GroupExpandedUsersToEmailsArray(_attachmentFilteringRuleUsersScanSettings.ExcludedRecipients));
        }

        /// <summary>
        /// Проверяет наличие отправителя или получателя письма в инклюд и эксклюд листах.
        /// </summary>
        public bool AreAnyOfMessageUsersMatchesRuleUsersScanSettings(ITransportMessage message) {
            // Exclusion is tested before inclusion, so an exclusion hit makes the result false
            // even when both scopes are All.
            return !AreAllRecipientsOrSendersInExclusionLists(message) && IsAnyMessageUserInInclusionLists(message);
        }

        private bool IsAnyMessageUserInInclusionLists(ITransportMessage message) {
            // Both sides must pass: the sender check, and then the recipient check only if the
            // sender check succeeded.
            return IsMessageSenderInInclusionLists(message) && IsAnyMessageRecipientInInclusionLists(message);
        }

        private bool IsMessageSenderInInclusionLists(ITransportMessage message) {
            // Both the envelope sender and the header sender are tested, and a hit on either is
            // enough; with External scope, an internal envelope sender and an external header
            // sender still pass.
            string[] emailAddresses = { message.From, message.MimeHeaderFrom };
            switch(_attachmentFilteringRuleUsersScanSettings.Senders.Scope) {
                case UserScope.All:
                    return true;
                case UserScope.External:
                    return IsAnyUserExternal(emailAddresses);
                case UserScope.ContainsInList:
                    return _sendersAddressListMatchers.AnyMatches(emailAddresses);
                default:
                    // A scope value other than the three handled ones throws instead of falling
                    // back to a match.
                    throw new InvalidEnumValueException(_attachmentFilteringRuleUsersScanSettings.Senders.Scope);
            }
        }

        private bool IsAnyMessageRecipientInInclusionLists(IMessage message) {
            switch(_attachmentFilteringRuleUsersScanSettings.Recipients.Scope) {
                case UserScope.All:
                    return true;
                case UserScope.External:
                    // The recipient list is fetched only in the branches that need it; All returns
                    // without reading it.
                    return IsAnyUserExternal(message.GetAllRecipientEmailAddresses());
                case UserScope.ContainsInList:
                    return _recipientsAddressListMatchers.AnyMatches(message.GetAllRecipientEmailAddresses());
                default:
                    throw new InvalidEnumValueException(_attachmentFilteringRuleUsersScanSettings.Recipients.Scope);
            }
        }

        private bool IsAnyUserExternal(string[] userEmails) {
            // True as soon as one address is not internal to the accepted domains; an empty array
            // gives false.
            return userEmails.Any(email => !_acceptedDomainsProvider.IsAddressInternal(email));
        }

        private bool AreAllRecipientsOrSendersInExclusionLists(ITransportMessage message) {
            // The message counts as excluded when every recipient is in the excluded recipients
            // list, or when either sender address is in the excluded senders list; one excluded
            // recipient among others does not exclude it.
            return _excludedRecipientsAddressListMatchers.AllMatches(message.GetAllRecipientEmailAddresses()) ||
                _excludedSendersAddressListMatchers.AnyMatches(new[] { message.From, message.MimeHeaderFrom });
        }

        private static string[] GroupExpandedUsersToEmailsArray(IEntityList<IExpandedScanExcludedItem> groupExpandedUsers) {
            // Keeps only the Email of each expanded user, in list order.
            return groupExpandedUsers.List.Select(item => item.Email).ToArray();
        }
    }
}
