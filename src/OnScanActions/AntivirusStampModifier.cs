/*
 * Sets an antivirus stamp on each transport message scanned while antivirus scanning is enabled.
 * The stamp is computed by VersionCalculator.CalculateVersion from the bases' issue date when
 * repeated scanning may be skipped and the scan succeeded, and from null otherwise. When scanning
 * is disabled, the message is left as it is.
 */
using BusinessRules.Antivirus.VersionProcessor;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Scanning.Antivirus;

namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class AntivirusStampModifier<TAntivirusActionSettings> where TAntivirusActionSettings : IAntivirusActionSettings
    {
        private readonly AntivirusSettings<TAntivirusActionSettings> _antivirusSettings;

        public AntivirusStampModifier(AntivirusSettings<TAntivirusActionSettings> antivirusSettings)
        {
            _antivirusSettings = antivirusSettings;
        }

        public void OnMessageScanned(IAntivirusTransportMessageScanContext messageScanContext)
        {
            if (!messageScanContext.IsAntivirusScanningEnabled)
            {
                return;
            }

            // This is true only when SkipRepeatedScanning is on and the result is either clean or
            // had viruses that were all removed or disinfected. A message that still holds a
            // threat therefore gets the stamp computed from null.
            var scanningShouldNotBeRepeatedAndScanningWasSuccessful =
                ScanningShouldNotBeRepeatedAndScanningWasSuccessful(messageScanContext);

            // A null date is passed when the check fails, so the stamp is still assigned on every
            // enabled scan rather than kept from an earlier value.
            var issueDate = scanningShouldNotBeRepeatedAndScanningWasSuccessful
                ? _antivirusSettings.UpdateStatus.IssueDate
                : null;

            messageScanContext.Message.AntivirusStamp = VersionCalculator.CalculateVersion(issueDate);
        }

        private bool ScanningShouldNotBeRepeatedAndScanningWasSuccessful(IAntivirusTransportMessageScanContext messageScanContext)
        {
            return _antivirusSettings.PerformanceSettings.SkipRepeatedScanning &&
                   (messageScanContext.ScanResult.IsClean() || messageScanContext.HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected());
        }
    }
}
