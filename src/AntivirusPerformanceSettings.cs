/*
 * Holds a scan timeout and whether repeated scans are skipped.
 */
namespace BusinessRules.Antivirus
{
    using System;

    public sealed class AntivirusPerformanceSettings
    {
        public TimeSpan Timeout { get; set; }
        public bool SkipRepeatedScanning { get; set; }
    }
}
