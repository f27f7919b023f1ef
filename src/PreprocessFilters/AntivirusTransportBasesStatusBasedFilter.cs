/*
 * Transport variant of the bases-status filter. It reuses the shared status holder and, through
 * UpdateProperties, adds one interceptor status header whose value is the bases-outdated status.
 */
using Common.Emailing;

using Enterprise.Common.Utilities;

using InterceptorContext;

using BusinessRules.Scanning.Logging;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    public sealed class AntivirusTransportBasesStatusBasedFilter : AntivirusBasesStatusBasedFilter<IAntivirusTransportMessage>, IAntivirusTransportPreprocessFilter
    {
        public AntivirusTransportBasesStatusBasedFilter(IFilterLogger<IAntivirusTransportMessage> filterlogger, string interceptorStatusHeaderName, AntivirusBasesStatusHolder basesStatusHolder)
            : base(filterlogger, interceptorStatusHeaderName, basesStatusHolder)
        {
        }

        protected override void UpdateProperties(IAntivirusTransportMessage message)
        {
            // The header name is the one given to the constructor and kept by the base class as
            // InterceptorStatusHeaderName.
            message.AddHeaders(new[] { new MessageHeader { Name = InterceptorStatusHeaderName, Value = InterceptorStatus.BasesAreOutdated.TryGet() } });
        }
    }
}
