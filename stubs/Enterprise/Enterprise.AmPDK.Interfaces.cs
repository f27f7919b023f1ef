// Stand-in for the namespace Enterprise.AmPDK.Interfaces of an outside library (the anti-virus engine's result types).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.AmPDK.Interfaces
{
    /// <summary>What the engine reports for one scanned object: one entry per object and nested object.</summary>
    public sealed class AntivirusScannerResult
    {
        public AntivirusScannerResult(IEnumerable<ObjectProcessingInfo> objectProcessingInfos)
        {
            ObjectProcessingInfos = (objectProcessingInfos ?? Enumerable.Empty<ObjectProcessingInfo>()).ToArray();
        }

        public IReadOnlyCollection<ObjectProcessingInfo> ObjectProcessingInfos { get; }

        public override string ToString()
        {
            return string.Join("; ", ObjectProcessingInfos.Select(info => info.ToString()));
        }
    }

    /// <summary>
    /// The engine's record for one object. Nested objects are named by the engine with
    /// "//" between the levels (see AntivirusEngineObjectNameHelpers).
    /// </summary>
    public sealed class ObjectProcessingInfo
    {
        public ObjectProcessingInfo(string objectName)
        {
            ObjectName = objectName ?? string.Empty;
        }

        public string ObjectName { get; set; }

        public IReadOnlyCollection<ThreatInfo> Threats { get; set; } = new ThreatInfo[0];

        /// <summary>The engine removed the object from the content.</summary>
        public bool IsDeleted { get; set; }

        /// <summary>The engine cured the object in place.</summary>
        public bool IsCured { get; set; }

        public bool IsErrorOccurred { get; set; }

        public bool IsTimedOut { get; set; }

        public IReadOnlyCollection<ContentFilteringPerRuleDetectInfo> ContentFilteringPerRuleDetects { get; set; } = new ContentFilteringPerRuleDetectInfo[0];

        public IReadOnlyCollection<ContentFilteringPerRuleExclusionInfo> ContentFilteringPerRuleExclusions { get; set; } = new ContentFilteringPerRuleExclusionInfo[0];

        public override string ToString()
        {
            var states = new List<string>();
            if (Threats.Any())
            {
                states.Add("threats: " + string.Join(", ", Threats.Select(threat => threat.ThreatName)));
            }

            if (IsCured)
            {
                states.Add("cured");
            }

            if (IsDeleted)
            {
                states.Add("deleted");
            }

            if (IsErrorOccurred)
            {
                states.Add("error");
            }

            if (IsTimedOut)
            {
                states.Add("timed out");
            }

            if (ContentFilteringPerRuleDetects.Any())
            {
                states.Add("filtered by " + ContentFilteringPerRuleDetects.Count + " rule(s)");
            }

            return ObjectName + " (" + (states.Any() ? string.Join("; ", states) : "clean") + ")";
        }
    }

    /// <summary>One threat the engine found in an object.</summary>
    public sealed class ThreatInfo
    {
        public ThreatInfo(string threatName)
        {
            ThreatName = threatName;
        }

        public string ThreatName { get; }

        /// <summary>Heuristic (suspicious) detection rather than a known threat.</summary>
        public bool IsSuspicious { get; set; }

        /// <summary>The verdict came from the cloud (KSN) rather than from the local bases.</summary>
        public bool IsDetectedByKsn { get; set; }
    }

    /// <summary>Why one content filtering rule matched an object.</summary>
    public sealed class ContentFilteringPerRuleDetectInfo
    {
        public ContentFilteringPerRuleDetectInfo(Guid ruleId)
        {
            RuleId = ruleId;
        }

        public Guid RuleId { get; }

        public bool IsDetectedByFormat { get; set; }

        public bool IsDetectedByMask { get; set; }

        public bool IsDetectedAsDocumentWithMacros { get; set; }

        public bool IsDetectedAsPasswordProtected { get; set; }

        /// <summary>The recognized format that matched (a RecognizerFormat value) when IsDetectedByFormat.</summary>
        public uint TriggeredFormatId { get; set; }
    }

    /// <summary>A content filtering rule that left the object alone because of its exclusion masks or formats.</summary>
    public sealed class ContentFilteringPerRuleExclusionInfo
    {
        public ContentFilteringPerRuleExclusionInfo(Guid ruleId)
        {
            RuleId = ruleId;
        }

        public Guid RuleId { get; }
    }
}
