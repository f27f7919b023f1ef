// Stand-in for the performance counter repository of the namespace Common.PerformanceCounters (counts kept in memory).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Common.PerformanceCounters
{
    /// <summary>A counter kept in memory.</summary>
    public sealed class PerformanceCounter : IPerformanceCounter
    {
        private readonly PerformanceCounter _total;
        private long _value;

        public PerformanceCounter(string name, PerformanceCounter total = null)
        {
            Name = name;
            _total = total;
        }

        public string Name { get; }

        public long Value => Interlocked.Read(ref _value);

        /// <summary>Adds one, and one to the total the counter belongs to, if any.</summary>
        public void Increment()
        {
            Interlocked.Increment(ref _value);
            _total?.Increment();
        }
    }

    /// <summary>
    /// The counters of one feature, built from its counter set and kept in memory: one counter per
    /// verdict of the set (a verdict the set lacks gets a counter when first asked for), each also
    /// counting into the set's total.
    /// </summary>
    public sealed class PerformanceCounterRepository<TVerdict> : IPerformanceCounterRepositoryWithVerdicts<TVerdict>
    {
        private readonly ConcurrentDictionary<TVerdict, PerformanceCounter> _verdictCounters;

        public PerformanceCounterRepository(ProductFeaturePerformanceCounterSetWithVerdicts<TVerdict> counterSet)
        {
            CounterSet = counterSet;
            Total = new PerformanceCounter(counterSet.TotalScanned.Name);
            _verdictCounters = new ConcurrentDictionary<TVerdict, PerformanceCounter>(
                counterSet.VerdictCounters.ToDictionary(pair => pair.Key, pair => new PerformanceCounter(pair.Value.Name, Total)));
        }

        public ProductFeaturePerformanceCounterSetWithVerdicts<TVerdict> CounterSet { get; }

        /// <summary>Every scan counted under any verdict.</summary>
        public PerformanceCounter Total { get; }

        public IPerformanceCounter this[TVerdict verdict] => GetCounter(verdict);

        /// <summary>The count of one verdict.</summary>
        public long GetCount(TVerdict verdict)
        {
            return GetCounter(verdict).Value;
        }

        /// <summary>Every counter by name with its value, the total first.</summary>
        public IReadOnlyDictionary<string, long> GetCounts()
        {
            return new[] { Total }.Concat(_verdictCounters.Values).ToDictionary(counter => counter.Name, counter => counter.Value);
        }

        private PerformanceCounter GetCounter(TVerdict verdict)
        {
            return _verdictCounters.GetOrAdd(verdict, key => new PerformanceCounter("Number of verdicts [" + key + "]", Total));
        }
    }
}
