/*
 * Delays creating the real processor: the factory delegate is called on every Process call, and
 * the returned processor handles that request.
 */
using System;
using InterceptorContext;

namespace BusinessRules.Antivirus
{
    public sealed class AntivirusTransportProcessorLazyWrapper : IAntivirusTransportProcessor
    {
        private readonly Func<IAntivirusTransportProcessor> _wrappedObject;

        public AntivirusTransportProcessorLazyWrapper(Func<IAntivirusTransportProcessor> wrappedObject)
        {
            _wrappedObject = wrappedObject;
        }

        public AntivirusTransportProcessorResult Process(AntivirusTransportProcessorRequest request)
        {
            return _wrappedObject().Process(request);
        }
    }
}
