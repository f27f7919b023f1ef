// Stand-in for the namespace Common.PerformanceCounters of the product's common library (performance counter sets and repositories).
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Common.PerformanceCounters;

namespace Common.PerformanceCounters
{
    /// <summary>One performance counter.</summary>
    public interface IPerformanceCounter
    {
        void Increment();
    }

    /// <summary>The performance counters of the product (a service).</summary>
    public interface IPerformanceCounterRepository
    {
    }

    /// <summary>The performance counters of a feature that counts one verdict per scan (a service).</summary>
    public interface IPerformanceCounterRepositoryWithVerdicts<TVerdict> : IPerformanceCounterRepository
    {
        /// <summary>The counter of the verdict.</summary>
        IPerformanceCounter this[TVerdict verdict] { get; }
    }

    /// <summary>
    /// The counters of a product feature that grades each scan with a verdict: a total, a rate,
    /// one counter per verdict, timeouts, average duration and active threads.
    /// </summary>
    public abstract class ProductFeaturePerformanceCounterSetWithVerdicts<TVerdict>
    {
        protected ProductFeaturePerformanceCounterSetWithVerdicts(
            PerformanceCounterDescriptor totalScanned,
            PerformanceCounterDescriptor scansPerSecond,
            IDictionary<TVerdict, PerformanceCounterDescriptor> verdictCounters,
            PerformanceCounterDescriptor timedOutScans,
            PerformanceCounterDescriptor averageScanningDuration,
            PerformanceCounterDescriptor activeScanningThreads)
        {
            TotalScanned = totalScanned ?? throw new ArgumentNullException(nameof(totalScanned));
            ScansPerSecond = scansPerSecond ?? throw new ArgumentNullException(nameof(scansPerSecond));
            VerdictCounters = new Dictionary<TVerdict, PerformanceCounterDescriptor>(
                verdictCounters ?? throw new ArgumentNullException(nameof(verdictCounters)));
            TimedOutScans = timedOutScans ?? throw new ArgumentNullException(nameof(timedOutScans));
            AverageScanningDuration = averageScanningDuration ?? throw new ArgumentNullException(nameof(averageScanningDuration));
            ActiveScanningThreads = activeScanningThreads ?? throw new ArgumentNullException(nameof(activeScanningThreads));
        }

        public PerformanceCounterDescriptor TotalScanned { get; }

        public PerformanceCounterDescriptor ScansPerSecond { get; }

        public IReadOnlyDictionary<TVerdict, PerformanceCounterDescriptor> VerdictCounters { get; }

        public PerformanceCounterDescriptor TimedOutScans { get; }

        public PerformanceCounterDescriptor AverageScanningDuration { get; }

        public PerformanceCounterDescriptor ActiveScanningThreads { get; }

        /// <summary>Every counter of the set, in the order of the constructor.</summary>
        public IEnumerable<PerformanceCounterDescriptor> AllCounters
        {
            get
            {
                return new[] { TotalScanned, ScansPerSecond }
                    .Concat(VerdictCounters.Values)
                    .Concat(new[] { TimedOutScans, AverageScanningDuration, ActiveScanningThreads });
            }
        }
    }
}
