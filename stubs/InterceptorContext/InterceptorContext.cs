// Stand-in for the namespace InterceptorContext of the interceptors' shared library (the message model the Exchange interceptors hand in, and their entry base).
using System;
using BusinessRules.Scanning;
using Common.Emailing;
using Enterprise.Common.Kashell;
using Enterprise.Common.Logging.ExecutionContext;
using Enterprise.Common.Logging.Reactive;
using InterceptorContext.MessageProperties;

namespace InterceptorContext
{
    /// <summary>A message (or a message part) handed in by an interceptor.</summary>
    public interface IMessage
    {
        /// <summary>Settable: handlers may prefix it; the host writes the new value back.</summary>
        string Subject { get; set; }

        string From { get; }

        string To { get; }

        string SentRepresentingEmailAddress { get; }

        /// <summary>The addresses of all recipients as one text, separated by ';'.</summary>
        string AllRecipientEmailAddresses { get; }

        string MessageId { get; }

        DateTime SubmitTime { get; }

        long Size { get; }

        /// <summary>The headers the message came with.</summary>
        MessageHeader[] OriginalHeaders { get; }

        /// <summary>True when the content in the object store was changed and must be written back.</summary>
        bool UpdateContent { get; set; }

        /// <summary>The addresses of all recipients, one per entry.</summary>
        string[] GetAllRecipientEmailAddresses();

        /// <summary>Adds headers the host must write to the message.</summary>
        void AddHeaders(params MessageHeader[] headers);
    }

    /// <summary>A message seen by the Exchange transport, as the anti-virus transport agent hands it in.</summary>
    public interface IAntivirusTransportMessage : ITransportMessage
    {
        /// <summary>The body parts, each stored as its own object in the object store.</summary>
        BodyPart[] ObjectStoredMailBodies { get; }

        AttachmentInfo[] Attachments { get; }

        /// <summary>The attachments the host must remove from the message.</summary>
        string[] AttachmentNamesToRemove { get; set; }

        /// <summary>The attachments the host must add to the message.</summary>
        AttachmentToAddInfo[] AttachmentsToAdd { get; set; }

        bool HasInfectedAttachmentsThatShouldBeRemoved { get; set; }

        /// <summary>The version of the bases that last scanned the message (see VersionCalculator).</summary>
        uint AntivirusStamp { get; set; }
    }

    /// <summary>One part (body or attachment) of a mailbox item, as VSAPI or the EWS scanner hands it in.</summary>
    public interface IVsapiMessage : IMessage
    {
        string Cc { get; }

        string ReceivedByEmailAddress { get; }

        string MailboxName { get; }

        string FolderName { get; }

        string DatabaseName { get; }

        string FileName { get; set; }

        string DisplayName { get; set; }

        string MimeType { get; set; }

        MessagePartType PartType { get; }

        InterceptorType InterceptorType { get; }

        MessageType MessageType { get; }

        ScanType ScanType { get; }

        /// <summary>The paths of the attachments the scan deleted.</summary>
        string[] DeletedAttachments { get; set; }

        /// <summary>True when the host must remove the part (an attachment) instead of updating it.</summary>
        bool RemoveAttachment { get; set; }
    }

    /// <summary>
    /// What the host does with a message. Names used for the same job share one value: the
    /// "leave the message as it is" names are one value, and so are the "delete the whole
    /// message" names.
    /// </summary>
    public enum FilterAction
    {
        /// <summary>Nothing to do: the message goes on as it is.</summary>
        None = 0,
        /// <summary>Alias of None: an untouched result is Default, a clean scan sets None (bulk filtering runs on both).</summary>
        Default = None,
        /// <summary>Alias of None: the mailbox scan context counts any other action as a modification.</summary>
        Nothing = None,
        /// <summary>Alias of None: the transport scan context counts any other action as a modification.</summary>
        PerformNothing = None,
        /// <summary>Alias of None: a message whose infected attachments were removed passes.</summary>
        Pass = None,
        /// <summary>Alias of None: the statistics of messages that filters let through unscanned.</summary>
        DeliverNormally = None,
        /// <summary>Alias of None: bulk filtering leaves the message untouched (the core then keeps the anti-virus result).</summary>
        Ignore = None,

        /// <summary>The whole message is deleted.</summary>
        DeleteMessage = 1,
        /// <summary>Alias of DeleteMessage: the transport chooser sets Delete, EWS scanning deletes the item on it.</summary>
        Delete = DeleteMessage,
        /// <summary>Alias of DeleteMessage: attachment filtering deletes the whole message.</summary>
        DeleteWholeMessage = DeleteMessage,

        /// <summary>One object (attachment) is deleted, the message goes on.</summary>
        DeleteObject = 2,

        /// <summary>The message is moved to quarantine instead of being delivered.</summary>
        Quarantine = 3,

        /// <summary>The body of the message is replaced with a notice.</summary>
        ReplaceBody = 4
    }

