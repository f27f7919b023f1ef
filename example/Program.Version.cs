/*
 * Drives the scheduler's work from the command line: the bases update with a chosen issue date,
 * printing the stored issue date and VSAPI version beside their values from before the run, and
 * the next run time of each background scanning schedule.
 */
using System;
using System.Globalization;
using BusinessRules.Antivirus;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common.Scheduling;
using Enterprise.Configuration.Subsets.Updates;

namespace Example
{
    /// <summary>The product's scheduler: the bases update task with the VSAPI version, and the background scanning schedule.</summary>
    public static partial class Program
    {
        /// <summary>Runs the update task with bases of the given issue date (UTC), then prints what it stored.</summary>
        private static int UpdateBases(AntivirusStart start, string date)
        {
            // A value without a zone is taken as UTC and one with an offset is converted to UTC;
            // text that does not parse gives the usage exit code 2.
            if (!DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var issueDate))
            {
                return Usage();
            }

            // Both read before the run, so the lines below can mark each value as unchanged or
            // print what it was.
            var beforeDate = start.Configuration.Load<IAntivirusUpdateStatusSubset>().IssueDate;
            var before = start.Configuration.Load<IVsapiVersionSettings>().Version;
            // Set before Execute so this run sees the given date.
            start.BasesUpdate.BasesIssueDate = issueDate;
            start.UpdateTask.Execute(TaskStartReason.Scheduled);

            var version = start.Configuration.Load<IVsapiVersionSettings>().Version;
            Console.WriteLine("update: " + start.UpdateTask.ReportProgress());
            var storedDate = start.Configuration.Load<IAntivirusUpdateStatusSubset>().IssueDate;
            // Either date may be null: a missing old date prints "none", and a missing stored date
            // leaves its place empty.
            Console.WriteLine("bases issue date: " + storedDate?.ToString("u") + (storedDate == beforeDate ? " (unchanged)" : " (was " + (beforeDate?.ToString("u") ?? "none") + ")"));
            Console.WriteLine("VSAPI version: " + version + (version == before ? " (unchanged)" : " (was " + before + ")"));
            return 0;
        }

        /// <summary>Prints the next run of each background scanning schedule.</summary>
        private static int Schedule(AntivirusStart start)
        {
            Console.WriteLine("background scanning schedule: " + start.Configuration.Load<IVsapiBackgroundScanningScheduleSettings>().Type);
            var runs = start.BackgroundScanningSchedule.GetNextRunTimes();
            foreach (var run in runs)
            {
                // Invariant culture keeps the day name in English whatever the machine's culture.
                Console.WriteLine(run.TaskId + ": next run " + run.Time.ToString("yyyy-MM-dd HH:mm dddd", CultureInfo.InvariantCulture));
            }
            // Checked after the loop, so an empty list prints only this line.
            if (runs.Count == 0)
            {
                Console.WriteLine("no run scheduled");
            }
            return 0;
        }
    }
}
