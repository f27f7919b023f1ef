// Stand-in for the namespace BusinessRules.Scanning of the maker's shared pipeline library (handlers, processors, results, scan contexts).
using System;
using Common.Emailing;
using Enterprise.Common;
using Enterprise.Common.Kashell;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.Melnotec;
using Common.PerformanceCounters;
using Enterprise.ObjectStore;
using InterceptorContext;
using JetBrains.Annotations;

namespace BusinessRules.Scanning
{
    /// <summary>A step of a pipeline: tells whether it takes an item and, if so, processes it.</summary>
    public interface IHandler<T>
    {
        bool CanHandle(T item);

        void Handle(T item);
    }

    /// <summary>Processes one message of the host and tells the host what to do with it.</summary>
    public interface IMessageProcessor<TMessage>
    {
        ProcessResult Process(MessageContext<TMessage> context);
    }

    /// <summary>The message of one host call together with the id of its content in the object store.</summary>
    public sealed class MessageContext<TMessage>
    {
        public MessageContext(TMessage message, Guid contentId)
        {
            Message = message;
            ContentId = contentId;
        }

        public TMessage Message { get; }

        public Guid ContentId { get; }
    }

    /// <summary>
    /// The outcome of processing a message: the action on the message, the status of the scanned
    /// object, the verdict name and, when set, what the host pipeline must do next.
    /// </summary>
    public sealed class ProcessResult
    {
        /// <summary>Nothing was done to the message: it goes on as it is.</summary>
        public static readonly ProcessResult Default = new ProcessResult(FilterAction.Default, KashellResult.SUCCESS, string.Empty);

        /// <summary>The message could not be processed because of an error.</summary>
        internal static readonly ProcessResult Error = new ProcessResult(FilterAction.Default, KashellResult.ERR_UNKNOWN, string.Empty);

        public ProcessResult(MelnotecResult result, FilterAction action, string verdictName)
            : this(action, KashellResult.SUCCESS, verdictName)
        {
            Result = result;
        }

        public ProcessResult(FilterAction action, KashellResult objectStatus, string verdictName)
        {
            Action = action;
            ObjectStatus = objectStatus;
            VerdictName = verdictName ?? string.Empty;
        }

        /// <summary>What the host pipeline must do next; null when the processor left it to the host.</summary>
        public MelnotecResult? Result { get; }

        public FilterAction Action { get; }

        public KashellResult ObjectStatus { get; }

        public string VerdictName { get; }

        public override string ToString()
        {
            return "Action: " + Action + ", status: " + ObjectStatus + ", verdict: " + VerdictName;
        }
    }

    /// <summary>A message handed to a processor; the processor puts its result on the task.</summary>
    public class ProcessorTask<TMessage> where TMessage : IMessage
    {
        private ProcessResult _result = ProcessResult.Default;

        public ProcessorTask(TMessage message, Guid contentId)
        {
            Message = message;
            ContentId = contentId;
        }

        public TMessage Message { get; }

        public Guid ContentId { get; }

        public void SetResult(FilterAction action, KashellResult objectStatus, string verdictName)
        {
            _result = new ProcessResult(action, objectStatus, verdictName);
        }

        /// <summary>The result set by the processor, or <see cref="ProcessResult.Default"/> when none was set.</summary>
        public ProcessResult GetResult()
        {
            return _result;
        }
    }

    /// <summary>
    /// Base of the message processors the host calls: runs <see cref="ProcessImplementation"/>;
    /// a non-critical exception is logged with <see cref="CreateLogMessage"/> and gives an error result.
    /// </summary>
    public abstract class MessageProcessor<TMessage> : IMessageProcessor<TMessage>
    {
        private readonly IComponentLogger _logger;
        private readonly FilterActionReactiveLogger _filterActionReactiveLogger;

        /// <summary>The event publisher, deadlock watcher and counters are taken for the host's wiring; the stand-in does not use them.</summary>
        protected MessageProcessor(
            IComponentLogger logger,
            IReactiveEventPublisher<MessageProcessorEvents> reactiveEventPublisher,
            FilterActionReactiveLogger filterActionReactiveLogger,
            IDeadlockWatcher deadlockWatcher,
            IPerformanceCounterRepository counterRepository)
        {
            _logger = logger;
            _filterActionReactiveLogger = filterActionReactiveLogger;
        }

        public ProcessResult Process(MessageContext<TMessage> context)
        {
            ProcessResult result;
            try
            {
                result = ProcessImplementation(context);
            }
            catch (Exception exception) when (!exception.IsCriticalException())
            {
                _logger.WriteException(CreateLogMessage(context.Message, exception), exception);
                result = ProcessResult.Error;
            }

            if (_filterActionReactiveLogger != null)
            {
                _filterActionReactiveLogger.Write(result.Action);
            }

            return result;
        }

        protected abstract ProcessResult ProcessImplementation(MessageContext<TMessage> context);

