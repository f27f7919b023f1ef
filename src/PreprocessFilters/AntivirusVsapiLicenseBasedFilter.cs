using Common.Emailing;

using Enterprise.Common;
using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;

using Enterprise.Licensing;
using Enterprise.Statistics.Schema;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

using Common.Statistics;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    /// <summary>
    /// The filter which check whether license is expired. If so, skip message processing..
    /// </summary>
    public sealed class AntivirusVsapiLicenseBasedFilter : LicenseBasedFilter<IVsapiMessage>, IAntivirusVsapiPreprocessFilter
    {
        /// <summary>
        /// Creates new instance of the <see cref="AntivirusVsapiLicenseBasedFilter"/> class.
        /// </summary>
        /// <param name="parameters">Filter construction parameters.</param>
        public AntivirusVsapiLicenseBasedFilter(LicenseBasedFilterParameters<IVsapiMessage> parameters)
            : base(parameters, AntivirusStatisticsElementSource.Mailbox)
        {
        }
    }
}
