/*
 * Skips mailbox messages that carry the signature header, matched by name without regard to case.
 * It also skips drafts stored in the mailbox of the configured Exchange login account. The login
 * mailbox name is the part of the login value before the first '@'.
 * ExchangeAuthenticationLoginSubset is a settable property that the skip check dereferences, so it
 * must be assigned before the first message.
 */
using Common.Emailing;

using Configuration.SecurityForExchange.ExchangeAuthentication;

using ExchangeWebServicesMailSender;

using InterceptorContext;

using BusinessRules.Antivirus.Exchange;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

using Enterprise.Common.ExtensionAlgorithms;

using System.Linq;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    public sealed class HeaderWithSignatureBasedVsapiFilter : PreprocessFilter<IVsapiMessage>, IAntivirusVsapiPreprocessFilter
    {
        #region Constants

        const char DomainPartSplitter = '@';

        #endregion

        #region Properties

        /// <summary>
        /// No default value; it is read on every MustMessageBeSkipped call.
        /// </summary>
        public IExchangeAuthenticationLoginSubset ExchangeAuthenticationLoginSubset { get; set; }

        #endregion

        #region Fields

        private readonly string _signatureHeaderName;
        private readonly IExchangeFolderHelper _exchangeFolderHelper;

        #endregion

        /// <summary>
        /// Creates new instance of the <see cref="HeaderWithSignatureBasedVsapiFilter"/> class.
        /// </summary>
        public HeaderWithSignatureBasedVsapiFilter(string signatureHeaderName, IExchangeFolderHelper exchangeFolderHelper, IFilterLogger<IVsapiMessage> logger)
            :base(logger)
        {
            _signatureHeaderName = signatureHeaderName;
            _exchangeFolderHelper = exchangeFolderHelper;
        }

        protected override bool MustMessageBeSkipped(IVsapiMessage message)
        {
            // The drafts check runs first, and the headers are scanned only when that check is
            // false.
            return IsNotificationUserDraftScanning(message) || message.OriginalHeaders.Any(header => header.Name.EqualsIgnoreCase(_signatureHeaderName));
        }

        private bool IsNotificationUserDraftScanning(IVsapiMessage message)
        {
            // Both conditions must hold: a message in the login mailbox outside its Drafts folder,
            // as judged by the folder helper, is not skipped here.
            return message.MailboxName.EqualsIgnoreCase(GetAuthenticationLoginMailboxName())
                && _exchangeFolderHelper.IsDraftsFolderPath(message.FolderName);
        }

        private string GetAuthenticationLoginMailboxName()
        {
            return ExchangeAuthenticationLoginSubset.Value.Split(DomainPartSplitter).FirstOrDefault();
        }
    }
}
