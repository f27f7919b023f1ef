/*
 * Serializable statistics record for one scanned object, tagged with the
 * "AntivirusStatisticsSchema" component name. Source, server identifier, verdict and filter action
 * are marked as keys, and Count and Size as accumulators. Each new record counts one object of the
 * given size.
 */
using BusinessRules.Scanning;
using Common.Business;
using Common.Statistics;
using Enterprise.Statistics;
using InterceptorContext;
using System;

namespace BusinessRules.Antivirus
{
    [Serializable]
    [StatisticsComponent("AntivirusStatisticsSchema")]
    public sealed class AntivirusStatisticsComponentData
    {
        public AntivirusStatisticsComponentData(
            string serverIdentifier,
            AntivirusStatisticsElementSource source,
            BusinessRulesAntivirusVerdict verdict,
            FilterAction action,
            int size)
        {
            ServerIdentifier = serverIdentifier;
            Source = source;
            Verdict = verdict;
            Action = action;
            Size = size;
            // Each record starts as exactly one object; the int size is stored in a long property.
            Count = 1;
        }

        [Key]
        public AntivirusStatisticsElementSource Source { get; private set; }

        [Key]
        public string ServerIdentifier { get; private set; }

        [Key]
        public BusinessRulesAntivirusVerdict Verdict { get; private set; }

        [Key]
        public FilterAction Action { get; private set; }

        [Accumulator]
        public long Count { get; private set; }

        [Accumulator]
        public long Size { get; private set; }

        /// <summary>
        /// Produces "Name: value" pairs for all six properties in the order Source,
        /// ServerIdentifier, Verdict, Action, Count, Size.
        /// </summary>
        public override string ToString()
        {
            return
                $"{nameof(Source)}: {Source}, {nameof(ServerIdentifier)}: {ServerIdentifier}, {nameof(Verdict)}: {Verdict}, " +
                $"{nameof(Action)}: {Action}, {nameof(Count)}: {Count}, {nameof(Size)}: {Size}";
        }
    }
}
