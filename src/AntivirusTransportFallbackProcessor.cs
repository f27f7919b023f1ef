/*
 * Adapts the generic transport fallback processor to antivirus processor tasks. It is configured
 * with the fallback object action and an interceptor status header name, and it forwards CanHandle
 * and Handle unchanged to the base class.
 */
using BusinessRules.Scanning;
using BusinessRules.Scanning.Transport;
using InterceptorContext;

namespace BusinessRules.Antivirus
{
    public sealed class AntivirusTransportFallbackProcessor :
        TransportFallbackProcessor<IAntivirusTransportMessage>,
        IHandler<AntivirusProcessorTask<IAntivirusTransportMessage>>
    {
        public AntivirusTransportFallbackProcessor(
            FilterAction fallbackObjectAction,
            string interceptorStatusHeaderName)
            : base(fallbackObjectAction, interceptorStatusHeaderName)
        {
        }

        public bool CanHandle(AntivirusProcessorTask<IAntivirusTransportMessage> task)
        {
            // Calling base explicitly lets the typed handler interface reuse the inherited check
            // without changing it.
            return base.CanHandle(task);
        }

        public void Handle(AntivirusProcessorTask<IAntivirusTransportMessage> task)
        {
            base.Handle(task);
        }
    }
}
