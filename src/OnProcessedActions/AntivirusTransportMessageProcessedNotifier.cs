/*
 * Transport-level variant of the antivirus processed-message notifier. It hands every dependency
 * unchanged to the base class and adds only one decision of its own: whether a message takes the
 * antivirus path. That decision is read from the scan context's IsAntivirusScanningEnabled flag
 * and not from the message or its scan results.
 */
using BusinessRules.Antivirus.Notification;
using BusinessRules.Scanning;
using BusinessRules.Scanning.AcceptedDomains;
using Common.Emailing;
using Enterprise.Common.Logging;
using Enterprise.Notifications.Notifiers;
using Renvilia.Solveno.Integration.Interfaces;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnProcessedActions
{
    public sealed class AntivirusTransportMessageProcessedNotifier 
                : AntivirusMessageProcessedNotifier<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext>
    {
        /// <summary>
        /// eventLogWriter and productLogWriter share the type ILogWriter, so only their positions
        /// in the base call tell them apart, and swapping the two arguments would still compile.
        /// </summary>
        public AntivirusTransportMessageProcessedNotifier(
                                                          IAsyncEmailSender emailSender,
                                                          ILogWriter eventLogWriter,
                                                          IRenviliaProductSpecificSolvenoEventsNotifier solvenoEventsNotifier, 
                                                          IAntivirusNotificationBuilder<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext> generalMessageBuilder,
                                                          IRecipientNotificationAddressListProvider<IAntivirusTransportMessage> recipientNotificationAddressListProvider,
                                                          ILogWriter productLogWriter, IComponentLogger logger, IDetectLoggingFacility<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext> advancedLoggingFacility, IAcceptedDomainsProvider acceptedDomainsProvider)
            : base(
                   emailSender,
                   eventLogWriter,
                   solvenoEventsNotifier,
                   generalMessageBuilder,
                   recipientNotificationAddressListProvider, productLogWriter,
                   logger,
                   advancedLoggingFacility,
                   acceptedDomainsProvider)
        {
        }

        /// <summary>
        /// The answer depends only on the context flag and not on whether anything was detected.
        /// </summary>
        protected override bool ShouldBeProcessedByAntivirus(IAntivirusTransportMessageScanContext scanContext)
        {
            return scanContext.IsAntivirusScanningEnabled;
        }
    }
}
