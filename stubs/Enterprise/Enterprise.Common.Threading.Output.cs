// Stand-in for the delayed job executer (Enterprise.Common.Threading): periodic jobs on System.Threading.Timer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Enterprise.Common.Threading
{
    /// <summary>Runs periodic jobs on timers; a failing run is traced and the job goes on.</summary>
    public sealed class DelayedJobExecuter : IDelayedJobExecuter
    {
        // Holds the running timers so that they are not collected while the caller drops the job.
        private readonly HashSet<Timer> _timers = new HashSet<Timer>();

        public ICancelableDelayedJob StartPeriodicJobAfterDelay(TimeSpan delay, Action job, TimeSpan period)
        {
            var timer = new Timer(
                _ => ExceptionHandling.CriticalExceptionSafeHandle(job, exception => Trace.TraceError("Delayed job failed: " + exception)),
                null,
                Timeout.InfiniteTimeSpan,
                Timeout.InfiniteTimeSpan);
            lock (_timers)
            {
                _timers.Add(timer);
            }

            timer.Change(delay, period);
            return new CancelableJob(this, timer);
        }

        private void Cancel(Timer timer)
        {
            lock (_timers)
            {
                _timers.Remove(timer);
            }

            timer.Dispose();
        }

        private sealed class CancelableJob : ICancelableDelayedJob
        {
            private readonly DelayedJobExecuter _owner;
            private readonly Timer _timer;

            public CancelableJob(DelayedJobExecuter owner, Timer timer)
            {
                _owner = owner;
                _timer = timer;
            }

            public void Cancel()
            {
                _owner.Cancel(_timer);
            }
        }
    }
}
