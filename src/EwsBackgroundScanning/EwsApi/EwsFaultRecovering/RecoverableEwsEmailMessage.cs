/*
 * Adds the email-only properties to the recoverable item decorator. These properties read straight
 * from the wrapped message without going through the executer. Attachments, update and delete keep
 * the base class's executer-wrapped behaviour.
 */
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering
{
    public sealed class RecoverableEwsEmailMessage : RecoverableEwsItem, IEwsEmailMessage
    {
        /// <summary>
        /// Kept separately from the base class's reference so the email members can be reached
        /// without a cast.
        /// </summary>
        private readonly IEwsEmailMessage _wrapped;

        public RecoverableEwsEmailMessage(IEwsEmailMessage wrapped, IRecoverableEwsExecuter recoverableEwsExecuter) : base(wrapped, recoverableEwsExecuter)
        {
            _wrapped = wrapped;
        }

        public EmailAddress From
        {
            get { return _wrapped.From; }
        }

        public string InternetMessageId
        {
            get { return _wrapped.InternetMessageId; }
        }

        public IEnumerable<EmailAddress> ToRecipients
        {
            get { return _wrapped.ToRecipients; }
        }

        public IEnumerable<EmailAddress> CcRecipients
        {
            get { return _wrapped.CcRecipients; }
        }

        public IEnumerable<EmailAddress> BccRecipients
        {
            get { return _wrapped.BccRecipients; }
        }
    }
}
