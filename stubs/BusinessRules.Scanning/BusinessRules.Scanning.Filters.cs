// Stand-in for the namespace BusinessRules.Scanning of the maker's shared pipeline library (pre-process filters and the fallback processor).
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Enterprise.Common.Kashell;
using Enterprise.Common.Logging;
using Enterprise.Common.Text;
using Enterprise.Common.Utilities;
using Enterprise.Configuration.Subsets.Updates;
using InterceptorContext;

namespace BusinessRules.Scanning
{
    /// <summary>A message handed to a pre-process filter.</summary>
    public sealed class PreprocessFilterTask<TMessage> where TMessage : IMessage
    {
        public PreprocessFilterTask(TMessage message)
        {
            Message = message;
        }

        public TMessage Message { get; }
    }

    /// <summary>
    /// A filter run before scanning: <see cref="CanHandle(TMessage)"/> tells whether the message is
    /// to be skipped; <see cref="Handle(TMessage)"/> logs the skip and marks the message
    /// (<see cref="UpdateProperties"/>).
    /// </summary>
    public abstract class PreprocessFilter<TMessage> : IHandler<TMessage>, IHandler<PreprocessFilterTask<TMessage>>
        where TMessage : IMessage
    {
        private readonly IFilterLogger<TMessage> _filterLogger;

        protected PreprocessFilter(IFilterLogger<TMessage> filterLogger)
        {
            _filterLogger = filterLogger;
        }

        public bool CanHandle(TMessage message)
        {
            return MustMessageBeSkipped(message);
        }

        public virtual void Handle(TMessage message)
        {
            _filterLogger.WriteMessageSkipped(message, ToString());
            UpdateProperties(message);
        }

        public bool CanHandle(PreprocessFilterTask<TMessage> task)
        {
            return CanHandle(task.Message);
        }

        public void Handle(PreprocessFilterTask<TMessage> task)
        {
            Handle(task.Message);
        }

        protected abstract bool MustMessageBeSkipped(TMessage message);

        /// <summary>Marks a skipped message (for example with a status header); does nothing by default.</summary>
        protected virtual void UpdateProperties(TMessage message)
        {
        }
    }

    /// <summary>Skips messages while no anti-virus bases are installed (no status or no issue date).</summary>
    public abstract class BasesStatusBasedFilter<TMessage> : PreprocessFilter<TMessage>
        where TMessage : IMessage
    {
        protected BasesStatusBasedFilter(IFilterLogger<TMessage> filterLogger, string interceptorStatusHeaderName)
            : base(filterLogger)
        {
            InterceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        /// <summary>The name of the status header a subclass writes on skipped messages.</summary>
        protected string InterceptorStatusHeaderName { get; }

        protected abstract IUpdateStatus GetUpdateStatus();

        protected override bool MustMessageBeSkipped(TMessage message)
        {
            var status = GetUpdateStatus();
            return status == null || !status.IssueDate.HasValue;
        }
    }

    /// <summary>
    /// Skips messages whose recipients are all on the white list (addresses or wildcards, case
    /// ignored), so no recipient outside the list gets an unscanned message; a skipped message
    /// gets the NoStatus status header.
    /// </summary>
    public abstract class RecipientAddressBasedFilter<TMessage> : PreprocessFilter<TMessage>
        where TMessage : IMessage
    {
        private readonly IComponentLogger _logger;
        private readonly IComponentLogger<MessageFilterEvents> _reactiveTestsLogger;
        private readonly string _interceptorStatusHeaderName;
        private volatile WildcardSequenceMatcher _whiteListMatcher = new WildcardSequenceMatcher();

        protected RecipientAddressBasedFilter(
            IFilterLogger<TMessage> filterLogger,
            IComponentLogger logger,
            IComponentLogger<MessageFilterEvents> reactiveTestsLogger,
            string interceptorStatusHeaderName)
            : base(filterLogger)
        {
            _logger = logger;
            _reactiveTestsLogger = reactiveTestsLogger;
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        /// <summary>Replaces the white list.</summary>
        protected void SetRecipientAddressWhiteList(IEnumerable<string> recipientAddresses)
        {
            _whiteListMatcher = new WildcardSequenceMatcher(recipientAddresses);
        }

        protected override bool MustMessageBeSkipped(TMessage message)
        {
            var matcher = _whiteListMatcher;
            var recipients = message.GetAllRecipientEmailAddresses() ?? new string[0];
            var isSkipped = recipients.Length > 0 && recipients.All(matcher.IsMatched);
            if (isSkipped)
            {
                _reactiveTestsLogger.Write(MessageFilterEvents.MessageProcessingSkipped);
                _logger.WriteInformation("The message with subject '" + message.Subject + "' was skipped because all its recipients are in the whitelist.");
            }

            return isSkipped;
        }

        protected override void UpdateProperties(TMessage message)
        {
            message.AddHeaders(new MessageHeader(_interceptorStatusHeaderName, InterceptorStatus.NoStatus.TryGet()));
        }
    }

    /// <summary>
    /// Takes the messages that carry the signature header (the product's own notifications), so
    /// that they are not processed again.
    /// </summary>
    public class HeaderWithSignatureBasedFilter<TMessage> : IHandler<MessageContext<TMessage>>
        where TMessage : IMessage
    {
        private readonly string _signatureHeaderName;
        private readonly IFilterLogger<TMessage> _filterLogger;

        public HeaderWithSignatureBasedFilter(string signatureHeaderName, IFilterLogger<TMessage> filterLogger)
        {
            _signatureHeaderName = signatureHeaderName;
            _filterLogger = filterLogger;
        }

        public bool CanHandle(MessageContext<TMessage> context)
        {
            var headers = context.Message.OriginalHeaders;
            return headers != null
                   && headers.Any(header => string.Equals(header.Name, _signatureHeaderName, StringComparison.OrdinalIgnoreCase));
        }

        public void Handle(MessageContext<TMessage> context)
        {
            _filterLogger.WriteMessageSkipped(context.Message, ToString());
        }
    }

    /// <summary>
    /// Takes the tasks whose content did not reach the object store (empty content id), which no
    /// scanner can process, and gives them the configured fallback action.
    /// </summary>
    public class FallbackProcessor<TMessage> : IHandler<ProcessorTask<TMessage>>
        where TMessage : IMessage
    {
        public FallbackProcessor(FilterAction fallbackObjectAction)
        {
            FallbackObjectAction = fallbackObjectAction;
        }

        protected FilterAction FallbackObjectAction { get; }

        public bool CanHandle(ProcessorTask<TMessage> task)
        {
            return task.ContentId == Guid.Empty;
        }

        public virtual void Handle(ProcessorTask<TMessage> task)
        {
            task.SetResult(FallbackObjectAction, KashellResult.ERR_UNKNOWN, string.Empty);
        }
    }
}
