/*
 * Skips transport messages while antivirus protection is turned off in the general settings.
 * Through UpdateProperties it supplies an interceptor status header holding the no-status value.
 * The settings object is kept by reference and its flag is read per message, so a change to
 * ProtectionEnabled applies to the next message without rebuilding the filter.
 */
using Common.Emailing;

using Enterprise.Common.Utilities;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

namespace BusinessRules.Antivirus.PreprocessFilters
{

    public sealed class AntivirusTransportSwitchBasedFilter : PreprocessFilter<IAntivirusTransportMessage>, IAntivirusTransportPreprocessFilter
    {
        #region Fields

        private readonly TransportAntivirusSettings _antivirusSettings;
        private readonly string _interceptorStatusHeaderName;

        #endregion

        public AntivirusTransportSwitchBasedFilter(IFilterLogger<IAntivirusTransportMessage> logger, string interceptorStatusHeaderName, TransportAntivirusSettings antivirusSettings)
            : base(logger)
        {
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
            _antivirusSettings = antivirusSettings;
        }

        protected override bool MustMessageBeSkipped(IAntivirusTransportMessage message)
        {
            // Negated because a true result means skip: protection off leads to skipping.
            return !_antivirusSettings.GeneralSettings.ProtectionEnabled;
        }

        protected override void UpdateProperties(IAntivirusTransportMessage message)
        {
            // NoStatus is written instead of a scan verdict, since no scan takes place for a
            // skipped message.
            message.AddHeaders(new[] { new MessageHeader { Name = _interceptorStatusHeaderName, Value = InterceptorStatus.NoStatus.TryGet() } });
        }
    }
}
