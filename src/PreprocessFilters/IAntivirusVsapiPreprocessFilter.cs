using BusinessRules.Scanning;
using InterceptorContext;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    /// <summary>
    /// A VSAPI pre-process filter: CanHandle tells whether the message part is to be skipped,
    /// Handle marks it as skipped.
    /// </summary>
    public interface IAntivirusVsapiPreprocessFilter : IHandler<IVsapiMessage>
    {
    }
}