    /// <summary>Which part of a mailbox item a VSAPI message is.</summary>
    public enum MessagePartType
    {
        Body = 0,
        /// <summary>Alias of Body: EWS scanning marks a message body MsgBody, the handlers test for Body.</summary>
        MsgBody = Body,
        Attachment = 1,
        /// <summary>Alias of Attachment: the file-name filter tests for Message, the store and EWS mark file parts Attachment.</summary>
        Message = Attachment
    }

    /// <summary>Which interceptor handed the message in.</summary>
    public enum InterceptorType
    {
        /// <summary>The on-access interceptor; it is scanned without the fallback scanner.</summary>
        MAC = 0,
        /// <summary>Background scanning through Exchange Web Services.</summary>
        EWS = 1,
        /// <summary>Alias of EWS: the EWS scanner marks its parts Eas, the recipient filter tests for EWS.</summary>
        Eas = EWS
    }

    /// <summary>What kind of mailbox item a VSAPI message belongs to.</summary>
    public enum MessageType
    {
        Unknown = 0,
        Email,
        Message,
        Other
    }

    /// <summary>Why VSAPI scans a part; 0 (the default) is an on-access scan.</summary>
    public enum ScanType
    {
        OnDemand = 1,
        High = 2
    }

    /// <summary>Values of the interceptor status header (written with EnumDescription.TryGet).</summary>
    public enum InterceptorStatus
    {
        NoStatus,
        Processed_Deferred,
        BasesAreOutdated,
        AntivirusKeyIsInvalid,
        AttachmentFilteringApplicableRulesNotDetermined,
        ExternalAddressNotFilteredAsBulkMessage,
        PassedAsBulkMessage
    }

    /// <summary>Events that <see cref="InterceptorProcessorBase{TProperties,TMessage}"/> publishes for each message.</summary>
    public enum InterceptorEvents
    {
        MessageProcessingStarted,
        MessageProcessed
    }

    /// <summary>A text file the host must attach to the message.</summary>
    public sealed class AttachmentToAddInfo
    {
        public AttachmentToAddInfo(string name, string contents)
        {
            Name = name;
            Contents = contents;
        }

        public string Name { get; }

        public string Contents { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>The outcome of one interceptor call: what to do with the message and the status of the object.</summary>
    public sealed class InterceptorProcessorResult
    {
        public InterceptorProcessorResult(FilterAction action, KashellResult kashellResult, string verdictName)
        {
            Action = action;
            KashellResult = kashellResult;
            VerdictName = verdictName ?? string.Empty;
        }

        public FilterAction Action { get; }

        public KashellResult KashellResult { get; }

        public string VerdictName { get; }

        public override string ToString()
        {
            return "Action: " + Action + ", status: " + KashellResult + ", verdict: " + VerdictName;
        }
    }

    /// <summary>Writes the result of each processed message to the interceptor's log (a service).</summary>
    public interface IMessageProcessingResultLogger
    {
        void LogProcessingResult(IMessage message, InterceptorProcessorResult result);
    }

    /// <summary>
    /// Entry base of an interceptor: runs one message through the message processor inside the
    /// execution context of the message, publishes the start and the result and logs the result.
    /// </summary>
    public abstract class InterceptorProcessorBase<TProperties, TMessage>
        where TProperties : class, TMessage
        where TMessage : class, IMessage
    {
        private readonly IExecutionContextSetter _executionContextSetter;
        private readonly IReactiveEventPublisher<InterceptorEvents> _eventPublisher;
        private readonly IMessageProcessor<TMessage> _messageProcessor;
        private readonly IMessageProcessingResultLogger _resultLogger;

        protected InterceptorProcessorBase(
            IExecutionContextSetter executionContextSetter,
            IReactiveEventPublisher<InterceptorEvents> eventPublisher,
            IMessageProcessor<TMessage> messageProcessor,
            IMessageProcessingResultLogger resultLogger)
        {
            _executionContextSetter = executionContextSetter;
            _eventPublisher = eventPublisher;
            _messageProcessor = messageProcessor;
            _resultLogger = resultLogger;
        }

        /// <summary>
        /// The properties object itself is the message the processor gets, so every change the
        /// handlers make lands in it and the caller can read it back afterwards.
        /// </summary>
        protected InterceptorProcessorResult ProcessCore(Guid contentId, TProperties properties)
        {
            using (_executionContextSetter.SetExecutionContext("Message " + contentId))
            {
                _eventPublisher.Publish(InterceptorEvents.MessageProcessingStarted, properties);

                var processResult = _messageProcessor.Process(new MessageContext<TMessage>(properties, contentId));
                var result = new InterceptorProcessorResult(processResult.Action, processResult.ObjectStatus, processResult.VerdictName);

                _resultLogger.LogProcessingResult(properties, result);
                _eventPublisher.Publish(InterceptorEvents.MessageProcessed, result);

                return result;
            }
        }
    }
}
