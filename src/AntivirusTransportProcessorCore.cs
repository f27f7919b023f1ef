/*
 * Decides the filtering result for one transport message. Signature-based and common filters run
 * first, and if any of them handles the message nothing else happens. Otherwise switch filters
 * report whether antivirus and attachment filtering are off. Antivirus preprocess filters may skip
 * the virus scan, and the applicable attachment-filtering rules are collected. The first processor
 * that accepts the resulting task produces the scan result. Bulk message filtering runs only when
 * that result is Default and no bulk transport filter handled the message. A non-default bulk
 * result replaces the scan result.
 */
using Common.PerformanceCounters;
using Configuration.SecurityForExchange.AttachmentFiltering;
using InterceptorContext;
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessRules.Antivirus.AttachmentFiltering;
using BusinessRules.Antivirus.BulkMessagesFiltering;
using BusinessRules.Antivirus.PreprocessFilters;
using BusinessRules.Scanning;
using Common.Emailing;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.Utilities;
using Enterprise.Resources.Strings;

namespace BusinessRules.Antivirus
{
    public sealed class AntivirusTransportProcessorCore : MessageProcessor<IAntivirusTransportMessage>
    {
        /// <summary>
        /// Unlike the other filters, this one is checked and handled against the whole message
        /// context, not just the message.
        /// </summary>
        private readonly HeaderWithSignatureBasedFilter<IAntivirusTransportMessage> _signatureBasedFilter;
        private readonly IAntivirusTransportPreprocessFilter _antivirusSwitchBasedFilter;
        private readonly IAntivirusTransportPreprocessFilter _attachmentFilteringSwitchBasedFilter;
        /// <summary>
        /// Each filter collection is tried in order, and the first filter that can handle the
        /// message stops the rest; an empty collection handles nothing.
        /// </summary>
        private readonly IEnumerable<IAntivirusTransportPreprocessFilter> _commonFilters;
        private readonly IEnumerable<IAntivirusTransportPreprocessFilter> _antivirusFilters;
        private readonly IEnumerable<IAntivirusTransportPreprocessFilter> _bulkMessagesFilteringTransportFilters;
        /// <summary>
        /// Only the first processor whose CanHandle accepts the task runs; First throws if none
        /// accepts it.
        /// </summary>
        private readonly IEnumerable<IHandler<AntivirusProcessorTask<IAntivirusTransportMessage>>> _processors;
        private readonly BulkMessagesFilteringProcessor _bulkMessagesFilteringProcessor;
        private readonly IResourceProvider _resourceProvider;
        private readonly IFormatProvider _formatProvider;
        private readonly AttachmentFilteringApplicableRulesProvider _attachmentFilteringApplicableRulesProvider;
        /// <summary>
        /// Name of the status header added when attachment filtering is on but no applicable rules
        /// were found.
        /// </summary>
        private readonly string _attachmentFilteringInterceptorStatusHeaderName;

