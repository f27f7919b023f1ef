using InterceptorContext;
using InterceptorContext.MessageProperties;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// What the transport agent gets back: the interceptor result (action, verdict) and the
    /// properties the processing changed, which the agent applies to the message.
    /// </summary>
    public sealed class AntivirusTransportProcessorResult
    {
        public AntivirusTransportProcessorResult(InterceptorProcessorResult processResult, AntivirusTransportMessageChangedPropertySet modifiedProperties)
        {
            ProcessResult = processResult;
            ModifiedProperties = modifiedProperties;
        }

        public InterceptorProcessorResult ProcessResult { get; }

        public AntivirusTransportMessageChangedPropertySet ModifiedProperties { get; }
    }
}
