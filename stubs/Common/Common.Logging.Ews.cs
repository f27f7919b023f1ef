// Stand-in for the namespace Common.Logging of the product's common library: the start/stop logger of the EWS scanning tasks.
using Enterprise.Common.Scheduling;

namespace Common.Logging
{
    /// <summary>Writes the start and stop of a scanning task to the product log (a service).</summary>
    public interface IScanningTaskStartStopLoggingFacility
    {
        void LogTaskStarted(TaskStartReason taskStartReason);

        void LogTaskStopped();
    }
}
