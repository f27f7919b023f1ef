// Stand-in for the namespace Enterprise.Common.Scheduling of the maker's general utility library.
using System.Collections.Generic;
using System.Linq;
using Enterprise.Common.Scheduling.NextTimeCalculators;
using Enterprise.Scheduling.Configuration;

namespace Enterprise.Common.Scheduling
{
    /// <summary>Why the scheduler started a task.</summary>
    public enum TaskStartReason
    {
    }

    /// <summary>Base of the providers that give the scheduler its task schedules.</summary>
    public abstract class ScheduleProvider
    {
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private volatile TaskSchedule[] _schedules;

        protected ScheduleProvider(ICurrentTimeProvider currentTimeProvider, IEnumerable<TaskSchedule> schedules)
        {
            _currentTimeProvider = currentTimeProvider;
            SetSchedules(schedules);
        }

        /// <summary>The schedules the scheduler runs now.</summary>
        public IReadOnlyList<TaskSchedule> Schedules
        {
            get { return _schedules; }
        }

        /// <summary>Replaces every schedule.</summary>
        protected void SetSchedules(IEnumerable<TaskSchedule> schedules)
        {
            _schedules = schedules.ToArray();
        }

        /// <summary>
        /// Wraps the schedule settings (every day, selected days, monthly) into the calculator
        /// the scheduler asks for the next run time.
        /// </summary>
        protected INextTimeCalculator CreateNextTimeCalculator<TSchedule>(TSchedule schedule)
        {
            return new ScheduleNextTimeCalculator<TSchedule>(schedule, _currentTimeProvider);
        }

        private sealed class ScheduleNextTimeCalculator<TSchedule> : INextTimeCalculator
        {
            public ScheduleNextTimeCalculator(TSchedule schedule, ICurrentTimeProvider currentTimeProvider)
            {
                Schedule = schedule;
                CurrentTimeProvider = currentTimeProvider;
            }

            public TSchedule Schedule { get; }

            public ICurrentTimeProvider CurrentTimeProvider { get; }
        }
    }
}
