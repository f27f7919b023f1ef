using System;
using System.Collections.Generic;
using Enterprise.Common.Localizing;
using Enterprise.Notifications;
using Enterprise.Notifications.Providers;
using InterceptorContext;
using Resources.Strings;

namespace BusinessRules.Antivirus.Notification
{
    /// <summary>
    /// Adds the values of one scanned message (sender, recipients, subject, id, submit time,
    /// backup status) on top of the wrapped provider's entities.
    /// </summary>
    public sealed class AntivirusMessageEntityProvider<TMessage, TScanContext> : EntitiesProviderAggregatorWrapper
        where TMessage : class, IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
    {
        private const string From = "FROM";
        private const string Sender = "SENDER";
        private const string Recipients = "RECIPIENTS";
        private const string Subject = "SUBJECT";
        private const string MessageId = "MESSAGE_ID";
        private const string SubmitTime = "SUBMIT_TIME";
        private const string BackupStatus = "BACKUP_STATUS";

        /// <summary>
        /// The values are captured when the provider is created. The subject is the one the
        /// message had before the scan, so an added prefix does not show.
        /// </summary>
        public AntivirusMessageEntityProvider(IEntityValueProvider baseProvider, TScanContext context, IResourceProvider resourceProvider, IFormatProvider regionalSettingsCulture)
            : base(baseProvider, new Dictionary<string, string>
                {
                    {From, context.Message.From},
                    {Sender, context.Message.SentRepresentingEmailAddress},
                    {Recipients, context.Message.AllRecipientEmailAddresses},
                    {Subject, context.OriginalSubject},
                    {MessageId, context.Message.MessageId},
                    {SubmitTime, FormatSubmitTime(context.Message.SubmitTime, regionalSettingsCulture)},
                    {BackupStatus, context.WasBackuped ? resourceProvider.GetString_Antivirus_Notification_MessageBackuped() : resourceProvider.GetString_Antivirus_Notification_MessageNotBackuped()}
                })
        {
        }

        /// <summary>
        /// An unset submit time gives an empty text rather than the year-one date.
        /// </summary>
        private static string FormatSubmitTime(DateTime submitTime, IFormatProvider regionalSettingsCulture)
        {
            return submitTime != default(DateTime) ? submitTime.ToString(regionalSettingsCulture) : string.Empty;
        }
    }
}
