// Stand-in for the loggers of the scanning tasks in Common.Logging: the product log and event log as files of the output folder.
using System.Linq;
using Enterprise.Common.Logging;
using Enterprise.Common.Scheduling;
using Enterprise.Configuration;

namespace Common.Logging
{
    /// <summary>Writes a settings subset as JSON (its interface's properties) to a component log.</summary>
    public sealed class SubsetLogger : ISubsetLogger
    {
        public SubsetLogger(IComponentLogger logger)
        {
            _logger = logger;
        }

        public void LogSubsetContent(EventSeverity severity, object subset)
        {
            var type = subset?.GetType().GetInterfaces().FirstOrDefault() ?? typeof(object);
            _logger.Write(severity, type.Name + ": " + (subset == null ? "null" : SubsetProxy.ToJson(subset, type).ToJsonString()));
        }

        private readonly IComponentLogger _logger;
    }

    /// <summary>Writes the start and stop of a scanning task to the event log, with the task's name.</summary>
    public sealed class EventLogScanningTaskEventsLogger : IAntivirusScanningTaskEventsLogger
    {
        public EventLogScanningTaskEventsLogger(IEventLogLogger eventLog, string taskName)
        {
            _eventLog = eventLog;
            _taskName = taskName;
        }

        public void LogTaskStarted(TaskStartReason taskStartReason)
        {
            _eventLog.Write(_taskName + " task started (" + taskStartReason + ").", EventSeverity.Informational, _taskName, 1030);
        }

        public void LogTaskStopped()
        {
            _eventLog.Write(_taskName + " task stopped.", EventSeverity.Informational, _taskName, 1031);
        }

        private readonly IEventLogLogger _eventLog;
        private readonly string _taskName;
    }
}
