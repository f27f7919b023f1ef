using InterceptorContext;
using InterceptorContext.MessageProperties;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// What VSAPI gets back for one message part: the interceptor result (action, verdict) and
    /// the properties the processing changed (content update, attachment removal).
    /// </summary>
    public sealed class AntivirusVsapiProcessorResult
    {
        public AntivirusVsapiProcessorResult(InterceptorProcessorResult processResult, VsapiMessageChangedPropertySet modifiedProperties)
        {
            ProcessResult = processResult;
            ModifiedProperties = modifiedProperties;
        }

        public InterceptorProcessorResult ProcessResult { get; }

        public VsapiMessageChangedPropertySet ModifiedProperties { get; }
    }
}
