/*
 * Decorates an item so that saving, deleting and attachment work go through the recoverable
 * executer. Plain property reads and writes pass straight to the wrapped item. The class is not
 * sealed because the email decorator derives from it and adds its own members.
 */
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering
{
    public class RecoverableEwsItem : IEwsItem
    {
        private readonly IEwsItem _wrapped;
        private readonly IRecoverableEwsExecuter _recoverableEwsExecuter;

        public RecoverableEwsItem(IEwsItem wrapped, IRecoverableEwsExecuter recoverableEwsExecuter)
        {
            _wrapped = wrapped;
            _recoverableEwsExecuter = recoverableEwsExecuter;
        }

        public MessageBody Body
        {
            get { return _wrapped.Body; }
            set { _wrapped.Body = value; }
        }

        public string Subject
        {
            get { return _wrapped.Subject; }
            set { _wrapped.Subject = value; }
        }

        public IEwsAttachmentCollection Attachments
        {
            // A new decorator is built on every read, wrapping whatever collection the inner item
            // returns at that moment.
            get { return new RecoverableEwsAttachmentCollection(_recoverableEwsExecuter, _wrapped.Attachments); }
        }

        public System.DateTime DateTimeSent
        {
            get { return _wrapped.DateTimeSent; }
        }

        public System.DateTime DateTimeReceived
        {
            get { return _wrapped.DateTimeReceived; }
        }

        public System.DateTime DateTimeCreated
        {
            get { return _wrapped.DateTimeCreated; }
        }

        public string ItemClass { get { return _wrapped.ItemClass; } }

        public System.Collections.Generic.IEnumerable<Common.Emailing.MessageHeader> InternetMessageHeaders
        {
            get
            {
                return _wrapped.InternetMessageHeaders;
            }
        }

        public void Update()
        {
            // Setting Body or Subject changes only the wrapped item; those changes reach the
            // server through this call.
            _recoverableEwsExecuter.Execute(() => _wrapped.Update());
        }

        public void Delete()
        {
            // A failure here is retried by the executer; the inner call hard-deletes the item.
            _recoverableEwsExecuter.Execute(() => _wrapped.Delete());
        }
    }
}
