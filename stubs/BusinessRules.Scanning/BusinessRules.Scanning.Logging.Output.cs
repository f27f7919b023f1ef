// Stand-in for the filter logger (BusinessRules.Scanning.Logging): writes each skipped message to a component log.
using Enterprise.Common.Logging;
using InterceptorContext;

namespace BusinessRules.Scanning.Logging
{
    /// <summary>Writes each message a pre-process filter skips as an information line of the component log.</summary>
    public sealed class FilterLogger<TMessage> : IFilterLogger<TMessage>
    {
        private readonly IComponentLogger _logger;

        public FilterLogger(IComponentLogger logger)
        {
            _logger = logger;
        }

        public void WriteMessageSkipped(TMessage message, string filterName)
        {
            var description = message is IMessage mail
                ? string.Format("id '{0}', from '{1}', subject '{2}'", mail.MessageId, mail.From, mail.Subject)
                : (object)message == null ? "(none)" : message.ToString();
            _logger.WriteInformation("Message skipped by " + filterName + ": " + description);
        }
    }
}
