/*
 * Adapts the event log logger to the notifier's log writer interface, with a fixed severity, event
 * id and category for each instance.
 */
using Enterprise.Common.Logging;
using Enterprise.Notifications.Notifiers;

namespace BusinessRules.Antivirus.Notification
{
    public sealed class EventLogWriter : ILogWriter
    {
        private readonly IEventLogLogger _eventLogLogger;
        private readonly EventSeverity _eventSeverity;
        private readonly int _eventId;
        private readonly string _category;

        public EventLogWriter(IEventLogLogger eventLogLogger, EventSeverity eventSeverity, int eventId, string category)
        {
            _eventLogLogger = eventLogLogger;
            _eventSeverity = eventSeverity;
            _eventId = eventId;
            _category = category;
        }

        /// <summary>
        /// Every message is written with the severity, category and event id set in the
        /// constructor. Note that the logger takes category before id, which is the reverse of the
        /// constructor's order.
        /// </summary>
        public void Write(string message)
        {
            _eventLogLogger.Write(message, _eventSeverity, _category, _eventId);
        }
    }
}
