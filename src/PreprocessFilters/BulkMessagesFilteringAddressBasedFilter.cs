/*
 * Exempts transport messages from bulk-message filtering when the sender is outside the accepted
 * domains or is on the sender address list. It labels these messages with an interceptor status
 * header that names which case applied. Whether a sender is internal is decided by the
 * accepted-domains provider from the sent-representing address. The list lookup checks both the
 * envelope From and the MIME From header.
 */
using BusinessRules.Scanning.AcceptedDomains;

using Enterprise.Common.Mailing;
using Enterprise.Common.Utilities;

using InterceptorContext;

using Common.Emailing;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    public class BulkMessagesFilteringAddressBasedFilter : PreprocessFilter<IAntivirusTransportMessage>, IAntivirusTransportPreprocessFilter
    {
        #region Fields

        private readonly IEmailAddressListMatcher _senderAddressListMatcher;
        private readonly IAcceptedDomainsProvider _acceptedDomainsProvider;
        private readonly string _interceptorStatusHeaderName;

        #endregion

        /// <summary>
        /// Creates new instance of the <see cref="BulkMessagesFilteringAddressBasedFilter"/> class.
        /// </summary>
        public BulkMessagesFilteringAddressBasedFilter(
            IFilterLogger<IAntivirusTransportMessage> logger,
            IEmailAddressListMatcher senderAddressListMatcher,
            IAcceptedDomainsProvider acceptedDomainsProvider,
            string interceptorStatusHeaderName)
            :base(logger)
        {
            _senderAddressListMatcher = senderAddressListMatcher;
            _acceptedDomainsProvider = acceptedDomainsProvider;
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        protected override bool MustMessageBeSkipped(IAntivirusTransportMessage message)
        {
            // An external sender makes the list lookup unnecessary. An internal sender is skipped
            // only if either From address matches the list.
            return IsMessageSenderExternal(message) || _senderAddressListMatcher.AnyMatches(message.From, message.MimeHeaderFrom);
        }

        protected override void UpdateProperties(IAntivirusTransportMessage message)
        {
            // The external check is recomputed here instead of being carried over from
            // MustMessageBeSkipped. External senders get ExternalAddressNotFilteredAsBulkMessage
            // and all others get PassedAsBulkMessage.
            var additionalStatuses = new[] { new MessageHeader {
                Name = _interceptorStatusHeaderName,
                Value = (IsMessageSenderExternal(message) ? InterceptorStatus.ExternalAddressNotFilteredAsBulkMessage : InterceptorStatus.PassedAsBulkMessage).TryGet() } };
            message.AddHeaders(additionalStatuses);
        }

        private bool IsMessageSenderExternal(IAntivirusTransportMessage message)
        {
            // Uses the sent-representing address, not the From addresses that the list matcher
            // checks.
            return !_acceptedDomainsProvider.IsAddressInternal(message.SentRepresentingEmailAddress);
        }
    }
}
