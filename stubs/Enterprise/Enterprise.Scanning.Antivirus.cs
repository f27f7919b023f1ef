// Stand-in for the namespace Enterprise.Scanning.Antivirus of an outside library (the anti-virus engine contract and its helpers).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Logging;

namespace Enterprise.Scanning.Antivirus
{
    /// <summary>The product's anti-virus engine (a service: declared only).</summary>
    public interface IProductAntivirusScanner
    {
        /// <summary>Scans the object; cleaned or trimmed content is written into the store object <paramref name="modifiedCopy"/>.</summary>
        AntivirusScannerResult Scan(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor, Guid modifiedCopy);

        /// <summary>Scans the object without writing a cleaned copy.</summary>
        AntivirusScannerResult ScanWithoutCopy(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor);
    }

    /// <summary>What the engine does with an infected object.</summary>
    public enum CleaningMode
    {
        /// <summary>Cure the object; delete it when it cannot be cured.</summary>
        CleanOrDelete,

        /// <summary>Delete the object.</summary>
        Delete
    }

    /// <summary>Engine settings for one scan.</summary>
    public sealed class AntivirusScanningParameters
    {
        public AntivirusScanningParameters(
            CleaningMode cleaningMode,
            bool excludeArchivedObjects,
            TimeSpan timeout,
            TimeSpan udsTimeout,
            bool useMaximumDepth,
            int maximumDepth,
            bool udsEnabled,
            string[] fileMasksToExclude)
        {
            CleaningMode = cleaningMode;
            ExcludeArchivedObjects = excludeArchivedObjects;
            Timeout = timeout;
            UdsTimeout = udsTimeout;
            UseMaximumDepth = useMaximumDepth;
            MaximumDepth = maximumDepth;
            UdsEnabled = udsEnabled;
            FileMasksToExclude = fileMasksToExclude ?? new string[0];
        }

        public CleaningMode CleaningMode { get; }

        public bool ExcludeArchivedObjects { get; }

        public TimeSpan Timeout { get; }

        public TimeSpan UdsTimeout { get; }

        public bool UseMaximumDepth { get; }

        public int MaximumDepth { get; }

        public bool UdsEnabled { get; }

        public string[] FileMasksToExclude { get; }

        /// <summary>Time since the scan was asked for: the timeout counts from then, so a wait before the engine runs counts too.</summary>
        public TimeSpan Elapsed
        {
            get { return _asked.Elapsed; }
        }

        private readonly Stopwatch _asked = Stopwatch.StartNew();
    }

    /// <summary>Content filtering (attachment filtering) rules the engine applies in the same pass.</summary>
    public sealed class ContentFilteringParameters
    {
        public ContentFilteringPerRuleParameters[] PerRuleParameters { get; set; } = new ContentFilteringPerRuleParameters[0];
    }

    /// <summary>One content filtering rule as the engine sees it.</summary>
    public sealed class ContentFilteringPerRuleParameters
    {
        public Guid RuleId { get; set; }

        /// <summary>Matched objects are removed from the content.</summary>
        public bool DeleteDetectedObject { get; set; }

        public bool IsFilteringByDocumentsWithMacrosEnabled { get; set; }

        public bool IsFilteringByPasswordProtectedEnabled { get; set; }

        public IList<string> FileMasks { get; set; } = new List<string>();

        /// <summary>RecognizerFormat values.</summary>
        public IList<uint> FormatIds { get; set; } = new List<uint>();

        public IList<string> ExcludedFileMasks { get; set; } = new List<string>();

        public IList<uint> ExcludedFormatIds { get; set; } = new List<uint>();
    }

    /// <summary>Names the object the engine is to scan: an object store id and a name for the logs.</summary>
    public sealed class ScanObjectDescriptor
    {
        private ScanObjectDescriptor(Guid objectId, string objectName)
        {
            ObjectId = objectId;
            ObjectName = objectName ?? string.Empty;
        }

        public Guid ObjectId { get; }

        public string ObjectName { get; }

