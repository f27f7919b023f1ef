using Common.Emailing;
using Enterprise.Common.Utilities;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

using Enterprise.Common.Localizing;
using Enterprise.Common.Licensing;
using Enterprise.Common.Logging;
using Enterprise.Licensing;
using Enterprise.Scanning.Antivirus.Definitions;
using Enterprise.Statistics.Schema;
using Common.Statistics;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    /// <summary>
    /// The filter which check whether license is expired. If so, skip message processing..
    /// </summary>
    public sealed class AntivirusTransportLicenseBasedFilter : LicenseBasedFilter<IAntivirusTransportMessage>, IAntivirusTransportPreprocessFilter
    {
        #region Fields

        private readonly string _interceptorStatusHeaderName;

        #endregion

        /// <summary>
        /// Creates new instance of the <see cref="AntivirusTransportLicenseBasedFilter"/> class.
        /// </summary>
        /// <param name="interceptorStatusHeaderName">Header name.</param>
        /// <param name="parameters">Filter construction parameters.</param>
        public AntivirusTransportLicenseBasedFilter(LicenseBasedFilterParameters<IAntivirusTransportMessage> parameters, string interceptorStatusHeaderName)
            : base(parameters, AntivirusStatisticsElementSource.Gateway)
        {
            // The header name is kept here because LicenseBasedFilter itself writes no headers.
            // The mailbox variant has no such override.
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        protected override void UpdateProperties(IAntivirusTransportMessage message)
        {
            // Added only when the license check skips the message, which carries this key-invalid
            // status.
            message.AddHeaders(new[] { new MessageHeader { Name = _interceptorStatusHeaderName, Value = InterceptorStatus.AntivirusKeyIsInvalid.TryGet() } });
        }
    }
}
