/*
 * Skips a transport message that was already scanned against the current bases, but only when
 * repeated-scan skipping is enabled. It compares the message's antivirus stamp with a version
 * calculated from the update status issue date.
 */
using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    public sealed class AntivirusTransportStampBasedFilter : PreprocessFilter<IAntivirusTransportMessage>, IAntivirusTransportPreprocessFilter
    {
        public AntivirusTransportStampBasedFilter(IFilterLogger<IAntivirusTransportMessage> filterlogger)
            : base(filterlogger)
        {
            
        }

        /// <summary>
        /// This set-only property has no default. It must be assigned before the first
        /// MustMessageBeSkipped call, which dereferences it.
        /// </summary>
        public TransportAntivirusSettings AntivirusSettings { private get; set; }

        protected override bool MustMessageBeSkipped(IAntivirusTransportMessage message)
        {
            AntivirusPerformanceSettings antivirusPerformanceSettings = AntivirusSettings.PerformanceSettings;
            if (!antivirusPerformanceSettings.SkipRepeatedScanning)
            {
                // With skipping disabled, every message goes on to scanning regardless of its
                // stamp.
                return false;
            }

            uint statusVersion = VersionProcessor.VersionCalculator.CalculateVersion(AntivirusSettings.UpdateStatus.IssueDate);
            // A stamp equal to or newer than the calculated version counts as already scanned, so
            // the message is skipped.
            return message.AntivirusStamp >= statusVersion;
        }
    }
}
