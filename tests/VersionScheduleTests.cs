/*
 * Checks the bases update task, the VSAPI version recalculation on a licensing change, the
 * background scanning schedule, and emulated engine failures. Each instance builds an
 * AntivirusStart over the shared settings file and its own output folder. A second start over the
 * same paths reads back what the first one saved. CountingConfiguration counts saves,
 * LicensingStatusChange lets a test fire the licensing event, and FixedTime pins the clock the
 * schedule is computed from.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BusinessRules.Antivirus.BackgroundScanning;
using BusinessRules.Antivirus.PreprocessFilters;
using BusinessRules.Antivirus.VersionProcessor;
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.Scheduling.Subsets;
using Enterprise.Common;
using Enterprise.Common.Kashell;
using Enterprise.Common.Licensing;
using Enterprise.Common.Scheduling;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Updates;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    /// <summary>The VSAPI version updater, the background scanning schedule and the engine problems emulation.</summary>
    public class VersionScheduleTests
    {
        /// <summary>
        /// A fixed UTC issue date the fake bases update reports; tests compare against it to see
        /// whether the update installed the bases.
        /// </summary>
        private static readonly DateTime BasesDate = new DateTime(2026, 12, 10, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Kept as a field so a test can build a second start or configuration over the same file.
        /// </summary>
        private readonly string _settings = Path.Combine(AppContext.BaseDirectory, "antivirus.settings.json");
        private readonly string _output = Path.Combine(Path.GetTempPath(), "version-tests-" + Guid.NewGuid().ToString("N"));
        private readonly AntivirusStart _start;

        public VersionScheduleTests()
        {
            _start = new AntivirusStart(_settings, _output);
        }

        [Fact]
        public void The_update_task_records_the_bases_date_for_later_runs_and_without_a_licence_sets_the_vsapi_version_to_1()
        {
            // A stored version other than 1 first, so reading 1 afterwards can only come from the
            // update task.
            SaveVersion(_start.Configuration, 7);
            _start.BasesUpdate.BasesIssueDate = BasesDate;

            _start.UpdateTask.Execute(TaskStartReason.Scheduled);

            // A fresh start over the same files shows the date and version were persisted, not
            // only held in memory.
            var later = new AntivirusStart(_settings, _output).Configuration;
            Assert.Equal(BasesDate, later.Load<IAntivirusUpdateStatusSubset>().IssueDate);
            Assert.Equal(1u, later.Load<IVsapiVersionSettings>().Version);
            // ReportProgress is cast to string before the substring check.
            Assert.Contains("completed", (string)_start.UpdateTask.ReportProgress());
        }

        [Fact]
        public void An_aborted_update_installs_no_bases_and_says_so()
        {
            _start.BasesUpdate.BasesIssueDate = BasesDate;

            // The abort is requested before Execute; the run that follows installs nothing and
            // reports exactly "aborted".
            _start.UpdateTask.TryAbort();
            _start.UpdateTask.Execute(TaskStartReason.Manual);

            Assert.NotEqual(BasesDate, _start.Configuration.Load<IAntivirusUpdateStatusSubset>().IssueDate);
            Assert.Equal("aborted", _start.UpdateTask.ReportProgress());
        }

        [Theory]
        [InlineData(7u, 1)]
        [InlineData(1u, 0)]
        public void A_licensing_status_change_recalculates_the_version_and_saves_it_only_when_it_changed(uint stored, int saves)
        {
            // The wrapper counts every save the updater makes on top of the real JSON
            // configuration.
            var configuration = new CountingConfiguration(new JsonConfiguration(_settings));
            SaveVersion(configuration, stored);
            // Reset after seeding the stored version, so only the updater's saves are counted.
            configuration.Saves = 0;
            var licensing = new LicensingStatusChange();
            // The updater is not kept; the test relies on the subscription made when it is
            // constructed.
            new LicensingAwareVsapiVersionUpdater(configuration, licensing, () => new LicensingStatusProvider());

            // Without a functional licence the version always becomes 1: a stored 7 is changed and
            // saved once, while a stored 1 is already right and is not saved.
            licensing.Raise();

            Assert.Equal(1u, configuration.Load<IVsapiVersionSettings>().Version);
            Assert.Equal(saves, configuration.Saves);
        }

        [Fact]
        public void The_background_scanning_schedule_of_the_settings_runs_next_at_0100_within_a_day()
        {
            // Taken before the call, so the next run must fall at or after this moment.
            var now = DateTime.Now;

            var run = Assert.Single(_start.BackgroundScanningSchedule.GetNextRunTimes());

            Assert.Equal(AntivirusStart.BackgroundScanningTaskId, run.TaskId);
            // One hour after midnight, that is 01:00.
            Assert.Equal(TimeSpan.FromHours(1), run.Time.TimeOfDay);
            Assert.InRange(run.Time, now, now.AddDays(1));
        }

        [Theory]
        [InlineData(BackgroundScanningScheduleType.EveryDay, "2026-12-14 10:33", "2026-12-15 01:00")]
        [InlineData(BackgroundScanningScheduleType.SelectedDays, "2026-12-14 10:33", "2026-12-19 01:00")]
        [InlineData(BackgroundScanningScheduleType.Monthly, "2026-11-14 10:33", "2026-11-30 01:00")]
        [InlineData(BackgroundScanningScheduleType.None, "2026-12-14 10:33", null)]
        public void Each_schedule_type_gives_its_next_run_and_None_gives_none(BackgroundScanningScheduleType type, string now, string next)
        {
            // The settings file runs at 01:00, on selected days on Saturday and Sunday; monthly here on the 31st.
            var settings = _start.Configuration.Load<IVsapiBackgroundScanningScheduleSettings>();
            // Each row overwrites the type; the day of month is set on every row but only the
            // Monthly type reads it.
            settings.Type = type;
            settings.MonthlySchedule.DayOfMonth = 31;
            // From Monday 10:33, with 01:00 already past, EveryDay runs the next day at 01:00,
            // SelectedDays five days later on the Saturday, Monthly on day 30 of a 30-day month
            // that has no 31st, and None never.
            var provider = new BackgroundScanningScheduleProvider(new FixedTime(DateTime.Parse(now))) { SchedulerTaskId = "task" };

            provider.ScheduleSettings = settings;

            // Compares whole sequences, so None must give an empty list and every other type
            // exactly one run.
            Assert.Equal(next == null ? new DateTime[0] : new[] { DateTime.Parse(next) }, provider.GetNextRunTimes().Select(run => run.Time));
        }

        [Fact]
        public void An_emulated_engine_exception_gives_the_Error_verdict_and_the_error_action()
        {
            // Modify loads, changes and saves the emulation settings; a non-empty error message
            // makes the engine fail, which maps to ERR_UNKNOWN.
            _start.Configuration.Modify<IScannerProblemsEmulationSettings>(emulation => emulation.ErrorMessage = "engine failed");
            _start.Settings.ErrorFilterAction = FilterAction.Quarantine;

            var result = ScanBehindLicence();

            Assert.Equal(KashellResult.ERR_UNKNOWN, result.ProcessResult.KashellResult);
            Assert.Equal(FilterAction.Quarantine, result.ProcessResult.Action);
            Assert.Equal(1, _start.Counters.GetCount(BusinessRulesAntivirusVerdict.Error));
        }

        [Fact]
        public void An_emulated_delay_past_the_scan_timeout_gives_the_Timeout_verdict_and_the_timeout_action()
        {
            // A 200 ms delay against a 50 ms scan timeout, four times the limit, so the scan
            // always times out.
            _start.Configuration.Modify<IScannerProblemsEmulationSettings>(emulation => emulation.DelayMilliseconds = 200);
            _start.Settings.PerformanceSettings.Timeout = TimeSpan.FromMilliseconds(50);
            _start.Settings.TimeoutFilterAction = FilterAction.ReplaceBody;

            var result = ScanBehindLicence();

            Assert.Equal(KashellResult.ERR_SCAN_TIMEOUT, result.ProcessResult.KashellResult);
            Assert.Equal(FilterAction.ReplaceBody, result.ProcessResult.Action);
        }

        private static void SaveVersion(IConfigurationManager configuration, uint version)
        {
            configuration.Modify<IVsapiVersionSettings>(settings => settings.Version = version);
        }

        /// <summary>A message with one attachment through the transport processor the start builds, after the licence filter.</summary>
        private AntivirusTransportProcessorResult ScanBehindLicence()
        {
            // One text part and a three-byte attachment a.bin; only the outcome the emulation
            // forces matters, not the content.
            var mime = "From: sender@example.com\r\nTo: user@example.com\r\nSubject: Hello\r\nMIME-Version: 1.0\r\n"
                       + "Content-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nHi\r\n"
                       + "--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=a.bin\r\n\r\nabc\r\n--b--\r\n";
            Guid id;
            using (var content = _start.ObjectStore.CreateObject())
            {
                // The byte array converts to a ReadOnlySpan for this Write overload.
                content.Stream.Write(Encoding.ASCII.GetBytes(mime));
                id = content.Id;
            }

            // No scanner is passed, so the start's engine runs with the emulation settings
            // applied.
            var processor = _start.CreateProcessor(_start.AntivirusFilters.Where(filter => !(filter is AntivirusTransportLicenseBasedFilter)));
            return processor.Process(new AntivirusTransportProcessorRequest(id, new AntivirusTransportMessageProperties
            {
                From = "sender@example.com",
                To = "user@example.com",
                AllRecipientEmailAddresses = "user@example.com",
                Subject = "Hello",
                SubmitTime = DateTime.UtcNow,
                Size = mime.Length,
                Attachments = new[] { new AttachmentInfo("a.bin", 3) }
            }));
        }

        /// <summary>Counts the saves of the configuration it passes everything on to.</summary>
        private sealed class CountingConfiguration : IConfigurationManager, IConfigurationLoader
        {
            /// <summary>
            /// Every load and save is passed on to this inner configuration.
            /// </summary>
            private readonly JsonConfiguration _configuration;

            public CountingConfiguration(JsonConfiguration configuration)
            {
                _configuration = configuration;
            }

            public int Saves { get; set; }

            public void Save<TSubset>(TSubset subset)
            {
                Saves++;
                _configuration.Save(subset);
            }

            public TSubset Load<TSubset>()
            {
                return _configuration.Load<TSubset>();
            }

            public void Modify<TSubset>(Action<TSubset> modification)
            {
                // Modify is built from this class's own Load and Save rather than passed on, so
                // modifications are counted as saves too.
                var subset = Load<TSubset>();
                modification(subset);
                Save(subset);
            }
        }

        /// <summary>A licensing status change the test raises (the licence stays not functional).</summary>
        private sealed class LicensingStatusChange : ILicensingStatusChangedEventProvider
        {
            public event Action LicensingStatusChanged;

            public void Raise()
            {
                // The null check keeps Raise harmless when nothing has subscribed.
                LicensingStatusChanged?.Invoke();
            }
        }

        /// <summary>
        /// Returns a fixed moment so next-run times don't depend on when the test runs.
        /// </summary>
        private sealed class FixedTime : ICurrentTimeProvider
        {
            private readonly DateTime _now;

            public FixedTime(DateTime now)
            {
                _now = now;
            }

            public DateTime GetCurrentUtcTime()
            {
                // DateTime.Parse without an offset gives an Unspecified kind, which
                // ToUniversalTime treats as local time.
                return _now.ToUniversalTime();
            }

            public DateTime GetCurrentLocalTime()
            {
                return _now;
            }
        }
    }
}
