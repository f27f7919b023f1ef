/*
 * Adds keyword content filtering and attachment size filtering to the shared antivirus processing
 * of transport messages. ScanWithKeywords gathers the keywords of the applicable rules and scans
 * the message subject and stored body parts. It maps each infected keyword back to the rules that
 * list it and reports whether the scan timed out. CreateScanContext then merges rules hit by
 * content detects, keyword rules and oversized attachments into one context, and derives a single
 * filtering action from them. Keyword timeouts change the reported verdict, add an
 * attachment-filtering log entry and raise an event-log warning whose frequency is limited by the
 * InfrequentDoer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.AttachmentFiltering;
using InterceptorContext;
using Enterprise.Common.Threading;
using BusinessRules.Antivirus.Logging;
using BusinessRules.Antivirus.OnScanActions;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Keywords;
using Common.Emailing;
using Common.PerformanceCounters;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antivirus;

namespace BusinessRules.Antivirus
{
    public sealed class TransportProcessor : AntivirusProcessorBase<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext, ITransportAntivirusActionSettings2>
    {
        /// <summary>
        /// Used to drop attachments whose file names match the configured exclusion masks before
        /// size filtering looks at them.
        /// </summary>
        readonly AntivirusExclusionChecker _exclusionChecker;
        readonly IKeywordsScanner _keywordsScanner;
        readonly KeywordsScanSettings _keywordsScanSettings;
        readonly IResourceProvider _resourceProvider;
        readonly IComponentLogger _logger;
        readonly IEventLogLogger _eventLogLogger;
        /// <summary>
        /// Wraps every keyword-timeout event-log write, so repeated timeouts are limited by
        /// keywordsTimeoutLoggingInterval instead of logging once per message.
        /// </summary>
        readonly InfrequentDoer _infrequentDoer;

        public TransportProcessor(TransportAntivirusSettings antivirusSettings,
            AntivirusTransportScanningLogger scanningLogger,
            IPerformanceCounterRepositoryWithVerdicts<BusinessRulesAntivirusVerdict> performanceCounterRepository,
            IProductAntivirusScanner antivirusScanner,
            IKeywordsScanner keywordsScanner,
            KeywordsScanSettings keywordsScanSettings,
            IObjectStore objectStore,
            IResourceProvider resourceProvider,
            IComponentLogger componentLogger,
            IEventLogLogger eventLogLogger,
            ICurrentTimeProvider currentTimeProvider,
            TimeSpan keywordsTimeoutLoggingInterval)
            : base(antivirusSettings, scanningLogger, performanceCounterRepository, antivirusScanner, objectStore, resourceProvider)
        {
            _keywordsScanner = keywordsScanner;
            _keywordsScanSettings = keywordsScanSettings;
            _resourceProvider = resourceProvider;
            _logger = componentLogger;
            _eventLogLogger = eventLogLogger;
            // Built here from the interval and the injected clock, so the throttling timing comes
            // from the time provider rather than directly from the system clock.
            _infrequentDoer = new InfrequentDoer(keywordsTimeoutLoggingInterval, currentTimeProvider, false);
            _exclusionChecker = new AntivirusExclusionChecker(componentLogger);
        }

        protected override void UpdateDeletedAttachments(IAntivirusTransportMessageScanContext context)
        {
        }

        protected override IProductAntivirusScanner GetProductAntivirusScanner(AntivirusProcessorTask<IAntivirusTransportMessage> task)
        {
            // The task is not consulted; every task gets the one scanner held by the base class.
            return AntivirusScanner;
        }

        protected override OverallKeywordsScanResult ScanWithKeywords(AntivirusProcessorTask<IAntivirusTransportMessage> task)
        {
            // Only rules with at least one keyword take part; with none, the keyword scanner is
            // not called and the empty result is returned.
            var rulesWithKeywords = task.ApplicableAttachmentFilteringRules.Where(rule => rule.Keywords.List.Any()).ToArray();
            if (!rulesWithKeywords.Any())
            {
                return OverallKeywordsScanResult.Empty;
            }

            // Keywords are flattened across rules without removing duplicates, so a keyword shared
            // by two rules is passed to the scanner twice.
            var keywords = rulesWithKeywords.SelectMany(rule => rule.Keywords.List).Select(keyword => keyword.Item).ToArray();

            _logger.WriteVerbose("Scanning message " + task.Message.MessageId + " " + task.Message.Subject + " by keywords: "
                + keywords.JoinToString(", ") + ".");
            // The scanned content is the subject plus each object-stored body part, each tagged
            // with its text format by Convert.
            var keywordsScanResult = _keywordsScanner.Scan(Convert(task.Message), keywords, _keywordsScanSettings);
            var triggeredKeywordRules = new List<IAttachmentFilteringRule2>();
            var detects = new List<string>();
            var triggeredKeywords = new List<string>();
            // A rule is added once for each of its keywords that is infected; for example, a rule
            // listing "a" and "b", both infected, appears twice here. The duplicates are removed
            // later by Distinct in GetTriggeredRules.
            foreach (var keywordScanResult in keywordsScanResult.ResultsPerKeyword)
            {
                if (keywordScanResult.Verdict == KeywordsScanVerdict.Infected)
                {
                    detects.AddRange(keywordScanResult.Detects);
                    triggeredKeywords.Add(keywordScanResult.Keyword);
                    triggeredKeywordRules.AddRange(rulesWithKeywords.Where(
                        rule => rule.Keywords.List.Select(keyword => keyword.Item).Contains(keywordScanResult.Keyword)));
                }
            }

            // Timeout warnings are raised here, before the result is built, so they are issued
            // even when no keyword matched.
            WriteToEventLogIfNeeded(task.Message.Subject, keywordsScanResult);

            // The header flag is set if any triggered rule asks for it. The timed-out flag covers
            // both a whole-scan timeout and a timeout on any single keyword.
            return new OverallKeywordsScanResult(
                triggeredKeywordRules.Any(rule => rule.AddSpamConfidenceLevelHeader),
                detects.Distinct().ToArray(),
                triggeredKeywordRules.ToArray(),
                triggeredKeywords.Distinct().ToArray(),
                keywordsScanResult.IsTimeout || keywordsScanResult.ResultsPerKeyword.Any(
                    result => result.Verdict == KeywordsScanVerdict.Timeout));
        }

        protected override IAntivirusTransportMessageScanContext CreateScanContext(
            AntivirusProcessorTask<IAntivirusTransportMessage> task,
            AntivirusScanContextParameters<IAntivirusTransportMessage> parameters)
        {
            // Order matters: SetAttachmentFilteringAction reads the TriggeredRules that the size
            // filtering extends and the TriggeredKeywords that FillContentFilteringByKeywords
            // copies in, so it has to run last.
            var context = new AntivirusTransportMessageScanContext(parameters, task, GetTriggeredRules(parameters, task));
            FillAttachmentsMoreThanUserSpecifiedSize(context, task);
            FillContentFilteringByKeywords(context, parameters);
            SetAttachmentFilteringAction(context);
            return context;
        }

        protected override string GetAntivirusVerdictString(IAntivirusTransportMessageScanContext context)
        {
            var verdict = context.AntivirusVerdict;
            // A Skipped verdict caused by a keyword timeout is reported as Clean when some
            // attachment filter rule still triggered, and as Skipped otherwise; the base
            // formatting is bypassed in both cases.
            if (verdict == BusinessRulesAntivirusVerdict.Skipped && context.IsTimedOutByKeywords)
            {
                var attachmentFilterRuleNames = context.GetTriggeredAttachmentFiltersRuleNames();
                if (attachmentFilterRuleNames.Any())
                {
                    verdict = BusinessRulesAntivirusVerdict.Clean;
                }

                return verdict.ToString();
            }

            return base.GetAntivirusVerdictString(context);
        }

        protected override void LogMessageProcessingResult(IAntivirusTransportMessageScanContext context, AntivirusProcessorTask<IAntivirusTransportMessage> task)
        {
            base.LogMessageProcessingResult(context, task);

            // The second, attachment-filtering log entry is written only for tasks with attachment
            // filtering enabled.
            if (!task.IsAttachmentFilteringEnabled)
            {
                return;
            }

            var attachmentFilterRuleNames = context.GetTriggeredAttachmentFiltersRuleNames();
            var antivirusVerdict = BusinessRulesAntivirusVerdict.Clean;
            if (context.IsTimedOutByKeywords)
            {
                antivirusVerdict = BusinessRulesAntivirusVerdict.Skipped;
            }

            // The verdict column holds the triggered rule names joined by commas, or Clean, or
            // Skipped if keywords timed out and no rule triggered.
            ScanningLogger.WriteMessageProcessed(context, ScanSettings.UpdateStatus.IssueDate, attachmentFilterRuleNames.Any()
                ? attachmentFilterRuleNames.JoinToString(",") : antivirusVerdict.ToString(), "AttachmentFiltering", "", null);
        }

        private static IAttachmentFilteringRule2[] GetTriggeredRules(
            AntivirusScanContextParameters<IAntivirusTransportMessage> parameters,
            AntivirusProcessorTask<IAntivirusTransportMessage> task)
        {
            // Collects the rule ids reported by per-rule content-filtering detects across every
            // scanned object.
            var triggeredRulesIds = parameters.ScanResult.ObjectProcessingInfos.SelectMany(objectProcessingInfo =>
                objectProcessingInfo.ContentFilteringPerRuleDetects.Select(ruleDetect => ruleDetect.RuleId)).ToArray();
            // Adds the rules triggered by keywords to those content rules; Distinct removes rules
            // found by both paths or listed more than once.
            return
                task.ApplicableAttachmentFilteringRules
                    .Where(rule => triggeredRulesIds.Contains(rule.RuleId))
                    .Concat(parameters.OverallKeywordsScanResult.TriggeredRules)
                    .Distinct().ToArray();
        }

        private void FillAttachmentsMoreThanUserSpecifiedSize(IAntivirusTransportMessageScanContext context, AntivirusProcessorTask<IAntivirusTransportMessage> task)
        {
            // Only rules with size filtering enabled are considered; without any, the context is
            // left untouched.
            var rulesWithSizeFiltering = task.ApplicableAttachmentFilteringRules.Where(
                rule => rule.BySize.IsFilteringBySizeEnabled)
                .ToList();

            if (!rulesWithSizeFiltering.Any())
            {
                return;
            }

            var attachmentsForDelete = new List<string>();
            var attachmentsMoreThanUserSpecifiedSize = new List<string>();
            var allTriggeredRules = new List<IAttachmentFilteringRule2>();
            // Attachments that match the exclusion file masks are skipped by every size rule.
            foreach (var attachment in context.Message.Attachments.Where(attachment => !_exclusionChecker.IsItemExcluded(attachment.FileName, ScanSettings.FileMasksToExclude)))
            {
                // The comparison is strict: with a maximum of 1048576 bytes, an attachment of
                // exactly 1048576 bytes passes and one of 1048577 bytes triggers the rule.
                var attachmentFilteringRules = rulesWithSizeFiltering.Where(
                    rule => rule.BySize.MaximumSizeInBytes < attachment.FileSizeInBytes).ToList();

                if (!attachmentFilteringRules.Any())
                {
                    continue;
                }

                // Per-rule exclusions reported by the scan for the root object with this file name
                // cancel those rules for this attachment only.
                var excludedRulesIds = FindExclusionRulesIdsByAttachment(context, attachment.FileName);
                var allowedRules = attachmentFilteringRules
                    .Where(rule => !excludedRulesIds.Contains(rule.RuleId))
                    .ToList();

                if (!allowedRules.Any())
                {
                    continue;
                }

                allTriggeredRules.AddRange(allowedRules);
                attachmentsMoreThanUserSpecifiedSize.Add(attachment.FileName);

                // One allowed rule with the Delete action is enough to mark the attachment for
                // deletion, even if the other rules only quarantine.
                if (allowedRules.Any(rule => rule.FilteringAction == AttachmentFilteringAction.Delete))
                {
                    attachmentsForDelete.Add(attachment.FileName);
                }
            }

            // The new names are appended to what the context already holds rather than replacing
            // it.
            context.AttachmentsMoreThanUserSpecifiedSize =
                context.AttachmentsMoreThanUserSpecifiedSize.Concat(attachmentsMoreThanUserSpecifiedSize).ToArray();
            context.AttachmentsToDelete = context.AttachmentsToDelete.Concat(attachmentsForDelete).ToArray();
            // Distinct keeps a rule triggered by several attachments, or already present from
            // content or keyword detects, from being listed twice.
            context.TriggeredRules = context.TriggeredRules.Concat(allTriggeredRules).Distinct().ToArray();
        }

        private void FillContentFilteringByKeywords(AntivirusTransportMessageScanContext context, AntivirusScanContextParameters<IAntivirusTransportMessage> parameters)
        {
            // Copies the keyword scan outcome onto the context, where the verdict string, logging
            // and action selection read it.
            context.AddSpamConfidenceLevelHeader = parameters.OverallKeywordsScanResult.AddSpamConfidenceLevelHeader;
            context.KeywordDetects = parameters.OverallKeywordsScanResult.KeywordDetects;
            context.TriggeredKeywords = parameters.OverallKeywordsScanResult.TriggeredKeywords;
            context.IsTimedOutByKeywords = parameters.OverallKeywordsScanResult.IsTimedOut;
        }

        private MessageToScan Convert(IAntivirusTransportMessage message)
        {
            return new MessageToScan(
                message.Subject,
                message.ObjectStoredMailBodies.Select(Convert).ToArray());
        }

        /// <summary>
        /// Pairs the stored body id with its text format so the keyword scanner can read the stored
        /// body.
        /// </summary>
        private BodyPart Convert(InterceptorContext.MessageProperties.BodyPart bodyPartFromInterceptor)
        {
            return new BodyPart(
                bodyPartFromInterceptor.ObjectStoredMailBodyId,
                ConvertToEmailTextFormat(bodyPartFromInterceptor.BodyPartType));
        }

        private EmailTextFormat ConvertToEmailTextFormat(InterceptorContext.MessageProperties.BodyPartType bodyPartType)
        {
            _logger.WriteVerbose(string.Format("Message body part type: {0}", bodyPartType));
            // Unrecognized body part types are logged and scanned as plain text instead of failing
            // the scan.
            switch (bodyPartType)
            {
                case InterceptorContext.MessageProperties.BodyPartType.PlainText:
                    return EmailTextFormat.PlainText;
                case InterceptorContext.MessageProperties.BodyPartType.Rtf:
                    return EmailTextFormat.Rtf;
                case InterceptorContext.MessageProperties.BodyPartType.Html:
                    return EmailTextFormat.Html;
                default:
                    _logger.WriteInformation(string.Format("Unexpected body part type {0}, process as plain text", bodyPartType));
                    return EmailTextFormat.PlainText;
            }
        }

        private void WriteToEventLogIfNeeded(string messageSubject, KeywordsScanResult keywordsScanResult)
        {
            // Uses the same timeout test as the timed-out flag in ScanWithKeywords.
            if (keywordsScanResult.IsTimeout || keywordsScanResult.ResultsPerKeyword.Any(result => result.Verdict == KeywordsScanVerdict.Timeout))
            {
                var timeoutKeywords = keywordsScanResult.ResultsPerKeyword.Where(result => result.Verdict == KeywordsScanVerdict.Timeout).ToArray();
                // When specific keywords timed out, the notification lists them one per line; when
                // only the whole scan timed out, a message-level notification is used.
                var timeoutDescription = timeoutKeywords.Any()
                    ? _resourceProvider.GetString_Keywords_TimeoutNotification(
                        messageSubject, timeoutKeywords.Select(keyword => keyword.Keyword).JoinToString(Environment.NewLine))
                    : _resourceProvider.GetString_Keywords_MessageTimeoutNotification(messageSubject);
                // The text is built for every timeout, but the write goes through the
                // InfrequentDoer, so most timeouts within an interval produce no event-log entry.
                _infrequentDoer.InfrequentDo(
                    () => _eventLogLogger.Write(timeoutDescription, EventSeverity.Warning, "AttachmentFiltering", 1001));
            }
        }

        private static List<IAttachmentFilteringRule2> GetTriggeredKeywordRules(
            string[] triggeredKeywords,
            IEnumerable<IAttachmentFilteringRule2> keywordsRules)
        {
            // A rule is kept if any of its keywords appears among the triggered keywords.
            return keywordsRules
                .Where(rule => rule
                    .Keywords
                    .List
                    .Select(keyword => keyword.Item)
                    .Intersect(triggeredKeywords).Any())
                .ToList();
        }

        private static void SetAttachmentFilteringAction(IAntivirusTransportMessageScanContext context)
        {
            // Only triggered rules that list keywords are checked, so size-only rules never count
            // as keyword-triggered here.
            var triggeredKeywordRules = GetTriggeredKeywordRules(
                context.TriggeredKeywords,
                context.TriggeredRules.Where(rule => rule.Keywords.List.Any()));

            // Quarantine wins if any triggered rule quarantines or any keyword-triggered rule
            // deletes; otherwise Delete if any triggered rule deletes; otherwise Skip. For
            // example, a size rule set to Delete alone gives Delete, but adding a keyword rule set
            // to Delete gives Quarantine.
            context.AttachmentFilteringAction = context.TriggeredRules.Any(rule => rule.FilteringAction == AttachmentFilteringAction.Quarantine)
                || triggeredKeywordRules.Any(rule => rule.FilteringAction == AttachmentFilteringAction.Delete)
                ? AttachmentFilteringAction.Quarantine
                : (context.TriggeredRules.Any(rule => rule.FilteringAction == AttachmentFilteringAction.Delete)
                      ? AttachmentFilteringAction.Delete
                      : AttachmentFilteringAction.Skip);
        }

        private static IReadOnlyCollection<Guid> FindExclusionRulesIdsByAttachment(
            IAntivirusTransportMessageScanContext context,
            string attachmentName)
        {
            // Only objects whose name matches the attachment are searched; their per-rule
            // exclusions give the rule ids to ignore.
            return context.ScanResult.ObjectProcessingInfos.Where(info => IsObjectWithName(info, attachmentName))
                .SelectMany(info => info.ContentFilteringPerRuleExclusions.Select(exclusions => exclusions.RuleId))
                .ToArray();
        }

        internal static bool IsObjectWithName(ObjectProcessingInfo info, string name)
        {
            // Requires a root object name, so nested objects inside an archive never match, and
            // compares the attachment name without regard to case.
            return RenviliaAntivirusEngineObjectNameHelpers.IsRootObjectName(info.ObjectName) &&
                info.GetAttachmentName().EqualsIgnoreCase(name);
        }
    }
}
