// Stand-in for the product's anti-virus bases update task (an outside updater): installs the bases it is handed and records their issue date.
using System;
using Enterprise.Common;
using Enterprise.Common.Scheduling;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Scheduling;
using Enterprise.Scheduling.Remote;

namespace Enterprise.Updater
{
    /// <summary>
    /// The scheduler's bases update task: each run installs the bases it is handed (<see cref="BasesIssueDate"/>,
    /// or bases issued now) and records their issue date in <see cref="IAntivirusUpdateStatusSubset"/>.
    /// </summary>
    public sealed class BasesUpdateTask : ITask, IProgressReporter
    {
        private readonly IConfigurationManager _configuration;
        private readonly ICurrentTimeProvider _time;
        private volatile bool _abortRequested;
        private volatile string _progress = "not run";

        public BasesUpdateTask(IConfigurationManager configuration, ICurrentTimeProvider time)
        {
            _configuration = configuration;
            _time = time;
        }

        /// <summary>The issue date (UTC) of the bases the next run installs; null: bases issued now.</summary>
        public DateTime? BasesIssueDate { get; set; }

        public void Execute(TaskStartReason taskStartReason)
        {
            var issueDate = DateTime.SpecifyKind(BasesIssueDate ?? _time.GetCurrentUtcTime(), DateTimeKind.Utc);
            _progress = "updating";
            if (_abortRequested)
            {
                _abortRequested = false;
                _progress = "aborted";
                return;
            }

            _configuration.Modify<IAntivirusUpdateStatusSubset>(status => status.IssueDate = issueDate);
            _progress = "completed (" + taskStartReason + "): bases of " + issueDate.ToString("u");
        }

        /// <summary>Stops the running update, or the next one, before it installs the bases.</summary>
        public void TryAbort()
        {
            _abortRequested = true;
        }

        public object ReportProgress()
        {
            return _progress;
        }
    }
}
