/*
 * Skips all transport messages while bulk-message protection is disabled in the settings. Through
 * UpdateProperties it supplies an interceptor status header with the no-status value. The enable
 * flag is read from the held settings object for each message. It follows the same pattern as the
 * antivirus on/off filter and differs only in the settings flag it reads.
 */
using Common.Emailing;

using Enterprise.Common.Utilities;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

namespace BusinessRules.Antivirus.PreprocessFilters
{

    public class BulkMessagesFilteringSwitchBasedFilter : PreprocessFilter<IAntivirusTransportMessage>, IAntivirusTransportPreprocessFilter
    {
        #region Fields

        private readonly TransportAntivirusSettings _antivirusSettings;
        private readonly string _interceptorStatusHeaderName;

        #endregion

        /// <summary>
        /// Creates new instance of the <see cref="BulkMessagesFilteringSwitchBasedFilter"/> class.
        /// <paramref name="logger"> Filter logger instance.</paramref>
        /// <paramref name="interceptorStatusHeaderName"> Name of X-InterceptorStatus header.</paramref>
        /// <paramref name="antivirusSettings"> Antivirus settings instance.</paramref>
        /// </summary>
        public BulkMessagesFilteringSwitchBasedFilter(
            IFilterLogger<IAntivirusTransportMessage> logger,
            string interceptorStatusHeaderName,
            TransportAntivirusSettings antivirusSettings)
            : base(logger)
        {
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
            _antivirusSettings = antivirusSettings;
        }

        protected override bool MustMessageBeSkipped(IAntivirusTransportMessage message)
        {
            // Negated because a true result means skip: disabled protection leads to skipping.
            return !_antivirusSettings.BulkMessagesFilteringSettings.IsProtectionEnabled;
        }

        protected override void UpdateProperties(IAntivirusTransportMessage message)
        {
            // A single header is added, with the name given at construction and the NoStatus
            // value.
            message.AddHeaders(new[] { new MessageHeader { Name = _interceptorStatusHeaderName, Value = InterceptorStatus.NoStatus.TryGet() } });
        }
    }
}
