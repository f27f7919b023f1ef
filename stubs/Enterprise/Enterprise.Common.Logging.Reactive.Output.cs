// Stand-in for the reactive event publisher (Enterprise.Common.Logging.Reactive): writes each event to a component log.
namespace Enterprise.Common.Logging.Reactive
{
    /// <summary>Publishes each event as a verbose line of the component log and to the observers of Published.</summary>
    public sealed class ReactiveEventPublisher<T> : IReactiveEventPublisher<T>
    {
        private readonly IComponentLogger _logger;

        public ReactiveEventPublisher(IComponentLogger logger)
        {
            _logger = logger;
        }

        /// <summary>Raised for each published event, after it is logged.</summary>
        public event System.Action<T, object> Published;

        public void Publish(T eventType, object data)
        {
            _logger.WriteVerbose("Event " + eventType + (data == null ? string.Empty : ": " + data));
            Published?.Invoke(eventType, data);
        }
    }
}
