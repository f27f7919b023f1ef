/*
 * Processes one antivirus transport request by wrapping its property set in message properties and
 * passing the content id with those properties to the interceptor pipeline in the base class. It
 * returns the pipeline result together with a changed-property set built from the same properties.
 * All processing dependencies go straight to the base constructor.
 */
namespace BusinessRules.Antivirus
{
    using BusinessRules.Scanning;
    using InterceptorContext;
    using InterceptorContext.Containers;
    using InterceptorContext.MessageProperties;
    using Enterprise.Common.Logging.ExecutionContext;
    using Enterprise.Common.Logging.Reactive;

    public sealed class AntivirusTransportProcessor:
        InterceptorProcessorBase<AntivirusTransportMessageProperties, IAntivirusTransportMessage>,
        IAntivirusTransportProcessor
    {
        public AntivirusTransportProcessor(
            IMessageProcessor<IAntivirusTransportMessage> messageProcessor,
            IReactiveEventPublisher<InterceptorEvents> logger,
            IExecutionContextSetter executionContextSetter,
            IMessageProcessingResultLogger messageProcessingResultLogger)
            : base(executionContextSetter, logger, messageProcessor, messageProcessingResultLogger)
        {
        }

        public AntivirusTransportProcessorResult Process(AntivirusTransportProcessorRequest processorRequest)
        {
            // The property set is wrapped once, and this single instance is used both for
            // processing and for building the result.
            var messageProperties = new AntivirusTransportMessageProperties(processorRequest.PropertySet);

            // ProcessCore must run before the changed set is built, because that set is made from
            // the same properties instance that processing received.
            InterceptorProcessorResult processorResult = base.ProcessCore(processorRequest.ContentId, messageProperties);
            
            var messageChangedPropertySet = new AntivirusTransportMessageChangedPropertySet(messageProperties);

            return new AntivirusTransportProcessorResult(processorResult, messageChangedPropertySet);
        }
    }
}
