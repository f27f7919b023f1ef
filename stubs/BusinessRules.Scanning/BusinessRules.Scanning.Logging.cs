// Stand-in for the namespace BusinessRules.Scanning.Logging of the maker's shared pipeline library (filter and scanning logs).
using System;
using System.Linq;
using BusinessRules.Scanning.AcceptedDomains;
using Enterprise.Common;
using Enterprise.Common.Logging;
using InterceptorContext;

namespace BusinessRules.Scanning.Logging
{
    /// <summary>Logs the messages that pre-process filters take out of scanning (a service).</summary>
    public interface IFilterLogger<TMessage>
    {
        void WriteMessageSkipped(TMessage message, string filterName);
    }

    /// <summary>A filter logger that writes nothing, for filters whose skips are not worth a log entry.</summary>
    public class FilterLoggerStub<TMessage> : IFilterLogger<TMessage>
    {
        public void WriteMessageSkipped(TMessage message, string filterName)
        {
        }
    }

    /// <summary>Events of the pre-process filters.</summary>
    public enum MessageFilterEvents
    {
        MessageProcessingSkipped
    }

    /// <summary>Events of the scanning logger.</summary>
    public enum ScanningLoggerEvents
    {
    }

    /// <summary>What a scanning log entry is about.</summary>
    public enum ScanningObjectType
    {
        /// <summary>A whole message (transport).</summary>
        Message,
        MessageBody,
        Attachment
    }

    /// <summary>One entry of the scanning log (a CSV row and a component log line).</summary>
    public class ScanningLoggerMessage
    {
        public DateTime Time { get; set; }

        public string InterceptorName { get; set; }

        /// <summary>"Internal", "Incoming" or "Outgoing", from the accepted domains.</summary>
        public string Direction { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        public string FileName { get; set; }

        public ScanningObjectType Type { get; set; }

        public string ScanningType { get; set; }

        /// <summary>The verdict of the business rules.</summary>
        public string Verdict { get; set; }

        /// <summary>What the scanner found (threat names, or the verdict of a filter).</summary>
        public string ProductVerdict { get; set; }

        public string DetectMethod { get; set; }

        public string ActionPerformed { get; set; }

        public DateTime? BasesIssueDate { get; set; }

        public TimeSpan ScanningTime { get; set; }

        public string Keywords { get; set; }
    }

    /// <summary>Writes one scanning log entry per processed message and processing area.</summary>
    public interface IScanningLogger<TMessage, TScanResult, TScanContext>
    {
        /// <summary>
        /// Logs the processed message: <paramref name="scanningType"/> names the processing area
        /// ("Antivirus", "AttachmentFiltering"); a non-null <paramref name="overridedVerdict"/>
        /// replaces <paramref name="originalVerdict"/>.
        /// </summary>
        void WriteMessageProcessed(
            TScanContext scanContext,
            DateTime? basesIssueDate,
            string originalVerdict,
            string scanningType,
            string originalDetectMethod,
            string overridedVerdict);
    }

