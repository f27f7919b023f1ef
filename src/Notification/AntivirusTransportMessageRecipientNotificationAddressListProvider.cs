/*
 * Gives the notification recipients for a transport message as all of its recipient addresses.
 */
using System.Collections.Generic;
using InterceptorContext;

namespace BusinessRules.Antivirus.Notification
{
    public sealed class AntivirusTransportMessageRecipientNotificationAddressListProvider
        : IRecipientNotificationAddressListProvider<IAntivirusTransportMessage>
    {
        public IEnumerable<string> GetNotificationRecipients(IAntivirusTransportMessage message)
        {
            // Delegates straight to the message, with no filtering or de-duplication here.
            return message.GetAllRecipientEmailAddresses();
        }
    }
}
