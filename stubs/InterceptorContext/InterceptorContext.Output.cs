// Stand-in for the interceptor's processing result log (InterceptorContext): writes each result to a component log.
using Enterprise.Common.Logging;

namespace InterceptorContext
{
    /// <summary>Writes the result of each processed message as an information line of the component log.</summary>
    public sealed class MessageProcessingResultLogger : IMessageProcessingResultLogger
    {
        private readonly IComponentLogger _logger;

        public MessageProcessingResultLogger(IComponentLogger logger)
        {
            _logger = logger;
        }

        public void LogProcessingResult(IMessage message, InterceptorProcessorResult result)
        {
            _logger.WriteInformation(string.Format(
                "Message processed: id '{0}', from '{1}', subject '{2}'. {3}",
                message.MessageId,
                message.From,
                message.Subject,
                result));
        }
    }
}
