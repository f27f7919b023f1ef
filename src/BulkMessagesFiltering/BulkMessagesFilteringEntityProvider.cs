/*
 * Provides the named values substituted into the bulk-filtering notification template: the applied
 * action, the message's sender, recipients, ID and subject, and the limit and period. These values
 * are layered over the environment entities supplied through the resource provider.
 */
using System.Collections.Generic;
using Enterprise.Common.Localizing;
using Enterprise.Notifications;
using Enterprise.Notifications.Providers;
using InterceptorContext;

namespace BusinessRules.Antivirus.BulkMessagesFiltering
{
    public class BulkMessagesFilteringEntityProvider: EntitiesProviderAggregatorWrapper
    {
        private const string Action = "ACTION";
        private const string Sender = "FROM";
        private const string To = "TO";
        private const string MessageId = "MESSAGE_ID";
        private const string Subject = "SUBJECT";
        private const string BulkLimit = "BULK_LIMIT";
        private const string BulkPeriod = "BULK_PERIOD";

        /// <summary>
        /// The dictionary keys are the placeholder names. The limit and period are turned into
        /// strings with int.ToString.
        /// </summary>
        public BulkMessagesFilteringEntityProvider(IResourceProvider resourceProvider, int bulkLimit, int bulkLimitPeriod, string action, IAntivirusTransportMessage transportMessage)
            : base(new EnvironmentEntityProvider(new EmptyEntitiesProvider(), resourceProvider),
                new Dictionary<string, string>
                {
                    { Action, action },
                    { Sender, transportMessage.From },
                    { To, transportMessage.To },
                    { MessageId, transportMessage.MessageId },
                    { Subject, transportMessage.Subject },
                    { BulkLimit, bulkLimit.ToString() },
                    { BulkPeriod, bulkLimitPeriod.ToString() }
                })
        {
        }
    }
}
