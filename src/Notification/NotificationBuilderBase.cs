/*
 * Renders a notification email from subject and body templates through one entity value provider,
 * for the derived notification builders.
 */
using Enterprise.Common.Collections;
using Enterprise.Common.Mailing;
using Enterprise.Notifications;
using Enterprise.Notifications.Transformation;
using System.Collections.Generic;

namespace BusinessRules.Antivirus.Notification
{
    public abstract class NotificationBuilderBase
    {
        private readonly ITemplateTransformer _templateTransformer;

        protected NotificationBuilderBase(ITemplateTransformer templateTransformer)
        {
            _templateTransformer = templateTransformer;
        }

        /// <summary>
        /// The subject and body are transformed with the same provider, so a placeholder resolves
        /// to the same value in both. The recipients are added as given, and the body type is
        /// always HTML.
        /// </summary>
        protected IEmailMessage CreateMessage(IEntityValueProvider entityValueProvider, IEnumerable<string> addresses, string subjectTemplate, string bodyTemplate)
        {
            var message = new EmailMessage();

            message.ToRecipients.AddRange(addresses);
            message.Subject = _templateTransformer.Transform(subjectTemplate, entityValueProvider);
            message.Body = GenerateBody(entityValueProvider, bodyTemplate);
            message.BodyType = EmailMessageBodyType.Html;

            return message;
        }

        /// <summary>
        /// Only the body goes through the formatter; the subject is used exactly as transformed.
        /// </summary>
        private string GenerateBody(IEntityValueProvider valueProvider, string bodyTemplate)
        {
            var body = _templateTransformer.Transform(bodyTemplate, valueProvider);
            return MessageBodyFormatter.FormatBodyToAvoidKnownBugs(body);
        }
    }
}
