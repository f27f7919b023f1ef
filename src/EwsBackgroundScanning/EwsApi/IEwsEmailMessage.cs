/*
 * Extends the EWS item abstraction with the sender, internet message id and the To, Cc and Bcc
 * recipients as EWS email addresses.
 */
using System.Collections.Generic;

using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi {

    public interface IEwsEmailMessage : IEwsItem {

        EmailAddress From { get; }

        string InternetMessageId { get; }

        IEnumerable<EmailAddress> ToRecipients { get; }

        IEnumerable<EmailAddress> CcRecipients { get; }

        IEnumerable<EmailAddress> BccRecipients { get; }
    }
}
