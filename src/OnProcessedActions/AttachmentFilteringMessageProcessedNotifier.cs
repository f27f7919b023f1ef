/*
 * Sends notifications when attachment filtering was enabled for a transport message and detected
 * something. Templated emails go to the administrator, additional addresses, recipients and
 * sender. The rendered text goes to the product log, and optionally to the event log and a KSC
 * dangerous-attachment event. EmailSendingSettings and NotificationList must be assigned before
 * HandleProcessedMessage runs. A sender who is also a recipient can receive both the recipient
 * email and the sender email, because the sender is not checked against the recipient list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BusinessRules.Antivirus.Notification;
using BusinessRules.Scanning;
using BusinessRules.Scanning.AcceptedDomains;
using Common.Emailing;
using Enterprise.Common.Mailing;
using Configuration.SecurityForExchange.Notifications;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Notifications.Notifiers;
using InterceptorContext;
using Kse.Ksc.Integration.Interfaces;

namespace BusinessRules.Antivirus.OnProcessedActions
{
    public sealed class AttachmentFilteringMessageProcessedNotifier
    {
        private readonly IAsyncEmailSender _emailSender;
        private readonly ILogWriter _eventLogWriter;
        private readonly ILogWriter _productLogWriter;
        private readonly IKseProductSpecificKscEventsNotifier _kscEventsNotifier;
        private readonly IComponentLogger _logger;
        private readonly IRecipientNotificationAddressListProvider<IAntivirusTransportMessage> _recipientNotificationAddressListProvider;
        private readonly IAttachmentFilteringNotificationBuilder _generalMessageBuilder;
        private readonly IAcceptedDomainsProvider _acceptedDomainsProvider;

        public AttachmentFilteringMessageProcessedNotifier(IAsyncEmailSender emailSender, 
            ILogWriter eventLogWriter, 
            IAttachmentFilteringNotificationBuilder generalMessageBuilder,
            IRecipientNotificationAddressListProvider<IAntivirusTransportMessage> recipientNotificationAddressListProvider,
            ILogWriter productLogWriter, 
            IComponentLogger logger, 
            IAcceptedDomainsProvider acceptedDomainsProvider,
            IKseProductSpecificKscEventsNotifier kscEventsNotifier)
        {
            _emailSender = emailSender;
            _eventLogWriter = eventLogWriter;
            _generalMessageBuilder = generalMessageBuilder;
            _productLogWriter = productLogWriter;
            _logger = logger;
            _acceptedDomainsProvider = acceptedDomainsProvider;
            _kscEventsNotifier = kscEventsNotifier;
            _recipientNotificationAddressListProvider = recipientNotificationAddressListProvider;
        }

        #region Properties: settings

        /// <summary>
        /// Email sending settings.
        /// </summary>
        public Configuration.SecurityForExchange.IEmailSendingSettingsSubset EmailSendingSettings { get; set; }

        /// <summary>
        /// Notification list settings.
        /// </summary>
        public Configuration.SecurityForExchange.Notifications.INotificationListSubset5 NotificationList { get; set; }

        #endregion

        #region Methods: public

        /// <summary>
        /// Handles processed message scan context.
        /// </summary>
        public void HandleProcessedMessage(IAntivirusTransportMessageScanContext scanContext)
        {
            // Exceptions from the filtering check or from sending are passed to the component
            // logger through CriticalExceptionSafeHandle.
            ExceptionHandling.CriticalExceptionSafeHandle(
                () =>
                    {
                        if (scanContext.IsAttachmentFilteringEnabledAndDetected())
                        {
                            SendAttachmentFilteringNotification(scanContext);
                        }
                    },
                it => _logger.WriteException(it));
        }

        #endregion

        #region Methods: private

        private void SendAttachmentFilteringNotification(IAntivirusTransportMessageScanContext scanContext)
        {
            // One settings object supplies the per-audience templates and the event-log switch
            // used throughout this method.
            IProcessedEmailNotificationSettings settings = NotificationList.AttachmentFilteringEmailNotificationSettings;

            // Administrator and additional addresses are not filtered for internal-only delivery.
            // Only blank entries are dropped, later in SendMessage.
            SendNotificationIfEnabled(scanContext, settings.AdministratorEmailMessageSettings, EmailHelper.SplitRecipients(EmailSendingSettings.AdministratorEmailAddress));
            SendNotificationIfEnabled(scanContext, settings.AdditionalAddressesEmailMessageSettings, EmailHelper.SplitRecipients(settings.AdditionalAddressesEmailMessageSettings.AdditionalAddresses));
            // Recipients pass through the internal-only filter. Unlike the antivirus notifier,
            // addresses that are filtered out are not logged.
            SendNotificationIfEnabled(scanContext, settings.ReceiversEmailMessageSettings, GetAllowedToBeNotifiedAddresses(_recipientNotificationAddressListProvider.GetNotificationRecipients(scanContext.Message)));
            // The sender is wrapped in a one-element sequence so the same filter applies. An
            // external sender is dropped when internal-only delivery is on.
            SendNotificationIfEnabled(scanContext, settings.SenderEmailMessageSettings, GetAllowedToBeNotifiedAddresses(new[] { scanContext.Message.SentRepresentingEmailAddress }));
            // The log text comes from the administrator templates and is written whether or not
            // any email was enabled.
            WriteToAllLogs(settings, GetLogMessage(scanContext, settings.AdministratorEmailMessageSettings));
        }

        /// <summary>
        /// The Where is lazy, so IsAddressInternal runs only when SendMessage enumerates the
        /// sequence, and that happens only if the notification kind is enabled.
        /// </summary>
        private IEnumerable<string> GetAllowedToBeNotifiedAddresses(IEnumerable<string> addresses)
        {
            // When internal-only delivery is off, every address passes, blanks included.
            // SendMessage removes blanks afterwards.
            return addresses.Where(
                address => !NotificationList.SendNotificationsToInternalUsersOnly || _acceptedDomainsProvider.IsAddressInternal(address));
        }

        private void SendNotificationIfEnabled(IAntivirusTransportMessageScanContext scanContext, Enterprise.Configuration.Subsets.Notifications.IEmailMessageSettings settings, IEnumerable<string> addresses)
        {
            // A disabled notification kind skips both the address filtering and the send.
            if(settings.IsEnabled)
            {
                SendMessage(scanContext, addresses, settings);
            }
        }

        private void SendMessage(IAntivirusTransportMessageScanContext context, IEnumerable<string> addresses, Enterprise.Configuration.Subsets.Notifications.IEmailMessageSettings templateSettings)
        {
            // If the list is empty after blanks are removed, for example because the administrator
            // address is unset, nothing is sent.
            var addressesArray = addresses.Where(address => address.IsNotBlank()).ToArray();
            if(!addressesArray.Any())
            {
                return;
            }

            // The builder renders the subject and body templates for this context, and the
            // resulting message is handed to the email sender.
            _emailSender.AsyncSendEmail(_generalMessageBuilder.CreateMessage(context, addressesArray, templateSettings.SubjectTemplate, templateSettings.BodyTemplate));
        }

        private string GetLogMessage(IAntivirusTransportMessageScanContext scanContext, Enterprise.Configuration.Subsets.Notifications.IEmailMessageSettings templateSettings)
        {
            // The message is built with an empty recipient array only to render text for the log.
            IEmailMessage source = _generalMessageBuilder.CreateMessage(scanContext, new string[0], templateSettings.SubjectTemplate, templateSettings.BodyTemplate);
            return BuildLogMessage(source);
        }

        private void WriteToAllLogs(IProcessedEmailNotificationSettings settings, string message)
        {
            // The event log entry and the KSC dangerous-attachment event both depend on
            // DoSaveToEventLog. The product log is always written.
            if (settings.DoSaveToEventLog)
            {
                _eventLogWriter.Write(message);
                _kscEventsNotifier.NotifyEvent(_kscEventsNotifier.KscEventSettingsFactory
                    .CreateDangerousAttachmentDetectedEventSettings().ToKscEventWithDescription(message));
            }

            _productLogWriter.Write(message);
        }

        private static string BuildLogMessage(IEmailMessage source)
        {
            // The subject and body are each followed by a newline.
            return source.Subject + Environment.NewLine + source.Body + Environment.NewLine;
        }

        #endregion
    }
}