        public AntivirusTransportProcessorCore(
            HeaderWithSignatureBasedFilter<IAntivirusTransportMessage> signatureBasedFilter,
            IAntivirusTransportPreprocessFilter antivirusSwitchBasedFilter,
            IAntivirusTransportPreprocessFilter attachmentFilteringSwitchBasedFilter,
            IEnumerable<IAntivirusTransportPreprocessFilter> commonFilters,
            IEnumerable<IAntivirusTransportPreprocessFilter> antivirusFilters,
            IEnumerable<IAntivirusTransportPreprocessFilter> bulkMessagesFilteringTransportFilters,
            IEnumerable<IHandler<AntivirusProcessorTask<IAntivirusTransportMessage>>> processors,
            BulkMessagesFilteringProcessor bulkMessagesFilteringProcessor,
            IDeadlockWatcher deadlockWatcher,
            IComponentLogger logger,
            IReactiveEventPublisher<MessageProcessorEvents> reactiveEventPublisher,
            FilterActionReactiveLogger filterActionReactiveLogger,
            IResourceProvider resourceProvider,
            IFormatProvider formatProvider,
            IPerformanceCounterRepository counterRepository,
            AttachmentFilteringApplicableRulesProvider attachmentFilteringApplicableRulesProvider,
            string attachmentFilteringInterceptorStatusHeaderName)
            : base(logger, reactiveEventPublisher, filterActionReactiveLogger, deadlockWatcher, counterRepository)
        {
            _signatureBasedFilter = signatureBasedFilter;
            _antivirusSwitchBasedFilter = antivirusSwitchBasedFilter;
            _attachmentFilteringSwitchBasedFilter = attachmentFilteringSwitchBasedFilter;
            _commonFilters = commonFilters;
            _antivirusFilters = antivirusFilters;
            _bulkMessagesFilteringTransportFilters = bulkMessagesFilteringTransportFilters;
            _processors = processors;
            _bulkMessagesFilteringProcessor = bulkMessagesFilteringProcessor;
            _resourceProvider = resourceProvider;
            _formatProvider = formatProvider;
            _attachmentFilteringApplicableRulesProvider = attachmentFilteringApplicableRulesProvider;
            _attachmentFilteringInterceptorStatusHeaderName = attachmentFilteringInterceptorStatusHeaderName;
        }

        protected override ProcessResult ProcessImplementation(MessageContext<IAntivirusTransportMessage> context)
        {
            // A true result means some filter has already handled the message, so neither scanning
            // nor bulk filtering takes place.
            if (TryCommonFilters(context))
            {
                return ProcessResult.Default;
            }

            var antivirusAndAttachmentFilteringScanResult = ProcessAntivirusAndAttachmentFilteringScan(context);

            var currentFilterResultIsDefault = antivirusAndAttachmentFilteringScanResult.Action == FilterAction.Default;

            // Because && short-circuits, bulk transport filters are only tried, and possibly
            // handle the message, when the scan result is Default; if one handles it, the bulk
            // processor is skipped.
            if (currentFilterResultIsDefault && !TryFilter(_bulkMessagesFilteringTransportFilters, context.Message))
            {
                var bulkMessagesFilteringResult = _bulkMessagesFilteringProcessor.ProcessMessage(context);

                // A Default bulk result does not replace the scan result, so the Default scan
                // result is still returned below.
                if (bulkMessagesFilteringResult.Action != FilterAction.Default)
                {
                    return bulkMessagesFilteringResult;
                }
            }

            return antivirusAndAttachmentFilteringScanResult;
        }

        protected override string CreateLogMessage(IAntivirusTransportMessage message, Exception exception)
        {
            // An unset SubmitTime (default DateTime) is written as an empty string rather than as
            // a formatted minimum date.
            var submitTime = message.SubmitTime != default(DateTime) ? message.SubmitTime.ToString(_formatProvider) : String.Empty;

            return _resourceProvider.GetString_Service_BusinessRules_AntivirusTransport_ProcessException(exception.Message,
                                                                                                         message.From,
                                                                                                         message.Subject,
                                                                                                         submitTime,
                                                                                                         message.To);
        }

        private ProcessResult ProcessAntivirusAndAttachmentFilteringScan(MessageContext<IAntivirusTransportMessage> context)
        {
            // First the configuration switch filters are applied
            var isAntivirusFilteringSwitchedOff = TryFilter(_antivirusSwitchBasedFilter, context.Message);
            // Both switch filters are evaluated in separate statements, so each one can handle the
            // message even when the other already reported its feature as off.
            var isAttachmentFilteringSwitchedOff = TryFilter(_attachmentFilteringSwitchBasedFilter, context.Message);

            if (isAntivirusFilteringSwitchedOff && isAttachmentFilteringSwitchedOff)
            {
                return ProcessResult.Default;
            }

            // Then pre-processing filters are applied. If at least one of the filters has been applied the antivirus scan is skipped
            var isAntivirusScanningSkipped = isAntivirusFilteringSwitchedOff || TryAntivirusPreprocessFilters(context.Message);
            // The || above skips the antivirus preprocess filters when antivirus is switched off,
            // but attachment rules are still collected, so attachment filtering alone can trigger
            // processing.
            var applicableAttachmentFilteringRules = TryAttachmentFilteringPreprocessFiltersAndGetApplicableRules(context.Message, isAttachmentFilteringSwitchedOff);

            // For example, antivirus skipped with zero applicable rules returns Default, while
            // antivirus skipped with two rules still runs the processors with scanning disabled.
            if (isAntivirusScanningSkipped && !applicableAttachmentFilteringRules.Any())
            {
                return ProcessResult.Default;
            }

            // The skip flag is inverted because the task expects whether antivirus scanning is
            // enabled.
            return ExecuteProcessors(context, !isAntivirusScanningSkipped, applicableAttachmentFilteringRules);
        }

