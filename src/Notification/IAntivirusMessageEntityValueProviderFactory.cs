using Enterprise.Notifications;
using InterceptorContext;

namespace BusinessRules.Antivirus.Notification
{
    /// <summary>
    /// Creates the provider of the template entity values of one scanned message.
    /// </summary>
    public interface IAntivirusMessageEntityValueProviderFactory<TMessage, TScanContext>
        where TMessage : class, IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
    {
        IEntityValueProvider CreateValueProvider(TScanContext context);
    }
}
