/*
 * Adds attachments to a scanned transport message and builds a length-capped, comma-joined list of
 * keyword detections. Both helpers work only on the scan context passed to them.
 */
using System.Linq;
using Enterprise.Common.Collections;
using InterceptorContext;

namespace BusinessRules.Antivirus
{
    public static class AntivirusTransportMessageScanContextExtensions
    {
        private const string StringEnding = "...";
        private const int JoinedKeywordsStringMaxLength = 100;

        public static void AddAttachment(this IAntivirusTransportMessageScanContext context, AttachmentToAddInfo attachmentToAddInfo)
        {
            // Replaces the whole array so that any queued attachment with the same name (compared
            // with !=, so case-sensitive) is dropped, and the new one is appended last; names stay
            // unique.
            context.Message.AttachmentsToAdd = context.Message.AttachmentsToAdd
                                                       .Where(attachment => attachment.Name != attachmentToAddInfo.Name)
                                                       .Concat(attachmentToAddInfo.Yield())
                                                       .ToArray();
        }

        public static string GetJoinedKeywords(this IAntivirusTransportMessageScanContext context)
        {
            var keywords = context.KeywordDetects.JoinToString(",");

            if (keywords.Length <= JoinedKeywordsStringMaxLength)
                return keywords;

            // Keeps the total at exactly the maximum: 100 - 3 = 97 characters plus "..." gives
            // 100. A 150-character list becomes its first 97 characters followed by "...".
            return keywords.Substring(0, JoinedKeywordsStringMaxLength - StringEnding.Length) + StringEnding;
        }
    }
}
