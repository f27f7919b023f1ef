/*
 * Runs the bulk-limit check for a transport message and turns the answer into a verdict. The
 * filter call is timed, and every path then records the verdict through ApplyVerdict. That writes
 * a status header, logs the result, and either notifies or resets the sender's notification
 * throttle. A configured Quarantine action yields FilterAction.Ignore; any other action yields
 * ReplaceBody. Every result asks for no further processing.
 */
using System;
using System.Diagnostics;
using Enterprise.Common;
using BusinessRules.Antivirus.Logging;
using BusinessRules.Scanning;
using Common.Emailing;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Melnotec;
using InterceptorContext;
using Configuration.SecurityForExchange.Antivirus;

namespace BusinessRules.Antivirus.BulkMessagesFiltering
{
    public sealed class BulkMessagesFilteringProcessor
    {
        /// <summary>
        /// ApplyVerdict also compares against this value to choose between notifying and resetting.
        /// </summary>
        private const string LimitAchievedVerdict = "LimitAchieved";

        private readonly IBulkMessagesFilter _bulkMessagesFilter;
        private readonly string _interceptorStatusHeaderName;
        private readonly BulkMessagesTransportScanningLogger _logger;
        private readonly BulkMessagesFilteringNotifier _notifier;

        public IBulkMessagesFilteringSettings BulkMessagesFilteringSettings { get; set; }

        public BulkMessagesFilteringProcessor(IBulkMessagesFilter bulkMessagesFilter,
            string interceptorStatusHeaderName,
            BulkMessagesTransportScanningLogger logger,
            BulkMessagesFilteringNotifier notifier)
        {
            _bulkMessagesFilter = bulkMessagesFilter;
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
            _logger = logger;
            _notifier = notifier;
        }

        public ProcessResult ProcessMessage(MessageContext<IAntivirusTransportMessage> context)
        {
            // The stopwatch covers only the filter check, and its time is logged as the scanning
            // time.
            var stopwatch = Stopwatch.StartNew();
            var isMessageSentLimitAchieved = _bulkMessagesFilter.IsMessageSendLimitAchieved(context.Message);
            stopwatch.Stop();

            if (isMessageSentLimitAchieved)
            {
                // BulkMessagesFilteringSettings must be set before a limit is reached, since it is
                // read only on this path.
                if (BulkMessagesFilteringSettings.Action == Enterprise.Configuration.Subsets.Antivirus.AntivirusRestrictedAction.Quarantine)
                {
                    ApplyVerdict(context, stopwatch.Elapsed, LimitAchievedVerdict, FilterAction.Ignore);
                    return new ProcessResult(MelnotecResult.NoFurtherProcessing, FilterAction.Ignore, "");
                }
                else
                {
                    ApplyVerdict(context, stopwatch.Elapsed, LimitAchievedVerdict, FilterAction.ReplaceBody);
                    return new ProcessResult(MelnotecResult.NoFurtherProcessing, FilterAction.ReplaceBody, "");
                }
            }

            ApplyVerdict(context, stopwatch.Elapsed, "InTheLimit", FilterAction.Ignore);
            return new ProcessResult(MelnotecResult.NoFurtherProcessing, FilterAction.Ignore, "");
        }

        private void ApplyVerdict(MessageContext<IAntivirusTransportMessage> context, TimeSpan duration, string verdict, FilterAction filterAction)
        {
            // The scanner result carries no processed objects, because no antivirus scan happened.
            var scanContext = new BulkMessagesFilteringScanContext(context.Message,
                new AntivirusScannerResult(new ObjectProcessingInfo[0]), filterAction, duration,
                context.Message.Subject, verdictName: verdict);
            WriteMessageHeaders(context.Message, verdict);

            _logger.WriteMessageProcessed(scanContext, null, verdict, "", "", null);

            // Only the limit verdict notifies. An in-limit message resets that sender's throttle.
            if (verdict == LimitAchievedVerdict)
            {
                _notifier.Notify(filterAction, context.Message);
            }
            else
            {
                _notifier.Reset(context.Message);
            }
        }

        private void WriteMessageHeaders(IMessage message, string headerValue)
        {
            // The header name is supplied by the constructor; its value is the verdict string.
            message.AddHeaders(new MessageHeader
            {
                Name = _interceptorStatusHeaderName,
                Value = headerValue
            });
        }
    }
}
