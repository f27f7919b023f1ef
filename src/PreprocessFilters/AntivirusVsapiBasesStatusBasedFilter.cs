/*
 * Mailbox variant of the bases-status filter that adds no behavior of its own. Unlike the
 * transport variant, it takes the status header name from the resource provider instead of a
 * caller-supplied string, and it does not override UpdateProperties.
 */
using Common.Emailing;

using Enterprise.Common;
using Enterprise.Common.Localizing;

using InterceptorContext;

using BusinessRules.Scanning.Logging;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    public sealed class AntivirusVsapiBasesStatusBasedFilter : AntivirusBasesStatusBasedFilter<IVsapiMessage>, IAntivirusVsapiPreprocessFilter
   {
        public AntivirusVsapiBasesStatusBasedFilter(IFilterLogger<IVsapiMessage> filterlogger, IResourceProvider resourceProvider, AntivirusBasesStatusHolder basesStatusHolder)
            : base(filterlogger, resourceProvider.GetString_Antivirus_NewHeaderName_InterceptorStatus(), basesStatusHolder)
        {
        }
    }
}
