/*
 * Runs the antivirus stage for one message task: Handle opens the stored content, scans it into a
 * fresh copy through the nested performance-counter scanner, runs the subclass keyword scan, and
 * merges both results into a single verdict. Scanner records are reduced to a verdict by fixed
 * priority, turned into per-object descriptions for notifications, and mapped to a Kashell status
 * for the task result. Subclasses supply the concrete scanner, the scan context, keyword scanning
 * and deleted-attachment handling, and may override naming, content-update detection and logging.
 * When the scanner reports changed content, the copy's bytes replace the original's and the
 * message is flagged for update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Kashell;
using Enterprise.Common.Localizing;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using BusinessRules.Antivirus.AttachmentFiltering;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;
using Common;
using Common.PerformanceCounters;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Configuration.SecurityForExchange.Ksn;
using Enterprise.Configuration.Subsets.Antivirus;
using Enterprise.Configuration.Subsets.Ksn;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Scanning.Antispam;
using Common.Ksn;
using Enterprise.Configuration.Subsets;
using Enterprise.Configuration.Subsets.Miscellaneous;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.Licensing;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// Generic over the message type, its scan context and the action-settings type, so one
    /// pipeline serves several message kinds with subclass-specific contexts.
    /// </summary>
    public abstract class AntivirusProcessorBase<TMessage, TScanContext, TAntivirusActionSettings>: IHandler<AntivirusProcessorTask<TMessage>>
        where TMessage : class, InterceptorContext.IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
        where TAntivirusActionSettings : IAntivirusActionSettings
    {
        /// <summary>
        /// Calls when message scanned by antivirus.
        /// </summary>
        public event Action<TScanContext> MessageScannedByAntivirus = Actions.DoNothing;

        /// <summary>
        /// The same settings object is handed to the nested scanner in the constructor, so both
        /// read one instance and see later changes to its properties.
        /// </summary>
        protected AntivirusSettings<TAntivirusActionSettings> ScanSettings { get; private set; }

        protected IScanningLogger<TMessage, AntivirusScannerResult, TScanContext> ScanningLogger { get; private set; }

        /// <summary>
        /// Product antivirus scanner instance.
        /// </summary>
        protected IProductAntivirusScanner AntivirusScanner { get; private set; }

        private readonly IObjectStore _objectStore;
        private readonly IResourceProvider _resourceProvider;
        /// <summary>
        /// Wraps each scan so that every verdict, failures included, increments its own performance
        /// counter.
        /// </summary>
        private readonly PerformanceCountersEnabledScanner _scanner;

        protected AntivirusProcessorBase(AntivirusSettings<TAntivirusActionSettings> scanSettings, IScanningLogger<TMessage, AntivirusScannerResult, TScanContext> scanningLogger, IPerformanceCounterRepositoryWithVerdicts<BusinessRulesAntivirusVerdict> performanceCounterRepository, IProductAntivirusScanner antivirusScanner, IObjectStore objectStore, IResourceProvider resourceProvider)
        {
            ScanSettings = scanSettings;
            ScanningLogger = scanningLogger;
            _objectStore = objectStore;
            _resourceProvider = resourceProvider;
            AntivirusScanner = antivirusScanner;
            // Built after ScanSettings is assigned, because it receives that property's current
            // value.
            _scanner = new PerformanceCountersEnabledScanner(performanceCounterRepository, ScanSettings);
        }

        /// <summary>
        /// Returns true for every task, so this handler never declines one.
        /// </summary>
        public bool CanHandle(AntivirusProcessorTask<TMessage> task)
        {
            return true;
        }

        public void Handle(AntivirusProcessorTask<TMessage> task)
        {
            // Both store objects are disposed when Handle leaves, on an exception too; the
            // original is rewritten only further down, after both scans and the event.
            using (var originalContent = _objectStore.OpenObject(task.ContentId))
            using (var modifiedCopy = _objectStore.CreateObject())
            {
                // Times the antivirus scan and the keyword scan together; the elapsed time is
                // stored in the scan context.
                var stopwatch = Stopwatch.StartNew();

                // The scanner writes any cleaned or trimmed content into the new modified copy,
                // never straight into the original.
                var scanResult = _scanner.ScanWithPerformanceCounters(GetProductAntivirusScanner(task), task.ContentId, ResolveObjectName(task.Message, String.Empty), modifiedCopy.Id, task.ApplicableAttachmentFilteringRules, task.IsAntivirusScanningEnabled);
                // Runs after the antivirus scan; CalculateVerdict uses its result to decide
                // whether a None verdict becomes Timeout, and the context stores the result as
                // well.
                var overallKeywordsScanResult = ScanWithKeywords(task);

                stopwatch.Stop();

                // The verdict stored here is the combined one, while the raw scanner records stay
                // in ScanResult; threat names are joined with the localized separator.
                var context = CreateScanContext(
                    task,
                    new AntivirusScanContextParameters<TMessage>(
                        task.Message,
                        scanResult.ScannerResult,
                        CalculateVerdict(scanResult.Verdict, overallKeywordsScanResult),
                        scanResult.ScannerResult.GetThreatNames(_resourceProvider.GetString_Antivirus_ThreatsSeparator()),
                        modifiedCopy,
                        originalContent,
                        stopwatch.Elapsed,
                        scanResult.ScannerResult.ContainsKsnDetect(),
                        ScanSettings.UpdateStatus.IssueDate,
                        overallKeywordsScanResult)
                    );

                // Must run before the event so that subscribers find the per-object descriptions
                // in context.Objects.
                FillDetectedByAntivirusObjectsForNotifier(context);

                // Raised before the original is overwritten, so subscribers still see the original
                // and the modified copy as separate objects.
                MessageScannedByAntivirus(context);

                // Decided by the overridable IsContentUpdated, which by default asks the scanner
                // result whether content changed.
                var overwriteOriginalContent = IsContentUpdated(context);
                if (overwriteOriginalContent)
                    OverwriteOriginalContent(originalContent, modifiedCopy);

                // Set in both cases, so the message tells later stages whether its content was
                // replaced.
                context.Message.UpdateContent = overwriteOriginalContent;

                // Called only after the original content has its final bytes.
                UpdateDeletedAttachments(context);
                LogMessageProcessingResult(context, task);

                // Reports the filter action and verdict name chosen by the context, plus the
                // Kashell status mapped from the combined verdict.
                task.SetResult(context.FilterAction, GetScanObjectStatus(context.AntivirusVerdict), context.VerdictName);
            }
        }

        protected abstract void UpdateDeletedAttachments(TScanContext context);

        protected abstract IProductAntivirusScanner GetProductAntivirusScanner(AntivirusProcessorTask<TMessage> task);

        protected abstract TScanContext CreateScanContext(AntivirusProcessorTask<TMessage> task, AntivirusScanContextParameters<TMessage> parameters);

        protected abstract OverallKeywordsScanResult ScanWithKeywords(AntivirusProcessorTask<TMessage> task);

        /// <summary>
        /// The default returns the name unchanged; Handle passes an empty name for the whole
        /// message, and descriptions pass each record's own object name.
        /// </summary>
        protected virtual string ResolveObjectName(TMessage message, string objectName)
        {
            return objectName;
        }

        protected virtual bool IsContentUpdated(TScanContext context)
        {
            return context.ScanResult.IsContentUpdated();
        }

        protected virtual string GetAntivirusVerdictString(TScanContext context)
        {
            return context.AntivirusVerdict.ToString();
        }

        protected virtual void LogMessageProcessingResult(TScanContext context, AntivirusProcessorTask<TMessage> task)
        {
            const string processingArea = "Antivirus";

            // Nothing is logged when antivirus scanning is disabled, or when the verdict is
            // Infected but no record lists a threat.
            if (task.IsAntivirusScanningEnabled && ShouldLogAntivirusOrCleanVerdict(context))
            {
                ScanningLogger.WriteMessageProcessed(context, ScanSettings.UpdateStatus.IssueDate, GetAntivirusVerdictString(context), processingArea, String.Empty, null);
            }
        }

        /// <summary>
        /// A verdict other than None from the scanner always wins. With None, a keyword hit keeps
        /// None, and only a timed-out keyword scan with no triggered rules yields Timeout: None
        /// with zero triggered rules and IsTimedOut true gives Timeout, while None with one
        /// triggered rule stays None.
        /// </summary>
        private BusinessRulesAntivirusVerdict CalculateVerdict(BusinessRulesAntivirusVerdict antivirusVerdict, OverallKeywordsScanResult overallKeywordsScanResult)
        {
            if (antivirusVerdict != BusinessRulesAntivirusVerdict.None)
                return antivirusVerdict;

            if (overallKeywordsScanResult.TriggeredRules.Any())
                return antivirusVerdict;

            return overallKeywordsScanResult.IsTimedOut ? BusinessRulesAntivirusVerdict.Timeout : antivirusVerdict;
        }

        /// <summary>
        /// Builds one description per resolved object name: records with threats become Infected if
        /// any threat is not suspicious, otherwise Suspected, and password-protected records become
        /// Protected.
        /// </summary>
        private void FillDetectedByAntivirusObjectsForNotifier(TScanContext context)
        {
            //Infected objects
            var infectedInfos = context.ScanResult.ObjectProcessingInfos.Where(info => info.Threats.Any());
            foreach (var processingInfo in infectedInfos)
            {
                var description = CreateScannedObjectDescription(context, processingInfo);

                // Only the first threat name is kept, even when a record lists several.
                description.ThreatName = processingInfo.Threats.First().ThreatName;
                description.ObjectType = processingInfo.Threats.Any(threat => !threat.IsSuspicious) ? ScannedObjectType.Infected : ScannedObjectType.Suspected;
                description.Action = GetScannedObjectAction(processingInfo);
            }

            //Password protected objects
            var protectedInfos = context.ScanResult.ObjectProcessingInfos.Where(info => info.ContainsDetectsAsPasswordProtected());
            // A record that is both infected and protected also reaches this loop and shares its
            // description, so ObjectType and Action are overwritten here while ThreatName from the
            // first loop stays.
            foreach (var processingInfo in protectedInfos)
            {
                var description = CreateScannedObjectDescription(context, processingInfo);

                description.ObjectType = ScannedObjectType.Protected;
                description.Action = GetScannedObjectAction(processingInfo);
            }
        }

        private static ScannedObjectAction GetScannedObjectAction(ObjectProcessingInfo processingInfo)
        {
            // Deletion is checked before disinfection, so a record marked as both reports Deleted.
            if (processingInfo.IsDeleted)
                return ScannedObjectAction.Deleted;

            if (processingInfo.IsDisinfected())
                return ScannedObjectAction.Cleaned;

            return ScannedObjectAction.None;
        }

        /// <summary>
        /// Checks the records in fixed priority: any error, then any timeout, then Infected,
        /// Detected, Suspicious, Protected, and otherwise None. For example, one timed-out record
        /// and one failed record give Error, and a record whose only threat is suspicious gives
        /// Suspicious.
        /// </summary>
        private static BusinessRulesAntivirusVerdict MapToBusinessRulesAntivirusVerdict(AntivirusScannerResult scannerResult, AntivirusSettings<TAntivirusActionSettings> settings)
        {
            // Materialized once because the checks below enumerate the records several times.
            var objectProcessingRecords = scannerResult.ObjectProcessingInfos.ToList();

            if (objectProcessingRecords.Any(info => info.IsErrorOccurred))
                return BusinessRulesAntivirusVerdict.Error;

            if (objectProcessingRecords.Any(info => info.IsTimedOut))
                return BusinessRulesAntivirusVerdict.Timeout;

            //Deleted and Cured objects without errors - files should be removed
            if (scannerResult.HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected())
            {
                // When the infected action is Ignore, a fully cured result is not reported as
                // Infected and falls through to the threat checks below.
                if (settings.ActionSettings.Infected != AntivirusAction.Ignore)
                    return BusinessRulesAntivirusVerdict.Infected;
            }

            //Record - threat detection
            if (objectProcessingRecords.Any(info => info.Threats.Any(threat => !threat.IsSuspicious)))
            {
                return BusinessRulesAntivirusVerdict.Detected;
            }

            if (objectProcessingRecords.Any(info => info.Threats.Any(threat => threat.IsSuspicious)))
            {
                return BusinessRulesAntivirusVerdict.Suspicious;
            }

            //Protected objects
            if (objectProcessingRecords.Any(info => info.ContainsDetectsAsPasswordProtected()))
                return BusinessRulesAntivirusVerdict.Protected;

            return BusinessRulesAntivirusVerdict.None;
        }

        /// <summary>
        /// Find-or-add by name, so records resolving to the same name share one description in
        /// context.Objects; the names are compared with ordinal string equality.
        /// </summary>
        private ScannedObjectDescription CreateScannedObjectDescription(TScanContext context, ObjectProcessingInfo processingInfo)
        {
            var objectName = ResolveObjectName(context.Message, processingInfo.ObjectName);
            var description = context.Objects.FirstOrDefault(item => item.ObjectName == objectName);
            if (description == null)
            {
                description = new ScannedObjectDescription(objectName);
                context.Objects.Add(description);
            }

            return description;
        }

        /// <summary>
        /// Every verdict that CalculateVerdict or MapToBusinessRulesAntivirusVerdict can return has
        /// a case; any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private static KashellResult GetScanObjectStatus(BusinessRulesAntivirusVerdict businessRulesAntivirusVerdict)
        {
            switch (businessRulesAntivirusVerdict)
            {
                case BusinessRulesAntivirusVerdict.None:
                    return KashellResult.SUCCESS;
                case BusinessRulesAntivirusVerdict.Detected:
                    return KashellResult.OBJECT_FAILED;
                case BusinessRulesAntivirusVerdict.Protected:
                    return KashellResult.OBJECT_ENCRYPTED;
                case BusinessRulesAntivirusVerdict.Timeout:
                    return KashellResult.ERR_SCAN_TIMEOUT;
                case BusinessRulesAntivirusVerdict.Infected:
                    return KashellResult.OBJECT_INFECTED;
                case BusinessRulesAntivirusVerdict.Suspicious:
                    return KashellResult.OBJECT_SUSPICIOUS;
                case BusinessRulesAntivirusVerdict.Error:
                    return KashellResult.ERR_UNKNOWN;
                default:
                    throw new ArgumentOutOfRangeException("businessRulesAntivirusVerdict");
            }
        }

        private static bool ShouldLogAntivirusOrCleanVerdict(TScanContext context)
        {
            return context.ScanResult.ObjectProcessingInfos.Any(info => info.Threats.Any()) ||
                   context.AntivirusVerdict != BusinessRulesAntivirusVerdict.Infected;
        }

        private static void OverwriteOriginalContent(IStoreObject storeObject, IStoreObject modifiedCopy)
        {
            // carry data from modified copy to original
            storeObject.Stream.SetStreamToProcessingSuitableState();
            // Truncating before the copy keeps bytes past the end of a shorter modified copy from
            // surviving in the original.
            storeObject.Stream.SetLength(0);

            modifiedCopy.Stream.SetStreamToProcessingSuitableState();
            modifiedCopy.Stream.CarryAll(storeObject.Stream);
        }

        /// <summary>
        /// Turns one scanner call into a result paired with a verdict, building the scan parameters
        /// from the settings it shares with the outer processor.
        /// </summary>
        private sealed class PerformanceCountersEnabledScanner
        {
            /// <summary>
            /// Ignore still maps to CleanOrDelete, so the scan is configured the same way as for
            /// Disinfect; an action absent from this map makes the lookup in
            /// CreateScanningParameters throw KeyNotFoundException.
            /// </summary>
            private readonly IDictionary<AntivirusAction, CleaningMode> _actionToCleaningModeMap = new Dictionary<AntivirusAction, CleaningMode>
                {
                    {AntivirusAction.Disinfect, CleaningMode.CleanOrDelete},
                    {AntivirusAction.Delete, CleaningMode.Delete},
                    {AntivirusAction.Ignore, CleaningMode.CleanOrDelete}
                };

            public PerformanceCountersEnabledScanner(IPerformanceCounterRepositoryWithVerdicts<BusinessRulesAntivirusVerdict> performanceCounterRepository, AntivirusSettings<TAntivirusActionSettings> antivirusSettings)
            {
                _performanceCounterRepository = performanceCounterRepository;
                _antivirusSettings = antivirusSettings;
            }

            private readonly IPerformanceCounterRepositoryWithVerdicts<BusinessRulesAntivirusVerdict> _performanceCounterRepository;
            private readonly AntivirusSettings<TAntivirusActionSettings> _antivirusSettings;

            /// <summary>
            /// Returns antivirus scan result and security rule triggered event.
            /// </summary>
            /// <param name="scanner">Scanner instance</param>
            /// <param name="objectId">Object to scan unique Id</param>
            /// <param name="objectName">Name of object to scan (for logging)</param>
            /// <param name="modifiedCopy">Modified object unique Id</param>
            /// <param name="isAntivirusScanningEnabled">True if action for infected object is not DontScan</param>
            /// <param name="attachmentFilteringRules">Antivirus scanning filtering rules to apply</param>
            /// <returns>Scan result with calculated verdict</returns>
            public ScanResultWithVerdict ScanWithPerformanceCounters(IProductAntivirusScanner scanner, Guid objectId, string objectName, Guid modifiedCopy, IAttachmentFilteringRule2[] attachmentFilteringRules, bool isAntivirusScanningEnabled)
            {
                // Any non-critical failure becomes an Error verdict with an error record for the
                // object (so the error action applies) and still increments the Error counter.
                // Critical exceptions are rethrown.
                try
                {
                    var objDescriptor = ScanObjectDescriptor.CreateMavObjectDescriptor(objectId, objectName);

                    var filteringRules = AttachmentFilteringRulesConverter.Convert(attachmentFilteringRules);

                    var scanningParameters = CreateScanningParameters(isAntivirusScanningEnabled);
                    var contentFilteringParameters = new ContentFilteringParameters
                    {
                        PerRuleParameters = filteringRules
                    };

                    var scanResult = scanner.Scan(scanningParameters, contentFilteringParameters, objDescriptor, modifiedCopy);

                    var verdict = MapToBusinessRulesAntivirusVerdict(scanResult, _antivirusSettings);

                    // Reached only when the scan and the verdict mapping succeed; if either
                    // throws, the catch increments the Error counter instead.
                    _performanceCounterRepository[verdict].Increment();

                    return new ScanResultWithVerdict(scanResult, verdict);
                }
                catch (Exception ex)
                {
                    if (!ex.IsCriticalException())
                    {
                        _performanceCounterRepository[BusinessRulesAntivirusVerdict.Error].Increment();

                        return new ScanResultWithVerdict(new AntivirusScannerResult(new[] { new ObjectProcessingInfo(objectName) { IsErrorOccurred = true } }), BusinessRulesAntivirusVerdict.Error);
                    }

                    throw;
                }
            }

            private AntivirusScanningParameters CreateScanningParameters(bool isAntivirusScanningEnabled)
            {
                var timeout = _antivirusSettings.PerformanceSettings.Timeout;
                // With scanning disabled, the infected action is forced to Disinfect, so the
                // scanner still runs with CleanOrDelete, and no file masks are excluded.
                var action = isAntivirusScanningEnabled ? _antivirusSettings.ActionSettings.Infected : AntivirusAction.Disinfect;
                // UDS use is decided by UdsEnabledChecker from whether any KSN cloud type is
                // configured, plus the common and licensing settings.
                var isUdsEnabled = UdsEnabledChecker.UseUds(
                    _antivirusSettings.KsnCloudSettingsSubset.KsnCloudType != KsnCloudDisposition.None,
                    _antivirusSettings.CommonSettings,
                    _antivirusSettings.LicensingStatus);

                var fileMasksToExclude = isAntivirusScanningEnabled ? _antivirusSettings.FileMasksToExclude : new string[]{};

                return new AntivirusScanningParameters(
                    cleaningMode: _actionToCleaningModeMap[action],
                    excludeArchivedObjects: _antivirusSettings.ExclusionSettings.ExcludeArchives,
                    timeout: timeout,
                    udsTimeout: TimeSpan.FromSeconds(_antivirusSettings.CommonSettings.CloudTimeout),
                    useMaximumDepth: _antivirusSettings.ExclusionSettings.UseMaximumDepth,
                    maximumDepth: _antivirusSettings.ExclusionSettings.MaximumDepth,
                    udsEnabled: isUdsEnabled,
                    fileMasksToExclude: fileMasksToExclude
                    );
            }
        }
    }
}
