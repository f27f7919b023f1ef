/*
 * Chooses notification recipients for a Vsapi message.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Emailing;
using Enterprise.Common.Collections;
using InterceptorContext;

namespace BusinessRules.Antivirus.Notification
{
    public sealed class VsapiMessageRecipientNotificationAddressListProvider : IRecipientNotificationAddressListProvider<IVsapiMessage>
    {
        /// <summary>
        /// When ReceivedByEmailAddress is null or empty, the result is the To recipients followed
        /// by the Cc recipients, split by the helper. Otherwise only ReceivedByEmailAddress is
        /// returned, as a one-item sequence, and To and Cc are ignored.
        /// </summary>
        public IEnumerable<string> GetNotificationRecipients(IVsapiMessage message)
        {
            if (string.IsNullOrEmpty(message.ReceivedByEmailAddress))
            {
                return EmailHelper.SplitRecipients(message.To)
                    .Concat(EmailHelper.SplitRecipients(message.Cc));
            }

            return message.ReceivedByEmailAddress.Yield();
        }
    }
}
