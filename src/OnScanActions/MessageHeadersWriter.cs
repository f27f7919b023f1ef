/*
 * Adds two headers to each transport message scanned while antivirus scanning is enabled. The
 * first is an interceptor status header holding the description of Processed_Deferred. The second
 * is an info header holding the verdict and the bases issue date. Both header names are read from
 * the resource provider.
 */
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common.Localizing;
using Enterprise.Common.Utilities;
using Common.Emailing;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class MessageHeadersWriter
    {
        private readonly IResourceProvider _resourceProvider;

        public MessageHeadersWriter(IResourceProvider resourceProvider)
        {
            _resourceProvider = resourceProvider;
        }

        public void OnMessageScanned(IAntivirusTransportMessageScanContext messageScanContext)
        {
            if (!messageScanContext.IsAntivirusScanningEnabled)
            {
                return;
            }

            var verdict = messageScanContext.AntivirusVerdict;

            // Both headers are added in one call; nothing here checks for existing headers with
            // the same names.
            messageScanContext.Message.AddHeaders(
                new MessageHeader
                {
                    Name = _resourceProvider.GetString_Antivirus_NewHeaderName_InterceptorStatus(),
                    Value = EnumDescription.TryGet(InterceptorStatus.Processed_Deferred)
                },
                new MessageHeader
                {
                    Name = _resourceProvider.GetString_Antivirus_NewHeaderName_Info(),
                    Value = GetAntivirusInfoHeader(verdict, messageScanContext)
                }
            );
        }

        /// <summary>
        /// This produces text of the form "NotInfected, bases: " followed by the default string
        /// form of BasesIssueDate, with the enum member name in front.
        /// </summary>
        private static string GetAntivirusInfoHeader(BusinessRules.Scanning.BusinessRulesAntivirusVerdict verdict, IAntivirusTransportMessageScanContext scanContext)
        {
            return $"{verdict}, bases: {scanContext.BasesIssueDate}";
        }
    }
}