    /// <summary>
    /// Builds the log entry of a processed message, writes it to the CSV log and a line to the
    /// component log; subclasses add their own fields.
    /// </summary>
    public abstract class ScanningLoggerBase<TMessage, TScanResult, TScanContext> : IScanningLogger<TMessage, TScanResult, TScanContext>
        where TMessage : class, IMessage
        where TScanContext : IMessageScanContext<TMessage, TScanResult>
    {
        private readonly string _handlerName;
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private readonly ICsvDataLogger<ScanningLoggerMessage> _csvFileDataLogger;
        private readonly IAcceptedDomainsProvider _acceptedDomainsProvider;

        protected ScanningLoggerBase(
            IComponentLogger<ScanningLoggerEvents> componentLogger,
            string handlerName,
            ICurrentTimeProvider currentTimeProvider,
            ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger,
            string messageProcessedRole,
            IAcceptedDomainsProvider acceptedDomainsProvider)
        {
            ComponentLogger = componentLogger;
            _handlerName = handlerName;
            _currentTimeProvider = currentTimeProvider;
            _csvFileDataLogger = csvFileDataLogger;
            MessageProcessedRole = messageProcessedRole;
            _acceptedDomainsProvider = acceptedDomainsProvider;
        }

        protected IComponentLogger<ScanningLoggerEvents> ComponentLogger { get; }

        /// <summary>The prefix of the component log line.</summary>
        protected string MessageProcessedRole { get; }

        public void WriteMessageProcessed(
            TScanContext scanContext,
            DateTime? basesIssueDate,
            string originalVerdict,
            string scanningType,
            string originalDetectMethod,
            string overridedVerdict)
        {
            var loggerMessage = CreateScanningLoggerMessage(scanContext, basesIssueDate, originalVerdict, originalDetectMethod, scanningType, overridedVerdict);
            SetScanningLoggerMessageProperties(loggerMessage, scanContext.Message);
            _csvFileDataLogger.Write(loggerMessage);
            WriteComponentLogger(loggerMessage);
        }

        protected virtual ScanningLoggerMessage CreateScanningLoggerMessage(
            TScanContext scanningContext,
            DateTime? baseIssueDate,
            string originalVerdict,
            string originalDetectMethod,
            string scanningType,
            string overridedVerdict)
        {
            var message = scanningContext.Message;
            return new ScanningLoggerMessage
            {
                Time = _currentTimeProvider.GetCurrentUtcTime(),
                InterceptorName = _handlerName,
                Direction = GetDirection(message),
                From = message.From,
                To = message.To,
                Subject = scanningContext.OriginalSubject ?? message.Subject,
                FileName = GetFileName(scanningContext),
                ScanningType = scanningType,
                Verdict = overridedVerdict ?? originalVerdict,
                ProductVerdict = scanningContext.VerdictName,
                DetectMethod = originalDetectMethod,
                ActionPerformed = GetActionPerformed(scanningContext),
                BasesIssueDate = baseIssueDate,
                ScanningTime = scanningContext.ScanningTime
            };
        }

        /// <summary>Sets the fields that depend on the kind of message; does nothing by default.</summary>
        protected virtual void SetScanningLoggerMessageProperties(ScanningLoggerMessage loggerMessage, TMessage message)
        {
        }

        protected virtual string GetFileName(TScanContext scanningContext)
        {
            return string.Empty;
        }

        /// <summary>The action as the log names it: "Delete" (whole message), "Clean" (an object) or "Pass".</summary>
        protected virtual string GetActionPerformed(TScanContext scanningContext)
        {
            if (scanningContext.FilterAction == FilterAction.DeleteMessage)
            {
                return "Delete";
            }

            if (scanningContext.FilterAction == FilterAction.DeleteObject)
            {
                return "Clean";
            }

            return "Pass";
        }

        protected virtual void WriteComponentLogger(ScanningLoggerMessage message)
        {
            ComponentLogger.Write(EventSeverity.Verbose, MessageProcessedRole + "From:\t" + message.From + "\tTo:\t" + message.To + "\tSubject:\t" + message.Subject + "\tVerdict:\t" + message.Verdict + " Product verdict: " + message.ProductVerdict + " Action performed:\t" + message.ActionPerformed + "\tInterceptorName: " + message.InterceptorName + "\t");
        }

        private string GetDirection(TMessage message)
        {
            if (_acceptedDomainsProvider == null || !_acceptedDomainsProvider.IsAddressInternal(message.From))
            {
                return "Incoming";
            }

            var recipients = message.GetAllRecipientEmailAddresses() ?? new string[0];
            return recipients.All(_acceptedDomainsProvider.IsAddressInternal) ? "Internal" : "Outgoing";
        }
    }

    /// <summary>Scanning logger of the transport: the entry is about the whole message and lists every recipient.</summary>
    public abstract class TransportScanningLoggerBase<TMessage, TScanResult, TScanContext> : ScanningLoggerBase<TMessage, TScanResult, TScanContext>
        where TMessage : class, ITransportMessage
        where TScanContext : IMessageScanContext<TMessage, TScanResult>
    {
        protected TransportScanningLoggerBase(
            IComponentLogger<ScanningLoggerEvents> componentLogger,
            string handlerName,
            ICurrentTimeProvider currentTimeProvider,
            ICsvDataLogger<ScanningLoggerMessage> csvFileDataLogger,
            string messageProcessedRole,
            IAcceptedDomainsProvider acceptedDomainsProvider)
            : base(componentLogger, handlerName, currentTimeProvider, csvFileDataLogger, messageProcessedRole, acceptedDomainsProvider)
        {
        }

        protected override void SetScanningLoggerMessageProperties(ScanningLoggerMessage loggerMessage, TMessage message)
        {
            loggerMessage.Type = ScanningObjectType.Message;
            var recipients = message.GetAllRecipientEmailAddresses();
            if (recipients != null && recipients.Any())
            {
                loggerMessage.To = string.Join(";", recipients);
            }
        }
    }
}
