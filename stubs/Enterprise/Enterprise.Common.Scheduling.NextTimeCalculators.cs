// Stand-in for the namespace Enterprise.Common.Scheduling.NextTimeCalculators of the maker's general utility library.
using System;
using System.Linq;
using Configuration.SecurityForExchange.Scheduling.Subsets;

namespace Enterprise.Common.Scheduling.NextTimeCalculators
{
    /// <summary>Works out when a scheduled task runs next.</summary>
    public interface INextTimeCalculator
    {
        /// <summary>The first run strictly after the given time (same kind); null when it never runs again.</summary>
        DateTime? GetNextTime(DateTime after);
    }

    /// <summary>Every day at the schedule's time.</summary>
    public sealed class EveryDayNextTimeCalculator : INextTimeCalculator
    {
        private readonly IEveryDaySchedule _schedule;

        public EveryDayNextTimeCalculator(IEveryDaySchedule schedule)
        {
            _schedule = schedule;
        }

        public DateTime? GetNextTime(DateTime after)
        {
            var today = after.Date + _schedule.StartTime;
            return today > after ? today : today.AddDays(1);
        }
    }

    /// <summary>On the schedule's days of the week at its time.</summary>
    public sealed class SelectedDaysNextTimeCalculator : INextTimeCalculator
    {
        private readonly ISelectedDaysSchedule _schedule;

        public SelectedDaysNextTimeCalculator(ISelectedDaysSchedule schedule)
        {
            _schedule = schedule;
        }

        public DateTime? GetNextTime(DateTime after)
        {
            // Eight days: today's run may be past, and the same weekday comes again a week later.
            return Enumerable.Range(0, 8).Select(day => after.Date.AddDays(day) + _schedule.StartTime)
                .Where(time => time > after && _schedule.Days != null && _schedule.Days.Contains(time.DayOfWeek))
                .Select(time => (DateTime?)time).FirstOrDefault();
        }
    }

    /// <summary>Once a month on the schedule's day (the last day of a shorter month) at its time.</summary>
    public sealed class MonthlyNextTimeCalculator : INextTimeCalculator
    {
        private readonly IMonthlySchedule _schedule;

        public MonthlyNextTimeCalculator(IMonthlySchedule schedule)
        {
            _schedule = schedule;
        }

        public DateTime? GetNextTime(DateTime after)
        {
            var month = new DateTime(after.Year, after.Month, 1, 0, 0, 0, after.Kind);
            var thisMonth = RunIn(month);
            return thisMonth > after ? thisMonth : RunIn(month.AddMonths(1));
        }

        private DateTime RunIn(DateTime month)
        {
            var day = Math.Min(Math.Max(_schedule.DayOfMonth, 1), DateTime.DaysInMonth(month.Year, month.Month));
            return month.AddDays(day - 1) + _schedule.StartTime;
        }
    }
}
