/*
 * Exposes the generic fallback processor for VSAPI messages through the antivirus task handler
 * interface. Both members forward to the base class, which receives the configured fallback
 * action.
 */
using BusinessRules.Scanning;
using InterceptorContext;

namespace BusinessRules.Antivirus
{
    public sealed class AntivirusVsapiFallbackProcessor : FallbackProcessor<IVsapiMessage>, IHandler<AntivirusProcessorTask<IVsapiMessage>>
    {
        public AntivirusVsapiFallbackProcessor(FilterAction fallbackObjectAction)
            : base(fallbackObjectAction)
        {
        }

        public bool CanHandle(AntivirusProcessorTask<IVsapiMessage> task)
        {
            return base.CanHandle(task);
        }

        public void Handle(AntivirusProcessorTask<IVsapiMessage> task)
        {
            base.Handle(task);
        }
    }
}
