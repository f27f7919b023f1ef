/*
 * Exposes the mailbox, database, file and folder names, the original headers and the localized
 * antivirus verdict of a VSAPI-scanned message as named entity values for notification templates.
 * These values are layered over a base entity provider, and all of them are read from the scan
 * context once, in the constructor.
 */
using System.Collections.Generic;
using Common.Emailing;
using Enterprise.Common.Localizing;
using Enterprise.Notifications;
using Enterprise.Notifications.Providers;
using BusinessRules.Scanning;

namespace BusinessRules.Antivirus.Notification
{
    public sealed class AntivirusVsapiMessageEntityProvider : EntitiesProviderAggregatorWrapper
    {
        private const string MailboxName = "MAILBOX_NAME";
        private const string DatabaseName = "DATABASE_NAME";
        private const string FileName = "FILE_NAME";
        private const string FolderName = "FOLDER_NAME";
        private const string Headers = "HEADERS";
        private const string Verdict = "VERDICT";

        /// <summary>
        /// Headers are turned into notification text and the verdict enum is localized through the
        /// resource provider. These values are computed here at construction time, not when a
        /// template later asks for them.
        /// </summary>
        public AntivirusVsapiMessageEntityProvider(IEntityValueProvider baseProvider, IVsapiMessageScanContext context, IResourceProvider resourceProvider)
            : base(baseProvider, new Dictionary<string, string>
                               {
                                   {MailboxName, context.Message.MailboxName},
                                   {DatabaseName, context.Message.DatabaseName},
                                   {FileName, context.Message.FileName},
                                   {FolderName, context.Message.FolderName},
                                   {Headers, context.Message.OriginalHeaders.ToNotificationText()},
                                   {Verdict, AttributeBasedEnumValueLocalizer<BusinessRulesAntivirusVerdict>.GetLocalizedValue(context.AntivirusVerdict, resourceProvider)}
                               }){}
    }
}
