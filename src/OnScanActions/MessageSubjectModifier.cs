/*
 * Prepends a configured warning prefix to the subject of transport messages in which cured or
 * uncured threats were found. It chooses between the internal and the external prefix by the
 * recipients' domains. OnMessageScanned exits when scanning is disabled, ProcessIfInfected picks
 * the prefix, and PrependMessageSubject adds it at most once.
 */
using System.Linq;
using BusinessRules.Scanning.AcceptedDomains;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class MessageSubjectModifier
    {
        private readonly TransportAntivirusSettings _antivirusSettings;
        private readonly IAcceptedDomainsProvider _acceptedDomainsProvider;

        public MessageSubjectModifier(TransportAntivirusSettings antivirusSettings, IAcceptedDomainsProvider acceptedDomainsProvider)
        {
            _antivirusSettings = antivirusSettings;
            _acceptedDomainsProvider = acceptedDomainsProvider;
        }

        public void OnMessageScanned(IAntivirusTransportMessageScanContext messageScanContext)
        {
            if (!messageScanContext.IsAntivirusScanningEnabled)
            {
                return;
            }

            ProcessIfInfected(messageScanContext);
        }

        private ITransportAntivirusActionSubjectPrefixSubset2 PrefixSettings { get { return _antivirusSettings.AntivirusSubjectPrefixSettings; } }

        private void ProcessIfInfected(IAntivirusTransportMessageScanContext messageScanContext)
        {
            if (messageScanContext.ScanResult.CuredOrUncuredThreatsDetected())
            {
                // A single recipient outside the accepted domains is enough to treat the whole
                // message as external.
                var isExternalInfectionDetected = messageScanContext.Message.GetAllRecipientEmailAddresses()
                    .Any(address => !_acceptedDomainsProvider.IsAddressInternal(address));

                var prefixToTheSubject = string.Empty;

                // The two checks are mutually exclusive through isExternalInfectionDetected, so at
                // most one prefix is chosen. If the matching AddSubjectPrefix is off, the prefix
                // stays empty even when the other setting is on.
                if (PrefixSettings.Infected.AddSubjectPrefix && !isExternalInfectionDetected)
                {
                    prefixToTheSubject = PrefixSettings.Infected.SubjectPrefix;
                }

                if (PrefixSettings.InfectedForExternal.AddSubjectPrefix && isExternalInfectionDetected)
                {
                    prefixToTheSubject = PrefixSettings.InfectedForExternal.SubjectPrefix;
                }

                // A blank configured prefix leaves the subject unchanged.
                if (prefixToTheSubject.IsNotBlank())
                {
                    PrependMessageSubject(messageScanContext.Message, prefixToTheSubject);
                }
            }
        }

        private static void PrependMessageSubject(IMessage message, string textToPrepend)
        {
            // The case-sensitive substring check means a second pass does not add the prefix
            // again; it also skips adding when the prefix text appears anywhere in the subject.
            // Example: prefix [VIRUS] and subject Hello give "[VIRUS] Hello", and a second pass
            // leaves that unchanged.
            if (!message.Subject.Contains(textToPrepend))
            {
                message.Subject = textToPrepend + " " + message.Subject;
            }
        }
    }
}
