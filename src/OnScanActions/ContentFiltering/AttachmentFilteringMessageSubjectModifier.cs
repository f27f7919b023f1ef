/*
 * Puts subject prefixes on a scanned message when attachment filtering is enabled and has detected
 * something. Each triggered rule with DoAddSubjectPrefix set adds its SubjectPrefix. A prefix is
 * added only if the subject does not already contain it, so repeated or shared prefixes do not
 * pile up.
 */
using System.Linq;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Enterprise.Common.Collections;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnScanActions.ContentFiltering
{
    public sealed class AttachmentFilteringMessageSubjectModifier
    {
        public static void OnMessageScanned(IAntivirusTransportMessageScanContext messageScanContext)
        {
            if (!messageScanContext.IsAttachmentFilteringEnabledAndDetected())
            {
                return;
            }

            // The query is lazy and runs once, inside ForEach, in rule order.
            var prefixes = messageScanContext.TriggeredRules
                                              .Where(rule => rule.DoAddSubjectPrefix)
                                              .Select(rule => rule.SubjectPrefix);
            // Each prefix goes to the front, so later rules end up leftmost. Prefixes "[A]" then
            // "[B]" turn "Hi" into "[A] Hi" and then "[B] [A] Hi".
            prefixes.ForEach(prefix => { PrependMessageSubject(messageScanContext.Message, prefix); });
        }

        private static void PrependMessageSubject(IMessage message, string textToPrepend)
        {
            // string.Contains is ordinal and looks anywhere in the subject, so a prefix that
            // already appears mid-subject, or in other letter case, is treated as present or
            // absent on those terms.
            if (!message.Subject.Contains(textToPrepend))
            {
                message.Subject = textToPrepend + " " + message.Subject;
            }
        }
    }
}
