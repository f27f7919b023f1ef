// Stand-in for the namespace Enterprise.Logging.AdvancedProtection of an outside library (the security audit log in CSV form).
using System;
using Enterprise.Common;

namespace Enterprise.Logging.AdvancedProtection
{
    /// <summary>One row of the security audit log.</summary>
    public sealed class AdvancedProtectionCsvLogEntry
    {
        /// <summary>When the event happened (UTC).</summary>
        public DateTime EventTime { get; set; }

        /// <summary>What happened, e.g. "malicious object found".</summary>
        public string EventName { get; set; }

        /// <summary>What the event is about, e.g. a message id.</summary>
        public string SubjectId { get; set; }

        public string ThreatDescription { get; set; }

        public string AntivirusScanSettings { get; set; }

        public string AntivirusScanMode { get; set; }

        public string EventResult { get; set; }

        /// <summary>On whose behalf the work was done.</summary>
        public string User { get; set; }
    }

    /// <summary>Starts audit log rows stamped with the current time.</summary>
    public class AdvancedProtectionEventFactory
    {
        private readonly ICurrentTimeProvider _currentTimeProvider;

        public AdvancedProtectionEventFactory(ICurrentTimeProvider currentTimeProvider)
        {
            _currentTimeProvider = currentTimeProvider;
        }

        public AdvancedProtectionCsvLogEntry CreateLoggingEvent(string eventName)
        {
            return new AdvancedProtectionCsvLogEntry
            {
                EventTime = _currentTimeProvider.GetCurrentUtcTime(),
                EventName = eventName
            };
        }
    }

    /// <summary>A setting as the audit log shows it: a name and its value.</summary>
    public sealed class SettingValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>Remembers who started the on-demand scanning task last, so detects can be logged on that user's behalf.</summary>
    public class ScanningTaskStartStopLoggingFacility : global::Common.Logging.IScanningTaskStartStopLoggingFacility
    {
        /// <summary>Records the account that starts the task (the scheduler's or the user's) as <see cref="LastOdsTaskStartUser"/>.</summary>
        public void LogTaskStarted(Enterprise.Common.Scheduling.TaskStartReason taskStartReason)
        {
            LastOdsTaskStartUser = Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>The last start stays recorded: detects logged after the stop still name that user.</summary>
        public void LogTaskStopped()
        {
        }

        /// <summary>The user who last started the on-demand scanning task; null until a start is recorded.</summary>
        public string LastOdsTaskStartUser { get; set; }
    }
}
