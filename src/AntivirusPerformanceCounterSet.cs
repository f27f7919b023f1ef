/*
 * Defines the process-wide set of antivirus performance counters: objects scanned, scans per
 * second, per-verdict counts, timed-out scans, average duration and active threads. Each counter
 * is described by a fixed name plus a delegate that fetches its localized description from a
 * resource provider, so the text is produced only when that delegate is invoked. The private
 * constructor hands these descriptors to the generic verdict-aware base class. Per-verdict
 * descriptors are built through one helper that inserts a localized verdict name into a shared
 * description template.
 */
using System;
using System.Collections.Generic;
using BusinessRules.Scanning;
using Common.Business;
using Common.PerformanceCounters;
using Enterprise.Common.Localizing;
using Enterprise.Common.PerformanceCounters;
using InterceptorContext;

namespace BusinessRules.Antivirus
{
    public sealed class AntivirusPerformanceCounterSet :
        ProductFeaturePerformanceCounterSetWithVerdicts<BusinessRulesAntivirusVerdict>
    {
        /// <summary>
        /// Created once by the static initializer; because the constructor is private, no code
        /// outside this class can create another instance, and all users share these counters.
        /// </summary>
        public static AntivirusPerformanceCounterSet Instance { get; } =
            new AntivirusPerformanceCounterSet();

        /// <summary>
        /// The arguments are matched to the base constructor by position: total scanned, scans per
        /// second, the verdict map, timed-out scans, average duration, then active threads, so
        /// their order must follow the base constructor's parameters. The map holds ten verdicts,
        /// and a verdict missing from it gets no per-verdict counter here. Adding a key twice makes
        /// the dictionary initializer throw while Instance is being initialized, which surfaces as
        /// a TypeInitializationException. TimedOut has both a verdict counter and a separate
        /// counter that reuse the same description string. AttachmentFiltering and Ksn take their
        /// labels from statistics strings rather than performance counter strings.
        /// </summary>
        private AntivirusPerformanceCounterSet() : base(
            new PerformanceCounterDescriptor(
                "Objects scanned by Antivirus",
                resourceProvider =>
                    ResourcesStringsResourceProviderHelper
                    .GetString_PerformanceCounters_TotalScannedByAntivirusDescription(resourceProvider)),
            new PerformanceCounterDescriptor(
                "Antivirus scans per second",
                resourceProvider =>
                    ResourcesStringsResourceProviderHelper
                    .GetString_PerformanceCounters_ScansPerSecondByAntivirusDescription(resourceProvider)),
            new Dictionary<BusinessRulesAntivirusVerdict, PerformanceCounterDescriptor>
            {
                {
                    BusinessRulesAntivirusVerdict.Clean,
                    MakeVerdictCounterDescriptor(
                        "Clean",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                            .GetString_PerformanceCounters_CleanScansByAntivirus(resourceProvider))
                },
                {
                    BusinessRulesAntivirusVerdict.Disinfected,
                    MakeVerdictCounterDescriptor(
                        "Disinfected",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                            .GetString_PerformanceCounters_DisinfectedScansByAntivirus(resourceProvider))
                },
                {
                    BusinessRulesAntivirusVerdict.Failure,
                    MakeVerdictCounterDescriptor(
                        "Failure",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                            .GetString_PerformanceCounters_FailureScansByAntivirus(resourceProvider))
                },
                {
                    BusinessRulesAntivirusVerdict.Infected,
                    MakeVerdictCounterDescriptor(
                        "Infected",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                            .GetString_PerformanceCounters_InfectedScansByAntivirus(resourceProvider))
                },
                {
                    BusinessRulesAntivirusVerdict.PasswordProtected,
                    MakeVerdictCounterDescriptor(
                        "Password protected",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                            .GetString_PerformanceCounters_PasswordProtectedScansByAntivirus(resourceProvider))
                },
                {
                    BusinessRulesAntivirusVerdict.Suspicious,
                    MakeVerdictCounterDescriptor(
                        "Suspicious",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                            .GetString_PerformanceCounters_SuspiciousScansByAntivirus(resourceProvider))
                },
                {
                    BusinessRulesAntivirusVerdict.TimedOut,
                    MakeVerdictCounterDescriptor(
                        "TimedOut",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                            .GetString_PerformanceCounters_TimedOutScansByAntivirusDescription(resourceProvider))
                },
                {
                    BusinessRulesAntivirusVerdict.LicenseViolation,
                    MakeVerdictCounterDescriptor(
                        "LicenseViolation",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                            .GetString_PerformanceCounters_LicenseViolationDescription(resourceProvider))
                },
                {
                    BusinessRulesAntivirusVerdict.AttachmentFiltering,
                    MakeVerdictCounterDescriptor(
                        "AttachmentFiltering",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                                .GetString_Statistics_Antivirus_AttachmentFiltering(resourceProvider))
                },
                {
                    BusinessRulesAntivirusVerdict.Ksn,
                    MakeVerdictCounterDescriptor(
                        "Ksn",
                        resourceProvider =>
                            ResourcesStringsResourceProviderHelper
                                .GetString_Statistics_DetectedByKsn(resourceProvider))
                }
            },
            new PerformanceCounterDescriptor(
                "Timed out Antivirus scans",
                resourceProvider =>
                    ResourcesStringsResourceProviderHelper
                    .GetString_PerformanceCounters_TimedOutScansByAntivirusDescription(resourceProvider)),
            new PerformanceCounterDescriptor(
                "Antivirus scanning average duration",
                resourceProvider =>
                    ResourcesStringsResourceProviderHelper
                    .GetString_PerformanceCounters_AverageScanningTimeByAntivirusDescription(resourceProvider)),
            new PerformanceCounterDescriptor(
                "Active Antivirus scanning threads",
                resourceProvider =>
                    ResourcesStringsResourceProviderHelper
                    .GetString_PerformanceCounters_ActiveScanningThreadsByAntivirusDescription(resourceProvider)))
        {
        }

        /// <summary>
        /// Builds a verdict counter whose name embeds the given label and whose description fills a
        /// shared template with the localized verdict name.
        /// </summary>
        private static PerformanceCounterDescriptor MakeVerdictCounterDescriptor(
            string verdictName,
            Func<IResourceProvider, string> verdictNameGetter)
        {
            // Example: for "Clean" the counter name is "Number of verdicts [Clean]". The
            // description delegate fetches the template and the verdict name from the same
            // provider on every call and combines them with string.Format. A template with a
            // malformed format item makes that call throw FormatException when the description is
            // requested.
            return new PerformanceCounterDescriptor(
                $"Number of verdicts [{verdictName}]",
                resourceProvider =>
                    string.Format(
                        ResourcesStringsResourceProviderHelper
                        .GetString_PerformanceCounters_AntivirusVerdictDescriptionTemplate(resourceProvider),
                        verdictNameGetter(resourceProvider)));
        }
    }
}
