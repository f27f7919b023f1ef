/*
 * Overrides three hooks of AntivirusBackuperBase for transport messages: whether a scanned message
 * is backed up, which quarantine metadata describes it, and the localized log text. It reads only
 * flags, verdicts and threats that are already on the scan context; it does not check the backup
 * settings itself.
 */
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.Antivirus;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using Enterprise.Common.Localizing;

namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class AntivirusTransportMessageBackuper : AntivirusBackuperBase<InterceptorContext.IAntivirusTransportMessage, IAntivirusTransportMessageScanContext, ITransportAntivirusActionSettings2>
    {
        private readonly IResourceProvider _resourceProvider;

        public AntivirusTransportMessageBackuper(BackuperParameters backuperParameters, TransportAntivirusSettings antivirusSettings, IResourceProvider resourceProvider)
            : base(backuperParameters, antivirusSettings)
        {
            _resourceProvider = resourceProvider;
        }

        /// <summary>
        /// The decision rests only on the flag on the context; no settings are consulted here.
        /// </summary>
        protected override bool ShouldBeBackuped(IAntivirusTransportMessageScanContext messageScanContext)
        {
            return messageScanContext.MustBeBackupedByAntivirus;
        }

        protected override void InitializeMetadata(IAntivirusTransportMessageScanContext messageScanContext, QuarantineMetadataPayload typedMetadata)
        {
            var verdict = messageScanContext.AntivirusVerdict;
            // Threat names and triggered attachment filters are joined with the localized
            // separator into a single string for the metadata.
            var threats = messageScanContext.GetThreatsAndTriggeredAttachmentFilters(
                _resourceProvider.GetString_Antivirus_ThreatsSeparator());

            // Uses OriginalSubject rather than Message.Subject, which MessageSubjectModifier may
            // prepend text to.
            typedMetadata.ObjectName = Backuper.CreateMessageFileName(messageScanContext.OriginalSubject);
            // The verdict enum is mapped to a code through its member name, so renaming a
            // BusinessRulesAntivirusVerdict member changes the input of this lookup.
            typedMetadata.Verdict = Backuper.ScanStatusToVerdictCode(verdict.ToString());
            typedMetadata.Threat = threats;
            typedMetadata.Type = MetadataType.Message;
            typedMetadata.Source = MetadataSource.Microsoft_Exchange;
            typedMetadata.Keywords = messageScanContext.GetJoinedKeywords();
        }

        protected override string CreateLogMessage(string messageSubject)
        {
            return _resourceProvider.GetString_Service_BusinessRules_AntivirusTransport_BackupMessage(messageSubject);
        }
    }
}
