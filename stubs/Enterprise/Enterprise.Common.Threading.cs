// Stand-in for the namespace Enterprise.Common.Threading of the maker's general utility library.
using System;

namespace Enterprise.Common.Threading
{
    /// <summary>Marks a class whose instances may be used from several threads at once.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class ConcurrentAttribute : Attribute
    {
    }

    /// <summary>A scheduled job that can be cancelled.</summary>
    public interface ICancelableDelayedJob
    {
        void Cancel();
    }

    /// <summary>Runs jobs later and periodically (a service).</summary>
    public interface IDelayedJobExecuter
    {
        /// <summary>Runs the job after the delay, then again after each period, until cancelled.</summary>
        ICancelableDelayedJob StartPeriodicJobAfterDelay(TimeSpan delay, Action job, TimeSpan period);
    }

    /// <summary>
    /// Runs an action at most once per interval; calls inside the interval are dropped. Safe for
    /// concurrent use.
    /// </summary>
    public sealed class InfrequentDoer
    {
        private readonly object _sync = new object();
        private readonly TimeSpan _interval;
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private DateTime? _lastDoneTime;

        /// <param name="interval">Minimum time between two runs.</param>
        /// <param name="currentTimeProvider">Clock.</param>
        /// <param name="doFirstTimeImmediately">
        /// True: the first call runs at once. False: the interval starts on creation, so the first
        /// run comes on the first call after one interval.
        /// </param>
        public InfrequentDoer(TimeSpan interval, ICurrentTimeProvider currentTimeProvider, bool doFirstTimeImmediately)
        {
            _interval = interval;
            _currentTimeProvider = currentTimeProvider;
            if (!doFirstTimeImmediately)
            {
                _lastDoneTime = currentTimeProvider.GetCurrentUtcTime();
            }
        }

        public void InfrequentDo(Action action)
        {
            lock (_sync)
            {
                var now = _currentTimeProvider.GetCurrentUtcTime();
                if (_lastDoneTime.HasValue && now - _lastDoneTime.Value < _interval)
                {
                    return;
                }

                _lastDoneTime = now;
            }

            action();
        }

        /// <summary>Forgets the last run, so the next call runs at once.</summary>
        public void Reset()
        {
            lock (_sync)
            {
                _lastDoneTime = null;
            }
        }
    }
}