        private bool TrySignatureBasedFilter(MessageContext<IAntivirusTransportMessage> context)
        {
            if (_signatureBasedFilter.CanHandle(context))
            {
                _signatureBasedFilter.Handle(context);
                return true;
            }

            return false;
        }

        private bool TryCommonFilters(MessageContext<IAntivirusTransportMessage> context)
        {
            // The signature-based filter has priority; common filters are only tried when it
            // cannot handle the context.
            return TrySignatureBasedFilter(context)
                   || TryFilter(_commonFilters, context.Message);
        }

        private bool TryAntivirusPreprocessFilters(IAntivirusTransportMessage message)
        {
            return TryFilter(_antivirusFilters, message);
        }

        /// <summary>
        /// When filtering is switched off, returns an empty array without adding any header. When
        /// it is on and the provider returns no rules, the status header is added and the empty
        /// result is still returned.
        /// </summary>
        private IAttachmentFilteringRule2[] TryAttachmentFilteringPreprocessFiltersAndGetApplicableRules(
            IAntivirusTransportMessage message,
            bool isAttachmentFilteringSwitchedOff)
        {
            if (isAttachmentFilteringSwitchedOff)
            {
                return EmptyArray<IAttachmentFilteringRule2>.Instance;
            }

            var applicableRules = _attachmentFilteringApplicableRulesProvider.GetApplicableRules(message);

            if (!applicableRules.Any())
            {
                message.AddHeaders(new MessageHeader(_attachmentFilteringInterceptorStatusHeaderName, EnumDescription.TryGet(InterceptorStatus.AttachmentFilteringApplicableRulesNotDetermined)));
            }

            return applicableRules;
        }

        private static bool TryFilter(IEnumerable<IAntivirusTransportPreprocessFilter> filters, IAntivirusTransportMessage message)
        {
            // Any stops at the first filter that handles the message, so later filters are neither
            // checked nor run.
            return filters.Any(
                filter =>
                {
                    return TryFilter(filter, message);
                });
        }

        /// <summary>
        /// Handle is called only after CanHandle accepts the message; the return value reports
        /// whether the filter acted.
        /// </summary>
        private static bool TryFilter(IAntivirusTransportPreprocessFilter handler, IAntivirusTransportMessage message)
        {
            if (handler.CanHandle(message))
            {
                handler.Handle(message);
                return true;
            }

            return false;
        }

        private ProcessResult ExecuteProcessors(MessageContext<IAntivirusTransportMessage> context, bool isAntivirusScanningEnabled, IAttachmentFilteringRule2[] applicableAttachmentFilteringRules)
        {
            // The task carries the message, content id, scanning flag and rules. The chosen
            // processor records its outcome in the task, and GetResult reads it back after Handle
            // returns.
            var processorTask = new AntivirusProcessorTask<IAntivirusTransportMessage>(context.Message, context.ContentId, isAntivirusScanningEnabled, applicableAttachmentFilteringRules);
            var processor = _processors.First(x => x.CanHandle(processorTask));

            processor.Handle(processorTask);

            return processorTask.GetResult();
        }
    }
}
