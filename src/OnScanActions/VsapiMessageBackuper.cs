/*
 * Overrides the hooks of AntivirusBackuperBase for VSAPI mailbox message parts. Besides the backup
 * decision and the log text, it fills quarantine metadata with the sender, recipients, file name,
 * mailbox path, verdict, threats and part type. Recipients given as legacy Exchange DNs instead of
 * email addresses are looked up in the global catalog. Lookup failures are logged, and the
 * original value is kept.
 */
using System;
using System.Linq;
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.Antivirus;
using Common.Emailing;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.ActiveDirectory;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using BackupServices.ClientFacade.QuarantineBackupMetadata;

namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class VsapiMessageBackuper : AntivirusBackuperBase<IVsapiMessage, IVsapiMessageScanContext, IMailboxAntivirusActionSettings>
    {
        private readonly IResourceProvider _resourceProvider;
        private readonly IDirectoryEntryFactory _directoryEntryFactory;
        private readonly IComponentLogger _logger;
        private const string TextExtension = "txt";

        public VsapiMessageBackuper(BackuperParameters backuperParameters, MailboxAntivirusSettings antivirusSettings, IResourceProvider resourceProvider, IDirectoryEntryFactory directoryEntryFactory, IComponentLogger logger)
            : base(backuperParameters, antivirusSettings)
        {
            _resourceProvider = resourceProvider;
            _directoryEntryFactory = directoryEntryFactory;
            _logger = logger;
        }

        /// <summary>
        /// Joins the database, mailbox and folder names with backslashes, turns forward slashes
        /// into backslashes, and drops empty segments. Example: DB1, User and /Inbox/Sub first give
        /// DB1\User\\Inbox\Sub, which the split and join reduce to DB1\User\Inbox\Sub. A null or
        /// empty name simply disappears.
        /// </summary>
        public static string MakeMessagePath(IVsapiMessage message)
        {
            var path = message.DatabaseName + "\\" + message.MailboxName + "\\" + message.FolderName;
            path = path.Replace("/","\\");

            return string.Join("\\", path.Split(new[] {"\\"}, StringSplitOptions.RemoveEmptyEntries));
        }

        protected override bool ShouldBeBackuped(IVsapiMessageScanContext messageScanContext)
        {
            return messageScanContext.MustBeBackupedByAntivirus;
        }

        protected override void InitializeMetadata(IVsapiMessageScanContext messageScanContext, QuarantineMetadataPayload typedMetadata)
        {
            var verdict = messageScanContext.AntivirusVerdict;
            var threats = messageScanContext.ScanResult.GetThreatNames(_resourceProvider.GetString_Antivirus_ThreatsSeparator());
            // The mailbox that received the message, once resolved, takes precedence over the To
            // header as the recipient.
            var receiver = GetMailboxEmailAddress(messageScanContext.Message.ReceivedByEmailAddress);

            typedMetadata.FromAddress = messageScanContext.Message.From;
            // When the receiver resolves to blank, each To recipient is resolved individually
            // instead.
            typedMetadata.ToAddresses = receiver.IsNotBlank() ? receiver : GetFixedEmailAddresses(messageScanContext.Message.To);
            typedMetadata.CcAddresses = GetFixedEmailAddresses(messageScanContext.Message.Cc);
            typedMetadata.ObjectName = GetObjectFileName(messageScanContext);
            typedMetadata.Path = MakeMessagePath(messageScanContext.Message);
            typedMetadata.Verdict = Backuper.ScanStatusToVerdictCode(verdict.ToString());
            typedMetadata.Threat = threats;
            typedMetadata.Type = GetBackupObjectType(messageScanContext);
            typedMetadata.Source = MetadataSource.Microsoft_Exchange;
        }

        protected override string CreateLogMessage(string messageSubject)
        {
            // Returns empty text when no resource provider was supplied.
            if (_resourceProvider != null)
            {
                return _resourceProvider.GetString_Service_BusinessRules_AntivirusVsapi_BackupMessage(messageSubject);
            }

            return string.Empty;
        }

        /// <summary>
        /// Splits the recipient string, resolves each entry, and rejoins the entries, so unresolved
        /// entries stay in place unchanged.
        /// </summary>
        private string GetFixedEmailAddresses(string addresses)
        {
            return EmailHelper.JoinRecipients(EmailHelper.SplitRecipients(addresses).Select(GetMailboxEmailAddress).ToArray());
        }

        /// <summary>
        /// A valid address passes through. Otherwise the value is treated as a legacy Exchange DN,
        /// and if the lookup fails the original text is returned, so the input is never lost, only
        /// possibly left unresolved.
        /// </summary>
        private string GetMailboxEmailAddress(string recipient)
        {
            if (EmailHelper.IsValidEmailAddress(recipient))
            {
                return recipient;
            }

            return !TryGetEmailAddressByLegacyExchangeDn(recipient, out var recipientEmailAddress) ? recipient : recipientEmailAddress;
        }

        /// <summary>
        /// Returns true only for a non-blank resolved address. Null or blank input, a missing
        /// directory entry and a handled exception all yield false with an empty output.
        /// </summary>
        private bool TryGetEmailAddressByLegacyExchangeDn(string legacyExchangeDn, out string emailAddress)
        {
            emailAddress = string.Empty;

            if (legacyExchangeDn.IsNullOrWhiteSpace())
            {
                return false;
            }

            // The DN is escaped for LDAP before it goes into the filter, and only the
            // proxyAddresses and mail attributes are requested. Only the first matching entry is
            // used.
            emailAddress = ExceptionHandling.CriticalExceptionSafeHandle(() =>
            {
                var entry = ActiveDirectoryHelper
                    .QueryInGlobalCatalog(_directoryEntryFactory, "legacyExchangeDN=" + ActiveDirectoryHelper.EscapeLdapString(legacyExchangeDn), new []{"proxyAddresses", "mail"})
                    .Items
                    .FirstOrDefault();

                if (entry == null)
                {
                    return string.Empty;
                }

                return entry.GetEmailAddress();
            }, exception =>
            {
                // A lookup error is logged together with the DN and turned into an empty result
                // rather than stopping the metadata build.
                _logger.WriteException("TryGetEmailAddressByLegacyExchangeDn failed for legacyExchangeDN = " + legacyExchangeDn, exception);

                return string.Empty;
            });


            return emailAddress.IsNotBlank();
        }

        /// <summary>
        /// A body part is named after the original subject with a .txt extension, while an
        /// attachment keeps its own file name; both go through GetValidFileName.
        /// </summary>
        private string GetObjectFileName(IMessageScanContext<IVsapiMessage, AntivirusScannerResult> messageScanContext)
        {
            return messageScanContext.Message.PartType == MessagePartType.Body
                ? CreateMessageBodyFileName(messageScanContext.OriginalSubject)
                : Backuper.GetValidFileName(messageScanContext.Message.FileName);
        }

        private string CreateMessageBodyFileName(string subject)
        {
            return Backuper.GetValidFileName(subject) + "." + TextExtension;
        }

        /// <summary>
        /// This mirrors GetObjectFileName: body parts are Text, and every other part type is
        /// Attachment.
        /// </summary>
        private MetadataType GetBackupObjectType(IMessageScanContext<IVsapiMessage, AntivirusScannerResult> messageScanContext)
        {
            return messageScanContext.Message.PartType == MessagePartType.Body ? MetadataType.Text : MetadataType.Attachment;
        }
    }
}
