// Stand-in for the namespace Common.Logging of the product's common library (loggers of the scanning tasks; services, declared only).
using Enterprise.Common.Logging;
using Enterprise.Common.Scheduling;

namespace Common.Logging
{
    /// <summary>Writes the content of a settings subset to the product log (a service).</summary>
    public interface ISubsetLogger
    {
        void LogSubsetContent(EventSeverity severity, object subset);
    }

    /// <summary>Writes the start and stop of an anti-virus scanning task to the product's event log (a service).</summary>
    public interface IAntivirusScanningTaskEventsLogger
    {
        void LogTaskStarted(TaskStartReason taskStartReason);

        void LogTaskStopped();
    }
}
