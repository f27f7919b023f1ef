// Stand-in for the namespace Enterprise.Scheduling.Remote of an outside library (progress of scheduled jobs).
namespace Enterprise.Scheduling.Remote
{
    /// <summary>A job that can tell how far it has got.</summary>
    public interface IProgressReporter
    {
        object ReportProgress();
    }
}
