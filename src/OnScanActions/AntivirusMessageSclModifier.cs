/*
 * Applies the shared spam-confidence-level change for antivirus results to a transport message,
 * but only when the scan context asks for the SCL header.
 */
using BusinessRules.Scanning;
using Enterprise.AmPDK.Interfaces;
using InterceptorContext;
namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class AntivirusMessageSclModifier
    {
        private readonly MessageSclModifier<AntivirusScannerResult> _messageSclModifier;

        public AntivirusMessageSclModifier() { _messageSclModifier = new MessageSclModifier<AntivirusScannerResult>(); }

        public void OnMessageScanned(IAntivirusTransportMessageScanContext messageScanContext)
        {
            // When the header is not requested, this class leaves the message unchanged.
            if(!messageScanContext.AddSpamConfidenceLevelHeader)
            {
                return;
            }

            _messageSclModifier.ModifyMessageScl(messageScanContext, true);
        }
    }
}