        /// <summary>Describes an object kept in the object store under <paramref name="objectId"/>.</summary>
        public static ScanObjectDescriptor CreateMavObjectDescriptor(Guid objectId, string objectName)
        {
            return new ScanObjectDescriptor(objectId, objectName);
        }

        public override string ToString()
        {
            return ObjectName + " {" + ObjectId + "}";
        }
    }

    /// <summary>
    /// Test aid: makes the scanner look slow or broken. With the default values it does nothing.
    /// </summary>
    public class TestScannerProblemsEmulater
    {
        private readonly Func<Exception> _createProblem;
        private readonly TimeSpan _delay;

        public TestScannerProblemsEmulater()
            : this(null, TimeSpan.Zero)
        {
        }

        /// <param name="createProblem">Creates the exception to throw before each scan; null throws nothing.</param>
        /// <param name="delay">Pause before each scan, to emulate a slow engine.</param>
        public TestScannerProblemsEmulater(Func<Exception> createProblem, TimeSpan delay)
        {
            _createProblem = createProblem;
            _delay = delay;
        }

        /// <summary>Waits the configured delay, then throws the configured problem, if any.</summary>
        public void EmulateProblem()
        {
            if (_delay > TimeSpan.Zero)
            {
                Thread.Sleep(_delay);
            }

            var problem = _createProblem?.Invoke();
            if (problem != null)
            {
                throw problem;
            }
        }
    }

    /// <summary>Tells whether a file name matches one of the exclusion masks (wildcards * and ?, case-insensitive).</summary>
    public class AntivirusExclusionChecker
    {
        private readonly IComponentLogger _logger;

        public AntivirusExclusionChecker(IComponentLogger logger)
        {
            _logger = logger;
        }

        public bool IsItemExcluded(string itemName, IEnumerable<string> masks)
        {
            if (string.IsNullOrEmpty(itemName) || masks == null)
            {
                return false;
            }

            var mask = masks.FirstOrDefault(candidate => IsMatch(itemName, candidate));
            if (mask == null)
            {
                return false;
            }

            _logger?.WriteVerbose("Item '" + itemName + "' is excluded from scanning by mask '" + mask + "'.");
            return true;
        }

