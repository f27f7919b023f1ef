using System.Collections.Generic;
using Enterprise.Common.Mailing;
using InterceptorContext;

namespace BusinessRules.Antivirus.Notification
{
    /// <summary>
    /// Builds the notification e-mail about one object the anti-virus found in a message.
    /// </summary>
    public interface IAntivirusNotificationBuilder<TMessage, TScanContext>
        where TMessage : class, IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
    {
        IEmailMessage CreateMessage(TScanContext context, ScannedObjectDescription processedObject, IEnumerable<string> addresses, string subjectTemplate, string bodyTemplate);
    }
}
