/*
 * Sends a notification when a sender reaches the bulk limit, throttled per sender address by an
 * InfrequentDoer kept in a concurrent dictionary. Notify runs the send through that sender's doer.
 * Reset is called for in-limit messages and resets the doer. Sending builds an HTML email from the
 * template filled by the entity provider, mails it to the administrator and/or extra addresses,
 * and optionally writes the same text to the event log. EmailSendingSettings, NotificationList and
 * BulkMessagesFilteringSettings must be set before Notify, because they are read when a
 * notification is built.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Localizing;
using Common.Emailing;
using Common.UserScanExclusion;
using Enterprise.Common.Logging;
using Enterprise.Common.Mailing;
using Enterprise.Common.Threading;
using Enterprise.Notifications.Transformation;
using InterceptorContext;
using Configuration.SecurityForExchange;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.Notifications;

namespace BusinessRules.Antivirus.BulkMessagesFiltering
{
    public class BulkMessagesFilteringNotifier
    {
        /// <summary>
        /// One throttle per sender address, keyed by message.From.
        /// </summary>
        private readonly ConcurrentDictionary<string, InfrequentDoer> _infrequentDoers = new ConcurrentDictionary<string, InfrequentDoer>();

        private readonly IAsyncEmailSender _emailSender;
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private readonly IResourceProvider _resourceProvider;
        private readonly ITemplateTransformer _templateTransformer;
        private readonly IEventLogLogger _eventLogLogger;
        private readonly TimeSpan _notificationInterval;

        private readonly BusinessRules.Scanning.AntivirusFilterActionValueLocalizer _antivirusFilterActionValueLocalizer;

        /// <summary>
        /// These settings are read anew on each notification, so replacing them affects the next
        /// email sent.
        /// </summary>
        public IEmailSendingSettingsSubset EmailSendingSettings { get; set; }

        public INotificationListSubset5 NotificationList { get; set; }

        public IBulkMessagesFilteringSettings BulkMessagesFilteringSettings { get; set; }


        public BulkMessagesFilteringNotifier(IAsyncEmailSender emailSender,
            ICurrentTimeProvider currentTimeProvider,
            IResourceProvider resourceProvider,
            ITemplateTransformer templateTransformer,
            IEventLogLogger eventLogLogger,
            TimeSpan notificationInterval)
        {
            _emailSender = emailSender;
            _currentTimeProvider = currentTimeProvider;
            _resourceProvider = resourceProvider;
            _templateTransformer = templateTransformer;
            _eventLogLogger = eventLogLogger;
            _notificationInterval = notificationInterval;

            _antivirusFilterActionValueLocalizer = new BusinessRules.Scanning.AntivirusFilterActionValueLocalizer(_resourceProvider);
        }

        public void Notify(FilterAction appliedAction, IAntivirusTransportMessage message)
        {
            // GetOrAdd may run the factory more than once under contention, but only one doer is
            // stored per sender.
            var infrequentDoer = _infrequentDoers.GetOrAdd(message.From, _ => new InfrequentDoer(_notificationInterval, _currentTimeProvider, true));
            // The action is localized inside the lambda, so that work happens only when the doer
            // actually runs it.
            infrequentDoer.InfrequentDo(() => NotifyInternal(_antivirusFilterActionValueLocalizer.GetLocalizedString(appliedAction), message));
        }

        public void Reset(IAntivirusTransportMessage message)
        {
            InfrequentDoer infrequentDoer;
            // A sender that never triggered a notification has no doer, so there is nothing to
            // reset.
            if (_infrequentDoers.TryGetValue(message.From, out infrequentDoer))
            {
                infrequentDoer.Reset();
            }
        }

        private void NotifyInternal(string appliedAction, IAntivirusTransportMessage transportMessage)
        {
            var recipients = GetNotificationRecipients();

            // The email is built even without recipients, because the event-log entry reuses its
            // subject and body.
            var emailMessage = GetEmailMessage(recipients, appliedAction, transportMessage);

            if (recipients.Any())
            {
                _emailSender.AsyncSendEmail(emailMessage);
            }

            if (NotificationList.BulkMessagesFilteringNotificationSettings.DoSaveToEventLog)
            {
                // The event-log text is the notification subject, a newline, and the HTML body.
                _eventLogLogger.Write(emailMessage.Subject + Environment.NewLine + emailMessage.Body, EventSeverity.Warning,
                                      "AntivirusScanner", 1028);
            }
        }

        private IEmailMessage GetEmailMessage(IEnumerable<string> recipients, string appliedAction,
            IAntivirusTransportMessage transportMessage)
        {
            var template =
                _templateTransformer.Transform(
                    ResourcesStringsResourceProviderHelper.GetString_BulkMessagesFiltering_NotificationTemplate(_resourceProvider),
                    new BulkMessagesFilteringEntityProvider(_resourceProvider, BulkMessagesFilteringSettings.MaximumMailsCount, BulkMessagesFilteringSettings.PeriodInMinutes, appliedAction, transportMessage));

            var emailMessage = new EmailMessage
            {
                Subject = ResourcesStringsResourceProviderHelper.GetString_BulkMessagesFiltering_NotificationSubject(_resourceProvider),
                BodyType = EmailMessageBodyType.Html,
                Body = template
            };
            emailMessage.ToRecipients.AddRange(recipients);
            return emailMessage;
        }

        private IList<string> GetNotificationRecipients()
        {
            var recipients = new List<string>();
            if (NotificationList.BulkMessagesFilteringNotificationSettings.DoSendToAdministrator)
            {
                recipients.Add(EmailSendingSettings.AdministratorEmailAddress);
            }

            if (NotificationList.BulkMessagesFilteringNotificationSettings.DoSendToAdditionalAddresses)
            {
                recipients.AddRange(NotificationList.BulkMessagesFilteringNotificationSettings.AdditionalAddresses.GetEmails());
            }
            // Blank entries are dropped, for example an administrator address that was never
            // filled in.
            return recipients.Where(email => email.IsNotBlank()).ToList();
        }
    }
}
