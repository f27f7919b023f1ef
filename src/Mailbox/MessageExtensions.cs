/*
 * Gives a Vsapi message the list of addresses it was delivered to.
 */
using System.Collections.Generic;
using InterceptorContext;

namespace BusinessRules.Antivirus.Mailbox
{
    public static class MessageExtensions
    {
        public static IEnumerable<string> GetRecipientAddresses(this IVsapiMessage message)
        {
            // Always returns exactly two entries, in this order. Either entry may be null or
            // empty, and the two may be equal, because nothing here filters them.
            return new[] {message.ReceivedByEmailAddress, message.MailboxName};
        }
    }
}
