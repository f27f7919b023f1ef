// Stand-in for the namespace Enterprise.Scheduling.Configuration of an outside library (scheduler entries).
using Enterprise.Common.Scheduling.NextTimeCalculators;

namespace Enterprise.Scheduling.Configuration
{
    /// <summary>When to run which scheduler task.</summary>
    public sealed class TaskSchedule
    {
        public TaskSchedule(INextTimeCalculator nextTimeCalculator, string taskId)
        {
            NextTimeCalculator = nextTimeCalculator;
            TaskId = taskId;
        }

        public INextTimeCalculator NextTimeCalculator { get; }

        public string TaskId { get; }
    }
}
