/*
 * Extends the generic item wrapper with the sender, the recipient lists and the internet message
 * id of an EWS email. A typed reference to the same message is kept beside the base class's
 * reference so these email-only properties can be read without a cast.
 */
using System.Collections.Generic;
using Enterprise.Common;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
    public sealed class EwsEmailMessage : EwsItem, IEwsEmailMessage
    {
        private readonly EmailMessage _emailMessage;

        public EwsEmailMessage(EmailMessage item) : base(item)
        {
            _emailMessage = item;
        }

        public EmailAddress From
        {
            // Each email getter passes the raw EWS value through a GetEmptyIfNull helper instead
            // of returning it directly.
            get { return EwsApiValidationHelper.GetEmptyIfNull(_emailMessage.From); }
        }

        public string InternetMessageId
        {
            get { return _emailMessage.InternetMessageId.GetEmptyIfNull(); }
        }

        public IEnumerable<EmailAddress> ToRecipients
        {
            get { return EwsApiValidationHelper.GetEmptyIfNull(_emailMessage.ToRecipients); }
        }

        public IEnumerable<EmailAddress> CcRecipients
        {
            get { return EwsApiValidationHelper.GetEmptyIfNull(_emailMessage.CcRecipients); }
        }

        public IEnumerable<EmailAddress> BccRecipients
        {
            get { return EwsApiValidationHelper.GetEmptyIfNull(_emailMessage.BccRecipients); }
        }
    }
}
