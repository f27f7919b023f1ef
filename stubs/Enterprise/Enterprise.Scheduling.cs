// Stand-in for the namespace Enterprise.Scheduling of an outside library (the product's scheduler).
using Enterprise.Common.Scheduling;

namespace Enterprise.Scheduling
{
    /// <summary>A job the scheduler runs.</summary>
    public interface ITask
    {
        void Execute(TaskStartReason taskStartReason);

        /// <summary>Asks a running Execute to stop soon.</summary>
        void TryAbort();
    }
}
