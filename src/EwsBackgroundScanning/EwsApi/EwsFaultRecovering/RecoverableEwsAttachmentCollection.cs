/*
 * Decorates an attachment collection so that each call that changes it runs through the
 * recoverable executer. Each attachment it hands out is wrapped in a recoverable counterpart.
 * Reading the two lists is not routed through the executer; the wrapping applies to the
 * attachments' own later calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering
{
    public sealed class RecoverableEwsAttachmentCollection : IEwsAttachmentCollection
    {
        private readonly IRecoverableEwsExecuter _recoverableEwsExecuter;
        private readonly IEwsAttachmentCollection _wrapped;

        public RecoverableEwsAttachmentCollection(IRecoverableEwsExecuter recoverableEwsExecuter, IEwsAttachmentCollection wrapped)
        {
            _recoverableEwsExecuter = recoverableEwsExecuter;
            _wrapped = wrapped;
        }

        public IEnumerable<IEwsFileAttachment> FileAttachments
        {
            get { return _wrapped.FileAttachments.Select(attachment => new RecoverableFileAttachment(_recoverableEwsExecuter, attachment)); }
        }

        public IEnumerable<IEwsItemAttachment> ItemAttachments
        {
            get { return _wrapped.ItemAttachments.Select(attachment => new RecoverableItemAttachment(_recoverableEwsExecuter, attachment)); }
        }

        public void Remove(IEwsAttachment attachment)
        {
            // The inner Remove looks the attachment up by Id, so passing a recoverable wrapper
            // still matches the underlying attachment.
            _recoverableEwsExecuter.Execute(() => _wrapped.Remove(attachment));
        }

        public void AddFileAttachment(string name, Stream contentStream)
        {
            _recoverableEwsExecuter.Execute(() => _wrapped.AddFileAttachment(name, contentStream));
        }

        public IEwsItemAttachment AddEmailAttachment()
        {
            return _recoverableEwsExecuter.Execute(() => _wrapped.AddEmailAttachment());
        }

    }
}
