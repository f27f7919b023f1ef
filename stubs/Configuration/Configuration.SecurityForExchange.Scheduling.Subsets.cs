// Stand-in for the namespace Configuration.SecurityForExchange.Scheduling.Subsets of the product's configuration library (schedule settings).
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

    /// <summary>A schedule that runs every day (the files only pass it to the next-time calculator).</summary>
    public interface IEveryDaySchedule
    {
    }

    /// <summary>A schedule that runs on chosen days of the week (passed on only).</summary>
    public interface ISelectedDaysSchedule
    {
    }

    /// <summary>A schedule that runs once a month (passed on only).</summary>
    public interface IMonthlySchedule
    {
    }
}