        private static bool IsMatch(string itemName, string mask)
        {
            if (string.IsNullOrWhiteSpace(mask))
            {
                return false;
            }

            var pattern = "^" + Regex.Escape(mask.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(itemName, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }

    /// <summary>
    /// How the engine names nested objects: the levels are joined with "//", so "a.zip//b.exe" is
    /// b.exe inside the attachment a.zip, and a name with one level is an attachment itself.
    /// </summary>
    public static class AntivirusEngineObjectNameHelpers
    {
        public const string SubobjectSeparator = "//";

        public static IEnumerable<string> GetSubobjectNames(string objectName)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return Enumerable.Empty<string>();
            }

            return objectName.Split(new[] { SubobjectSeparator }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>Questions asked of one engine record.</summary>
    public static class ObjectProcessingInfoExtensions
    {
        public static bool ContainsThreats(this ObjectProcessingInfo info)
        {
            return info.Threats.Any();
        }

        /// <summary>Cured in place (and so still present).</summary>
        public static bool IsDisinfected(this ObjectProcessingInfo info)
        {
            return info.IsCured && !info.IsDeleted;
        }

        public static bool ContainsDetectsByFormat(this ObjectProcessingInfo info)
        {
            return info.ContentFilteringPerRuleDetects.Any(detect => detect.IsDetectedByFormat);
        }

        public static bool ContainsDetectsByMask(this ObjectProcessingInfo info)
        {
            return info.ContentFilteringPerRuleDetects.Any(detect => detect.IsDetectedByMask);
        }

        public static bool ContainsDetectsAsDocumentWithMacros(this ObjectProcessingInfo info)
        {
            return info.ContentFilteringPerRuleDetects.Any(detect => detect.IsDetectedAsDocumentWithMacros);
        }

        public static bool ContainsDetectsAsPasswordProtected(this ObjectProcessingInfo info)
        {
            return info.ContentFilteringPerRuleDetects.Any(detect => detect.IsDetectedAsPasswordProtected);
        }

        /// <summary>The name of the attachment that holds the object: the first level of its name.</summary>
        public static string GetAttachmentName(this ObjectProcessingInfo info)
        {
            return AntivirusEngineObjectNameHelpers.GetSubobjectNames(info.ObjectName).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>The object's place in the message for people to read, e.g. "a.zip/b.exe".</summary>
        public static string GetAttachmentPath(this ObjectProcessingInfo info)
        {
            return string.Join("/", AntivirusEngineObjectNameHelpers.GetSubobjectNames(info.ObjectName));
        }
    }

    /// <summary>Questions asked of a whole scan result.</summary>
    public static class AntivirusScannerResultExtensions
    {
        /// <summary>The distinct threat names, in the order found.</summary>
        public static IEnumerable<string> GetThreatNames(this AntivirusScannerResult result)
        {
            return result.ObjectProcessingInfos
                         .SelectMany(info => info.Threats)
                         .Select(threat => threat.ThreatName)
                         .Where(name => !string.IsNullOrEmpty(name))
                         .Distinct()
                         .ToArray();
        }

        public static string GetThreatNames(this AntivirusScannerResult result, string separator)
        {
            return string.Join(separator, result.GetThreatNames());
        }

        public static bool ContainsKsnDetect(this AntivirusScannerResult result)
        {
            return result.ObjectProcessingInfos.Any(info => info.Threats.Any(threat => threat.IsDetectedByKsn));
        }

        /// <summary>The engine changed the content: some object was deleted or cured.</summary>
        public static bool IsContentUpdated(this AntivirusScannerResult result)
        {
            return result.ObjectProcessingInfos.Any(info => info.IsDeleted || info.IsDisinfected());
        }

        public static bool HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected(this AntivirusScannerResult result)
        {
            var infected = result.GetInfectedOrSuspicious().ToArray();
            return infected.Any() && infected.All(info => info.IsDeleted || info.IsDisinfected());
        }

        /// <summary>Objects with a known or suspicious threat.</summary>
        public static IEnumerable<ObjectProcessingInfo> GetInfectedOrSuspicious(this AntivirusScannerResult result)
        {
            return result.ObjectProcessingInfos.Where(info => info.ContainsThreats());
        }

        public static bool ContainsInfectedOrSuspicious(this AntivirusScannerResult result)
        {
            return result.GetInfectedOrSuspicious().Any();
        }

        /// <summary>Threats found by the anti-virus engine itself (not content filtering matches), cured or not.</summary>
        public static bool ContainsAntivirusSpecificThreats(this AntivirusScannerResult result)
        {
            return result.ContainsInfectedOrSuspicious();
        }

        /// <summary>Threats found, whether the engine could cure them or not.</summary>
        public static bool CuredOrUncuredThreatsDetected(this AntivirusScannerResult result)
        {
            return result.ContainsInfectedOrSuspicious();
        }

        public static bool ContainsPasswordProtected(this AntivirusScannerResult result)
        {
            return result.ObjectProcessingInfos.Any(info => info.ContainsDetectsAsPasswordProtected());
        }

        public static bool ContainsErrors(this AntivirusScannerResult result)
        {
            return result.ObjectProcessingInfos.Any(info => info.IsErrorOccurred);
        }

        public static bool ContainsTimedOut(this AntivirusScannerResult result)
        {
            return result.ObjectProcessingInfos.Any(info => info.IsTimedOut);
        }

        public static bool ContainsErrorsOrTimeouted(this AntivirusScannerResult result)
        {
            return result.ContainsErrors() || result.ContainsTimedOut();
        }

        /// <summary>Nothing found and everything scanned: no threat, no password-protected object, no error, no timeout.</summary>
        public static bool IsClean(this AntivirusScannerResult result)
        {
            return !result.ContainsInfectedOrSuspicious()
                   && !result.ContainsPasswordProtected()
                   && !result.ContainsErrorsOrTimeouted();
        }
    }
}
