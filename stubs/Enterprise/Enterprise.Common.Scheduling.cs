// Stand-in for the namespace Enterprise.Common.Scheduling of the maker's general utility library.
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange.Scheduling.Subsets;
using Enterprise.Common.Scheduling.NextTimeCalculators;
using Enterprise.Scheduling.Configuration;

namespace Enterprise.Common.Scheduling
{
    /// <summary>Why the scheduler started a task.</summary>
    public enum TaskStartReason
    {
        Scheduled,

        Manual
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
        /// The next run (local time) of each scheduled task after the current time; a schedule that
        /// never runs again gives none.
        /// </summary>
        public IReadOnlyList<(string TaskId, DateTime Time)> GetNextRunTimes()
        {
            var now = _currentTimeProvider.GetCurrentLocalTime();
            return _schedules.Select(schedule => (schedule.TaskId, Time: schedule.NextTimeCalculator.GetNextTime(now)))
                .Where(run => run.Time != null).Select(run => (run.TaskId, run.Time.Value)).ToArray();
        }

        /// <summary>The calculator the scheduler asks for the next run time of an every-day schedule.</summary>
        protected INextTimeCalculator CreateNextTimeCalculator(IEveryDaySchedule schedule)
        {
            return new EveryDayNextTimeCalculator(schedule);
        }

        protected INextTimeCalculator CreateNextTimeCalculator(ISelectedDaysSchedule schedule)
        {
            return new SelectedDaysNextTimeCalculator(schedule);
        }

        protected INextTimeCalculator CreateNextTimeCalculator(IMonthlySchedule schedule)
        {
            return new MonthlyNextTimeCalculator(schedule);
        }
    }
}