        protected abstract string CreateLogMessage(TMessage message, [NotNull] Exception exception);
    }

    /// <summary>Reports the action chosen for each processed message as a typed event (for tests watching the pipeline).</summary>
    public class FilterActionReactiveLogger
    {
        private readonly IComponentLogger<FilterAction> _logger;

        public FilterActionReactiveLogger(IComponentLogger<FilterAction> logger)
        {
            _logger = logger;
        }

        public void Write(FilterAction action)
        {
            _logger.Write(action);
        }
    }

    /// <summary>The state of one scanned message shared by the handlers that act on the scan.</summary>
    public interface IMessageScanContext<TMessage, TScanResult>
    {
        TMessage Message { get; }

        TScanResult ScanResult { get; }

        IStoreObject OriginalStoreObject { get; }

        FilterAction FilterAction { get; set; }

        bool WasBackuped { get; set; }

        TimeSpan ScanningTime { get; }

        /// <summary>The subject as it was before any handler changed it.</summary>
        string OriginalSubject { get; }

        /// <summary>The names of what was found (threats or a verdict of the filter).</summary>
        string VerdictName { get; }

        int GetSpamConfidenceLevel();
    }

    /// <summary>Writes the spam confidence level (SCL) a scan asks for into the message headers.</summary>
    public class MessageSclModifier<TScanResult>
    {
        /// <summary>The Exchange header that carries the SCL of a message.</summary>
        public const string SclHeaderName = "X-MS-Exchange-Organization-SCL";

        /// <summary>
        /// Returns the level the scan context gives; when <paramref name="addHeader"/> is set and the
        /// level is above zero, the level is also added to the message as the SCL header.
        /// </summary>
        public int ModifyMessageScl(IMessageScanContext<IAntivirusTransportMessage, TScanResult> scanContext, bool addHeader)
        {
            var level = scanContext.GetSpamConfidenceLevel();
            if (addHeader && level > 0)
            {
                scanContext.Message.AddHeaders(new MessageHeader(SclHeaderName, level.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }

            return level;
        }
    }

    /// <summary>
    /// Verdicts of the business rules. Names that the code uses for the same job share one value
    /// (see the aliases below); the others differ.
    /// </summary>
    public enum BusinessRulesAntivirusVerdict
    {
        /// <summary>Nothing found.</summary>
        None = 0,
        /// <summary>Alias of None: the notifier skips Clean while a clean scan gives None; the counters count it as Clean.</summary>
        Clean = None,
        /// <summary>Alias of None: the transport statistics write NotInfected where the mailbox statistics write the scan's None.</summary>
        NotInfected = None,
        /// <summary>A threat was found and is still in the object.</summary>
        Detected,
        /// <summary>Every found virus was removed or cured.</summary>
        Infected,
        Disinfected,
        Suspicious,
        Protected,
        /// <summary>Alias of Protected: the scan grades Protected, the counters count PasswordProtected.</summary>
        PasswordProtected = Protected,
        Timeout,
        /// <summary>Alias of Timeout: the scan grades Timeout, the counters and statistics say TimedOut.</summary>
        TimedOut = Timeout,
        /// <summary>Alias of Timeout: a keyword timeout is graded Timeout and read back as Skipped by the transport processor.</summary>
        Skipped = Timeout,
        Error,
        /// <summary>Alias of Error: the scan grades Error, the counters count Failure.</summary>
        Failure = Error,
        Ksn,
        /// <summary>Alias of Ksn: the statistics write KsnVerdict, the counter (described as "detected by KSN") is Ksn.</summary>
        KsnVerdict = Ksn,
        LicenseRequired,
        /// <summary>Alias of LicenseRequired: the licence filter writes LicenseRequired, the counter is LicenseViolation.</summary>
        LicenseViolation = LicenseRequired,
        AttachmentFiltering,
        /// <summary>Alias of AttachmentFiltering: the statistics entry of an attachment filter match (its counter is AttachmentFiltering).</summary>
        MultipleInfectedObjectOrManyAttachmentMatches = AttachmentFiltering
    }

    /// <summary>Gives the localized name of a filter action for notifications.</summary>
    public class AntivirusFilterActionValueLocalizer
    {
        private readonly IResourceProvider _resourceProvider;

        public AntivirusFilterActionValueLocalizer(IResourceProvider resourceProvider)
        {
            _resourceProvider = resourceProvider;
        }

        /// <summary>The whole message deleted or replaced, one object deleted, otherwise skipped.</summary>
        public string GetLocalizedString(FilterAction action)
        {
            if (action == FilterAction.DeleteMessage || action == FilterAction.ReplaceBody)
            {
                return _resourceProvider.GetString_Action_DeleteMessage();
            }

            if (action == FilterAction.DeleteObject)
            {
                return _resourceProvider.GetString_Action_DeleteObject();
            }

            return _resourceProvider.GetString_Action_Skip();
        }
    }
}
