// Stand-in for the namespace Enterprise.Common.Logging.Reactive of the maker's general utility library.
namespace Enterprise.Common.Logging.Reactive
{
    /// <summary>Publishes typed processing events to observers (a service).</summary>
    public interface IReactiveEventPublisher<T>
    {
        /// <summary>Publishes the event with its data (for example a report) to the observers.</summary>
        void Publish(T eventType, object data);
    }
}
