/*
 * Backs up transport messages that attachment filtering has marked for backup, using the shared
 * antivirus backup flow. The quarantine metadata it fills in has a file name derived from the
 * original subject, a verdict taken from the filtering action, the AttachmentFilter source, the
 * threats and triggered filters joined with a localized separator, and the joined keywords.
 */
using System.Collections.Generic;
using BackupServices.ClientFacade;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common.Localizing;
using InterceptorContext;
namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class AttachmentFilterMessageBackuper : AntivirusBackuperBase<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext, ITransportAntivirusActionSettings2>
    {
        private readonly  IResourceProvider _resourceProvider;

        public AttachmentFilterMessageBackuper(BackuperParameters      backuperParameters,
                                               TransportAntivirusSettings antivirusSettings,
                                               IResourceProvider           resourceProvider)
        : base(backuperParameters, antivirusSettings)
        {
            _resourceProvider = resourceProvider;
        }

        /// <summary>
        /// Only Drop, Redirect and Remove have entries here, so GetAttachmentFilteringVerdict
        /// throws KeyNotFoundException for any other AttachmentFilteringAction.
        /// </summary>
        private readonly Dictionary<AttachmentFilteringAction, VerdictCodes> _attachmentFilteringActionToVerdictCodes = new Dictionary<AttachmentFilteringAction, VerdictCodes>
        {
            {AttachmentFilteringAction.Drop, VerdictCodes.Dropped},
            {AttachmentFilteringAction.Redirect, VerdictCodes.Redirected},
            {AttachmentFilteringAction.Remove, VerdictCodes.Removed}
        };

        protected override bool ShouldBeBackuped(IAntivirusTransportMessageScanContext messageScanContext)
        {
            // This depends only on the context flag; whether any threats were found plays no part.
            return messageScanContext.MustBeBackupedByAttachmentFilter;
        }

        protected override void InitializeMetadata(IAntivirusTransportMessageScanContext messageScanContext, QuarantineMetadataPayload typedMetadata)
        {
            // Threat names and triggered filter descriptions are combined into a single string,
            // using the separator from the resource provider.
            var foundThreats = messageScanContext.GetThreatsAndTriggeredAttachmentFilters(_resourceProvider.GetString_Antivirus_ThreatsSeparator());

            typedMetadata.ObjectName              = CreateMessageFileName(messageScanContext.OriginalSubject);
            typedMetadata.Verdict                 = GetAttachmentFilteringVerdict(messageScanContext);
            typedMetadata.Source                  = MetadataSource.AttachmentFilter;
            typedMetadata.Threat                  = foundThreats;
            typedMetadata.Keywords                = messageScanContext.GetJoinedKeywords();
        }

        protected override string CreateLogMessage(string messageSubject)
        {
            // Overrides the base log text with the localized backup message for the given subject.
            return _resourceProvider.GetString_Service_BusinessRules_AntivirusTransport_BackupMessage(messageSubject);
        }

        private VerdictCodes GetAttachmentFilteringVerdict(IAntivirusTransportMessageScanContext messageScanContext)
        {
            return _attachmentFilteringActionToVerdictCodes[messageScanContext.AttachmentFilteringAction];
        }
    }
}
