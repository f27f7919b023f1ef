using System.Collections.Generic;
using InterceptorContext;

namespace BusinessRules.Antivirus.Notification
{
    /// <summary>
    /// Gives the recipient addresses of a message that are to receive a notification.
    /// </summary>
    public interface IRecipientNotificationAddressListProvider<TMessage>
        where TMessage : class, IMessage
    {
        IEnumerable<string> GetNotificationRecipients(TMessage message);
    }
}
