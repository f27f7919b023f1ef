/*
 * Handles the outcome of an antivirus scan of a message. For any verdict other than Clean it
 * writes an advanced detect log entry. Then, if the scan found an infected or suspected object, it
 * sends templated emails to the administrator, additional addresses, recipients and sender, and
 * writes the rendered text to the logs. EmailSendingSettings and NotificationList must be assigned
 * before HandleProcessedMessage runs. Subclasses can skip messages by overriding
 * ShouldBeProcessedByAntivirus.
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
using Enterprise.Notifications.Providers;
using InterceptorContext;
using Kse.Ksc.Integration.Interfaces;

namespace BusinessRules.Antivirus.OnProcessedActions
{
    public class AntivirusMessageProcessedNotifier<TMessage, TScanContext>
        where TMessage : class, IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
    {
        private readonly IAsyncEmailSender _emailSender;
        private readonly ILogWriter _eventLogWriter;
        private readonly IKseProductSpecificKscEventsNotifier _kscEventsNotifier;
        private readonly IAntivirusNotificationBuilder<TMessage, TScanContext> _generalMessageBuilder;
        private readonly IComponentLogger _logger;
        private readonly IDetectLoggingFacility<TMessage, TScanContext> _advancedLoggingFacility;
        private readonly ILogWriter _productLogWriter;
        private readonly IRecipientNotificationAddressListProvider<TMessage> _recipientNotificationAddressListProvider;
        private readonly IAcceptedDomainsProvider _acceptedDomainsProvider;

        public AntivirusMessageProcessedNotifier(
            IAsyncEmailSender emailSender,
            ILogWriter eventLogWriter,
            IKseProductSpecificKscEventsNotifier kscEventsNotifier,
            IAntivirusNotificationBuilder<TMessage, TScanContext> generalMessageBuilder,
            IRecipientNotificationAddressListProvider<TMessage> recipientNotificationAddressListProvider,
            ILogWriter productLogWriter,
            IComponentLogger logger,
            IDetectLoggingFacility<TMessage, TScanContext> advancedLoggingFacility,
            IAcceptedDomainsProvider acceptedDomainsProvider)
        {
            _emailSender = emailSender;
            _eventLogWriter = eventLogWriter;
            _generalMessageBuilder = generalMessageBuilder;
            _productLogWriter = productLogWriter;
            _logger = logger;
            _advancedLoggingFacility = advancedLoggingFacility;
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
        public void HandleProcessedMessage(TScanContext scanContext)
        {
            // Exceptions raised while handling go through CriticalExceptionSafeHandle, and the
            // handler writes them to the component logger.
            ExceptionHandling.CriticalExceptionSafeHandle(
                () =>
                    {
                        if (ShouldBeProcessedByAntivirus(scanContext))
                        {
                            // Detect logging depends on the verdict, while the notification step
                            // below always runs. That step then sends nothing unless an Infected
                            // or Suspected object is present in the context.
                            if (scanContext.AntivirusVerdict != BusinessRulesAntivirusVerdict.Clean)
                            {
                                _advancedLoggingFacility.LogAntivirusDetect(scanContext);
                            }
                            SendAntivirusFilteringNotifications(scanContext);
                        }
                    },
                it => _logger.WriteException(it));
        }

        #endregion

        #region Methods: protected
        
        /// <summary>
        /// Determines if a message should be scanned by antivirus.
        /// </summary>
        protected virtual bool ShouldBeProcessedByAntivirus(TScanContext scanContext)
        {
            // Because the default is true, every scanned message is handled unless a subclass
            // narrows this.
            return true;
        }

        #endregion

        #region Methods: private

        private void SendAntivirusFilteringNotifications(TScanContext scanContext)
        {
            // Infected and Suspected objects both use the infected-email notification settings.
            ProcessTypedObjectNotification(scanContext, NotificationList.InfectedEmailNotificationSettings, processedObject => processedObject.ObjectType == ScannedObjectType.Infected || processedObject.ObjectType == ScannedObjectType.Suspected);
        }

        private void ProcessTypedObjectNotification(TScanContext scanContext, IProcessedEmailNotificationSettings settings, Func<ScannedObjectDescription, bool> selectObjectType)
        {
            // Only the first matching object drives the notifications. For example, a message with
            // three infected attachments produces one set of emails describing the first of them.
            // With no match, nothing is sent and nothing is logged.
            ScannedObjectDescription processedObject = scanContext.Objects.FirstOrDefault(selectObjectType);
            if (processedObject != null)
            {
                SendObjectNotification(scanContext, settings, processedObject);
            }
        }

        private void SendObjectNotification(TScanContext scanContext, IProcessedEmailNotificationSettings settings, ScannedObjectDescription processedObject)
        {
            // Administrator and additional addresses skip the internal-only filter. Only the
            // recipient and sender notifications go through SendNotificationIfRequired, which
            // applies it.
            ProcessMessageSend(scanContext, processedObject, settings.AdministratorEmailMessageSettings, EmailHelper.SplitRecipients(EmailSendingSettings.AdministratorEmailAddress));
            ProcessMessageSend(scanContext, processedObject, settings.AdditionalAddressesEmailMessageSettings, EmailHelper.SplitRecipients(settings.AdditionalAddressesEmailMessageSettings.AdditionalAddresses));
            // The recipient list is fetched here and again in SendNotificationToSenderIfNeeded,
            // which uses it to avoid notifying the sender twice.
            SendNotificationIfRequired(scanContext, processedObject, settings.ReceiversEmailMessageSettings, _recipientNotificationAddressListProvider.GetNotificationRecipients(scanContext.Message).ToArray());
            SendNotificationToSenderIfNeeded(scanContext, settings, processedObject);
            // The log text is rendered from the administrator templates and written even when
            // every email kind is disabled.
            WriteToAllLogs(settings, GetLogMessage(scanContext, processedObject, settings.AdministratorEmailMessageSettings));
        }

        private void SendNotificationToSenderIfNeeded(TScanContext scanContext, IProcessedEmailNotificationSettings settings, ScannedObjectDescription processedObject)
        {
            string sender = scanContext.Message.SentRepresentingEmailAddress;
            // The match ignores case. For example, if the sender is alice@corp and the
            // notification recipients include ALICE@corp, the sender email is skipped, but only
            // while recipient notifications are enabled.
            bool receiverSettingsEnabledAndSenderIsAlreadyReceiver = settings.ReceiversEmailMessageSettings.IsEnabled && _recipientNotificationAddressListProvider.GetNotificationRecipients(scanContext.Message).Contains(sender, StringComparison.OrdinalIgnoreCase);
            
            // do not send notifications to message sender twice if he is a notification recipient and notification to recipients are enabled
            if (receiverSettingsEnabledAndSenderIsAlreadyReceiver)
            { return; }

            SendNotificationIfRequired(scanContext, processedObject, settings.SenderEmailMessageSettings, sender);
        }

        /// <summary>
        /// The params array lets a single sender address be passed directly. Blank addresses are
        /// dropped. When SendNotificationsToInternalUsersOnly is set, addresses that the accepted
        /// domains provider does not report as internal are dropped too. For example, with
        /// internal-only on, [a@corp, b@ext] sends to a@corp and logs b@ext.
        /// </summary>
        private void SendNotificationIfRequired(TScanContext scanContext, ScannedObjectDescription processedObject, Enterprise.Configuration.Subsets.Notifications.IEmailMessageSettings settings, params string[] addresses)
        {
            //filter addresses to pass only internal ones if required
            string[] allowedToBeNotifiedAddresses = addresses.Where(
                address => address.IsNotBlank() && (!NotificationList.SendNotificationsToInternalUsersOnly || _acceptedDomainsProvider.IsAddressInternal(address))).ToArray();

            // Filtering and the verbose log below happen even if this notification kind is
            // disabled, because ProcessMessageSend checks IsEnabled.
            ProcessMessageSend(scanContext, processedObject, settings, allowedToBeNotifiedAddresses);

            //write log if someone was filtered out
            string[] forbiddenForNotificationAddresses = addresses.Except(allowedToBeNotifiedAddresses).ToArray();
            // Except is a set difference, so a repeated address appears only once in the log text.
            if(forbiddenForNotificationAddresses.Any())
            {
                _logger.WriteVerbose("Notification to " + EmailHelper.JoinRecipients(forbiddenForNotificationAddresses) + " was not sent because this address(es) is external to your organization AND product administrator selected not to send notifications to external users.");
            }
        }

        private void ProcessMessageSend(TScanContext scanContext, ScannedObjectDescription processedObject, Enterprise.Configuration.Subsets.Notifications.IEmailMessageSettings settings, IEnumerable<string> addresses)
        {
            // The IsEnabled switch is the only gate for administrator and additional-address
            // emails.
            if (settings.IsEnabled)
            {
                SendMessage(scanContext, processedObject, addresses, settings);
            }
        }

        private void SendMessage(TScanContext context, ScannedObjectDescription processedObject, IEnumerable<string> addresses, Enterprise.Configuration.Subsets.Notifications.IEmailMessageSettings templateSettings)
        {
            // Blanks are removed here as well, because administrator and additional lists arrive
            // unfiltered. If no address is left, no message is built or sent.
            var addressesArray = addresses.Where(address => address.IsNotBlank()).ToArray();
            if (!addressesArray.Any())
            {
                return;
            }

            // The builder renders the subject and body templates against the scan context and the
            // processed object for the collected addresses.
            _emailSender.AsyncSendEmail(_generalMessageBuilder.CreateMessage(context, processedObject, addressesArray, templateSettings.SubjectTemplate, templateSettings.BodyTemplate));
        }

        private string GetLogMessage(TScanContext scanContext, ScannedObjectDescription processedObject, Enterprise.Configuration.Subsets.Notifications.IEmailMessageSettings templateSettings)
        {
            // The message is built with no recipients purely to render the subject and body for
            // logging.
            IEmailMessage source = _generalMessageBuilder.CreateMessage(scanContext, processedObject, new string[0], templateSettings.SubjectTemplate, templateSettings.BodyTemplate);
            return BuildLogMessage(source);
        }

        private void WriteToAllLogs(IProcessedEmailNotificationSettings settings, string message)
        {
            // The event log entry and the KSC dangerous-object event are both controlled by
            // DoSaveToEventLog. The product log below is written in every case.
            if (settings.DoSaveToEventLog)
            {
                _eventLogWriter.Write(message);
                _kscEventsNotifier.NotifyEvent(_kscEventsNotifier.KscEventSettingsFactory
                    .CreateDangerousObjectDetectedEventSettings().ToKscEventWithDescription(message));
            }

            _productLogWriter.Write(message);
        }

        private static string BuildLogMessage(IEmailMessage source)
        {
            // For example, subject "S" and body "B" give "S", a newline, "B" and a trailing
            // newline.
            return source.Subject + Environment.NewLine + source.Body + Environment.NewLine;
        }

        #endregion
    }
}
