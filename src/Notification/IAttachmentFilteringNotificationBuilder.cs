using System.Collections.Generic;
using Enterprise.Common.Mailing;

namespace BusinessRules.Antivirus.Notification
{
    /// <summary>
    /// Builds the notification e-mail about a message on which attachment filtering triggered.
    /// </summary>
    public interface IAttachmentFilteringNotificationBuilder
    {
        IEmailMessage CreateMessage(IAntivirusTransportMessageScanContext context, IEnumerable<string> addresses, string subjectTemplate, string bodyTemplate);
    }
}
