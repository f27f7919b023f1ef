// Stand-in for the reactive event publisher (Enterprise.Common.Logging.Reactive): writes each event to a component log.
namespace Enterprise.Common.Logging.Reactive
{
    /// <summary>Publishes each event as a verbose line of the component log (there are no observers).</summary>
    public sealed class ReactiveEventPublisher<T> : IReactiveEventPublisher<T>
    {
        private readonly IComponentLogger _logger;

        public ReactiveEventPublisher(IComponentLogger logger)
        {
            _logger = logger;
        }

        public void Publish(T eventType, object data)
        {
            _logger.WriteVerbose("Event " + eventType + (data == null ? string.Empty : ": " + data));
        }
    }
}
