// Stand-in for the namespace BusinessRules.Scanning.Transport of the maker's shared pipeline library.
using Common.Emailing;
using Enterprise.Common.Utilities;
using InterceptorContext;

namespace BusinessRules.Scanning.Transport
{
    /// <summary>The fallback processor of the transport: also marks the message with the NoStatus status header.</summary>
    public class TransportFallbackProcessor<TMessage> : FallbackProcessor<TMessage>
        where TMessage : IMessage
    {
        private readonly string _interceptorStatusHeaderName;

        public TransportFallbackProcessor(FilterAction fallbackObjectAction, string interceptorStatusHeaderName)
            : base(fallbackObjectAction)
        {
            _interceptorStatusHeaderName = interceptorStatusHeaderName;
        }

        public override void Handle(ProcessorTask<TMessage> task)
        {
            base.Handle(task);
            task.Message.AddHeaders(new MessageHeader(_interceptorStatusHeaderName, InterceptorStatus.NoStatus.TryGet()));
        }
    }
}
