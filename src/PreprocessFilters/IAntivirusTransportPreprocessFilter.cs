using BusinessRules.Scanning;
using InterceptorContext;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    /// <summary>
    /// A transport pre-process filter: CanHandle tells whether the message is to be skipped,
    /// Handle marks it as skipped.
    /// </summary>
    public interface IAntivirusTransportPreprocessFilter : IHandler<IAntivirusTransportMessage>
    {
    }
}
