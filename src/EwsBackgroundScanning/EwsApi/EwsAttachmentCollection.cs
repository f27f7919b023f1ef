/*
 * Adapts an EWS attachment collection to the program's attachment interface, splitting it into
 * file attachments and item attachments and wrapping each one in its own adapter. The two reads
 * are lazy LINQ sequences, so every enumeration builds fresh wrappers. Removal and additions act
 * directly on the underlying EWS collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
    public sealed class EwsAttachmentCollection : IEwsAttachmentCollection
    {
        private readonly AttachmentCollection _attachmentCollection;

        public EwsAttachmentCollection(AttachmentCollection attachmentCollection)
        {
            _attachmentCollection = attachmentCollection;
        }

        public IEnumerable<IEwsFileAttachment> FileAttachments
        {
            get { return _attachmentCollection.OfType<FileAttachment>().Select(attachment => new EwsFileAttachment(attachment)); }
        }

        public IEnumerable<IEwsItemAttachment> ItemAttachments
        {
            get { 
                // Existing item attachments are marked as not new, so their embedded item is
                // loaded from the server only on first access to Item.
                return _attachmentCollection.OfType<ItemAttachment>()
                    .Select(attachment => new EwsItemAttachment(attachment, false)); 
            }
        }

        public void Remove(IEwsAttachment attachment)
        {
            // Matches by Id. Single throws if no attachment, or more than one, has that Id, so
            // removing the same attachment twice fails.
            _attachmentCollection.Remove(_attachmentCollection.Single(attachmentItem => attachment.Id == attachmentItem.Id));
        }

        public void AddFileAttachment(string name, Stream contentStream)
        {
            _attachmentCollection.AddFileAttachment(name, contentStream);
        }

        public IEwsItemAttachment AddEmailAttachment()
        {
            // The new email is created locally, so its wrapper is marked as new and never loads
            // the item from the server.
            return new EwsItemAttachment(_attachmentCollection.AddItemAttachment<EmailMessage>(), true);
        }
    }
}
