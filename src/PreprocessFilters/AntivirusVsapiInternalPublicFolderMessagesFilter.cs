/*
 * Skips mailbox messages of type Other that have no received-by address and whose
 * sent-representing address has the shape of a server public folder store address. It logs through
 * a stub logger, needs no settings, and implements no preprocess-filter interface.
 */
using InterceptorContext;

using BusinessRules.Scanning;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    public sealed class AntivirusVsapiInternalPublicFolderMessagesFilter : PreprocessFilter<IVsapiMessage>
    {
        public AntivirusVsapiInternalPublicFolderMessagesFilter()
            : base(new BusinessRules.Scanning.Logging.FilterLoggerStub<IVsapiMessage>())
        {
        }

        protected override bool MustMessageBeSkipped(IVsapiMessage message)
        {
            // The null check guards the Contains call below. An empty address passes it but then
            // fails the substring test.
            return message.MessageType == MessageType.Other &&
                string.IsNullOrEmpty(message.ReceivedByEmailAddress) &&
                message.SentRepresentingEmailAddress != null &&
                IsInternalPublicFolderMessage(message.SentRepresentingEmailAddress);
        }

        private static bool IsInternalPublicFolderMessage(string senderEmailAddress)
        {
            // Both tests are case-sensitive, since Contains(string) is ordinal and EndsWith is
            // explicitly ordinal, so a lower-case form of the address does not match.
            return senderEmailAddress.Contains("/CN=CONFIGURATION/CN=SERVERS/CN=") &&
                senderEmailAddress.EndsWith("/CN=MICROSOFT PUBLIC MDB", System.StringComparison.Ordinal);
        }
    }
}
