using InterceptorContext;

namespace BusinessRules.Antivirus.OnProcessedActions
{
    /// <summary>
    /// Writes the audit (detect log) entry of a message in which the anti-virus found something.
    /// </summary>
    public interface IDetectLoggingFacility<TMessage, TScanContext>
        where TMessage : class, IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
    {
        void LogAntivirusDetect(TScanContext scanContext);
    }
}
