/*
 * Skips mailbox messages addressed to excluded recipients and records a statistics entry for every
 * handled message. All three kinds of match depend on the excluded-addresses Enabled flag. A
 * message matches if an item's mailbox folder equals the message folder, if an item's Email equals
 * the received-by address of an EWS message, or if any recipient matches the wildcard matcher
 * built from the items' display names. The matcher is rebuilt on each settings change event. A
 * skip writes a reactive-test event and an information log line.
 */
using BusinessRules.Antivirus.Mailbox;

using Common.Mailing;
using Common.Statistics;

using Configuration.SecurityForExchange.ScanExcludedItem;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

using Enterprise.Common;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Common.Logging;
using Enterprise.Common.Text;

using System;
using System.Linq;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    public sealed class AntivirusVsapiRecipientAddressBasedFilter : PreprocessFilter<IVsapiMessage>, IAntivirusVsapiPreprocessFilter
    {
        #region Fields

        /// <summary>
        /// Replaced whole on each settings change rather than modified, and volatile so that
        /// readers on other threads pick up the newest instance.
        /// </summary>
        private volatile WildcardSequenceMatcher _emailMatcher;

        private readonly IComponentLogger _logger;
        private readonly IComponentLogger<MessageFilterEvents> _reactiveTestsLogger;
        private readonly Func<Enterprise.Statistics.Schema.IStatisticsComponentDataSink> _statisticsComponentDataSink;
        private readonly MailboxAntivirusSettings _antivirusSettings;
        private readonly string _serverIdentifier;

        #endregion

        /// <summary>
        /// Creates new instance of the <see cref="AntivirusVsapiRecipientAddressBasedFilter"/> class.
        /// </summary>
        public AntivirusVsapiRecipientAddressBasedFilter(
            IFilterLogger<IVsapiMessage> filterlogger,
            IComponentLogger logger,
            IComponentLogger<MessageFilterEvents> reactiveTestsLogger,
            Func<Enterprise.Statistics.Schema.IStatisticsComponentDataSink> statisticsComponentDataSink,
            MailboxAntivirusSettings antivirusSettings,
            string serverIdentifier)
            : base(filterlogger)
        {
            // Starts as an empty matcher and is replaced straight away by the
            // SetRecipientAddressWhiteList call below.
            _emailMatcher = new WildcardSequenceMatcher();

            _logger = logger;
            _reactiveTestsLogger = reactiveTestsLogger;
            _statisticsComponentDataSink = statisticsComponentDataSink;
            _antivirusSettings = antivirusSettings;
            _serverIdentifier = serverIdentifier;

            // Subscribed with a plain delegate, unlike the Weak.Action wrapper in the transport
            // address filter. The direct call after it loads the current list.
            antivirusSettings.OnExcludedEmailAddressesSettingsChanged += SetRecipientAddressWhiteList;
            SetRecipientAddressWhiteList();
        }

        public override void Handle(IVsapiMessage message)
        {
            base.Handle(message);

            // Recorded after base handling with the Mailbox source, verdict None and
            // DeliverNormally, whether or not the message was skipped.
            _statisticsComponentDataSink().PutData(
                new AntivirusStatisticsComponentData(
                    _serverIdentifier,
                    AntivirusStatisticsElementSource.Mailbox,
                    BusinessRulesAntivirusVerdict.None,
                    InterceptorContext.FilterAction.DeliverNormally,
                    (int)message.Size));
        }

        protected override bool MustMessageBeSkipped(IVsapiMessage message)
        {
            var isWhitelistedRecipient = FindAnyReceiverWhitelisted(message);
            if (isWhitelistedRecipient)
            {
                // The reactive-test event is written before the human-readable log line.
                _reactiveTestsLogger.Write(MessageFilterEvents.MessageProcessingSkipped);
                // A null or empty subject is written as "no subject". For example, subject Hi
                // gives: The message with subject 'Hi' was skipped because its recipient is in the
                // whitelist.
                _logger.WriteInformation("The message with " + (string.IsNullOrEmpty(message.Subject) ? "no subject" : "subject '" + message.Subject + "'") +
                                        " was skipped because its recipient is in the whitelist.");
            }

            return isWhitelistedRecipient;
        }

        private bool FindAnyReceiverWhitelisted(IVsapiMessage message)
        {
            // When exclusions are disabled, no folder, EWS or recipient matching applies, even
            // though the matcher still holds the display names.
            if (!_antivirusSettings.ExcludedEmailAddressesSettings.Enabled)
            {
                return false;
            }
            
            var excludedEmails = _antivirusSettings.ExcludedEmailAddressesSettings.List;
            // Any one item is enough. Its MailboxFolderName is compared with the message folder,
            // or, for EWS messages only, its Email is compared with the received-by address.
            if (excludedEmails.Any(expandedScanExcludedItem => IsMessagePropertyMatchedFilter(message.FolderName, expandedScanExcludedItem.MailboxFolderName) 
                || IsMessageExcludedOnEws(message, expandedScanExcludedItem)))
            {
                return true;
            }

            // Each recipient address goes through AdressesExtractor.Extract before matching, and a
            // single matching recipient makes the result true.
            var recipientEmailAddresses = Mailbox.MessageExtensions.GetRecipientAddresses(message).Select(AdressesExtractor.Extract);
            return _emailMatcher.AnyMatched(recipientEmailAddresses);
        }

        private void SetRecipientAddressWhiteList()
        {
            // Patterns come from DisplayName, not Email. The Enabled flag is not checked here,
            // only when a message is tested.
            var excludedEmailAddresses = _antivirusSettings.ExcludedEmailAddressesSettings.List.Select(item => item.DisplayName);

            _emailMatcher = new WildcardSequenceMatcher(excludedEmailAddresses);
        }

        private static bool IsMessageExcludedOnEws(IVsapiMessage message, IExpandedScanExcludedItem expandedScanExcludedItem)
        {
            // Only messages from the EWS interceptor use the received-by address comparison.
            return message.InterceptorType == InterceptorType.EWS && IsMessagePropertyMatchedFilter(message.ReceivedByEmailAddress, expandedScanExcludedItem.Email);
        }

        private static bool IsMessagePropertyMatchedFilter(string messageProperty, string filter)
        {
            // For example, Inbox against INBOX gives true. A null or empty value on either side
            // gives false, so an item with an empty folder name never matches by folder.
            if (string.IsNullOrEmpty(messageProperty) || string.IsNullOrEmpty(filter))
            {
                return false;
            }

            return string.Equals(messageProperty, filter, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
