// Stand-in for the namespace Configuration.SecurityForExchange.Scheduling.Subsets of the product's configuration library (schedule settings).
using System;
using System.Collections.Generic;

namespace Configuration.SecurityForExchange.Scheduling.Subsets
{
    /// <summary>How often background scanning runs.</summary>
    public enum BackgroundScanningScheduleType
    {
        /// <summary>Never.</summary>
        None = 0,

        EveryDay = 1,

        SelectedDays = 2,

        Monthly = 3
    }

    /// <summary>A schedule that runs every day at one time (local time).</summary>
    public interface IEveryDaySchedule
    {
        /// <summary>The time of day of the run.</summary>
        TimeSpan StartTime { get; set; }
    }

    /// <summary>A schedule that runs on chosen days of the week at one time (local time).</summary>
    public interface ISelectedDaysSchedule
    {
        TimeSpan StartTime { get; set; }

        /// <summary>The days of the week it runs on; none: it never runs.</summary>
        IList<DayOfWeek> Days { get; set; }
    }

    /// <summary>A schedule that runs once a month on one day at one time (local time).</summary>
    public interface IMonthlySchedule
    {
        TimeSpan StartTime { get; set; }

        /// <summary>The day of the month (1-31); in a shorter month it runs on the last day.</summary>
        int DayOfMonth { get; set; }
    }
}
