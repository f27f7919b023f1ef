/*
 * Skips transport messages whose recipients are on the excluded-addresses list. It does this by
 * feeding the Email of each excluded item into the inherited recipient whitelist. The list is
 * loaded once in the constructor and loaded again whenever the settings raise their change event.
 * After the inherited handling, every handled message adds one statistics record under the gateway
 * source, with verdict None and normal delivery, whatever the inherited handling decided.
 */
using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Statistics.Schema;

using System;
using System.Linq;
using Common.Statistics;
using Configuration.SecurityForExchange.ScanExcludedItem;


namespace BusinessRules.Antivirus.PreprocessFilters
{
    public sealed class AntivirusTransportAddressBasedFilter : RecipientAddressBasedFilter<IAntivirusTransportMessage>, IAntivirusTransportPreprocessFilter
    {
        #region Fields

        private readonly TransportAntivirusSettings _antivirusSettings;
        /// <summary>
        /// A factory rather than a sink instance; it is invoked once per handled message.
        /// </summary>
        private readonly Func<IStatisticsComponentDataSink> _statisticsComponentDataSink;
        private readonly string _serverIdentifier;

        #endregion

        /// <summary>
        /// Creates new instance of the <see cref="AntivirusTransportAddressBasedFilter"/> class.
        /// </summary>
        public AntivirusTransportAddressBasedFilter(IFilterLogger<IAntivirusTransportMessage> filterlogger, IComponentLogger logger, IComponentLogger<MessageFilterEvents> reactiveTestsLogger, string interceptorStatusHeaderName, TransportAntivirusSettings antivirusSettings, Func<IStatisticsComponentDataSink> statisticsComponentDataSink, string serverIdentifier)
            : base(filterlogger, logger, reactiveTestsLogger, interceptorStatusHeaderName)
        {
            _antivirusSettings = antivirusSettings;
            _statisticsComponentDataSink = statisticsComponentDataSink;
            _serverIdentifier = serverIdentifier;

            // The handler is wrapped by Weak.Action before subscribing. The direct call after it
            // loads the current list, so the whitelist is filled before any change event fires.
            antivirusSettings.OnExcludedEmailAddressesSettingsChanged += Weak.Action(SetRecipientAddressWhiteList);
            SetRecipientAddressWhiteList();
        }

        public override void Handle(IAntivirusTransportMessage message)
        {
            base.Handle(message);

            // Runs after base.Handle, so the record is written once the inherited filtering has
            // finished with the message.
            _statisticsComponentDataSink().PutData(
                new AntivirusStatisticsComponentData(
                    _serverIdentifier,
                    AntivirusStatisticsElementSource.Gateway,
                    BusinessRulesAntivirusVerdict.None,
                    InterceptorContext.FilterAction.DeliverNormally,
                    (int)message.Size));
        }

        private void SetRecipientAddressWhiteList()
        {
            // Takes each excluded item's Email. The mailbox recipient filter builds its matcher
            // from DisplayName instead.
            var excludedEmailAddresses = _antivirusSettings.ExcludedEmailAddressesSettings.List.Select(item => item.Email);
            base.SetRecipientAddressWhiteList(excludedEmailAddresses);
        }
    }
}
