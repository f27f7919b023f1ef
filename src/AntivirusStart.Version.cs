using System;
using System.IO;
using BusinessRules.Antivirus.BackgroundScanning;
using BusinessRules.Antivirus.VersionProcessor;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common.Licensing;
using Enterprise.Scanning.Antivirus;
using Enterprise.Updater;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// The scheduler's part of the start: the bases update task wrapped by the VSAPI version updater, the
    /// background scanning schedule, and the engine problems emulation the settings may ask for.
    /// </summary>
    public sealed partial class AntivirusStart
    {
        /// <summary>The scheduler's id of the background scanning task.</summary>
        public const string BackgroundScanningTaskId = "BackgroundScanning";

        /// <summary>The bases update task; the host hands it the bases to install.</summary>
        public BasesUpdateTask BasesUpdate { get; }

        /// <summary>The update task the scheduler runs: the bases update, then the VSAPI version recalculated.</summary>
        public AntivirusVersionSettingsUpdater UpdateTask { get; }

        /// <summary>Gives the scheduler the next runs of the background scan.</summary>
        public BackgroundScanningScheduleProvider BackgroundScanningSchedule { get; }

        /// <summary>Keeps the configuration changes in the output folder, so a later run starts from them.</summary>
        private void KeepConfigurationChanges()
        {
            _configuration.KeepChangesIn(Path.Combine(OutputFolder, "configuration.json"));
        }

        private BasesUpdateTask CreateBasesUpdate()
        {
            return new BasesUpdateTask(_configuration, _time);
        }

        private AntivirusVersionSettingsUpdater CreateUpdateTask(BasesUpdateTask basesUpdate)
        {
            return new AntivirusVersionSettingsUpdater(basesUpdate,
                new LicensingAwareVsapiVersionUpdater(_configuration, new LicensingStatusProvider(), () => new LicensingStatusProvider()));
        }

        private BackgroundScanningScheduleProvider CreateBackgroundScanningSchedule()
        {
            return new BackgroundScanningScheduleProvider(_time)
            {
                SchedulerTaskId = BackgroundScanningTaskId,
                ScheduleSettings = _configuration.Load<IVsapiBackgroundScanningScheduleSettings>()
            };
        }

        /// <summary>The engine problems the settings ask for; null when none.</summary>
        private TestScannerProblemsEmulater CreateScannerProblemsEmulater()
        {
            var emulation = _configuration.Load<IScannerProblemsEmulationSettings>();
            if (string.IsNullOrEmpty(emulation.ErrorMessage) && emulation.DelayMilliseconds <= 0)
            {
                return null;
            }

            var message = emulation.ErrorMessage;
            return new TestScannerProblemsEmulater(string.IsNullOrEmpty(message) ? null : () => new InvalidOperationException(message),
                TimeSpan.FromMilliseconds(Math.Max(emulation.DelayMilliseconds, 0)));
        }
    }
}
