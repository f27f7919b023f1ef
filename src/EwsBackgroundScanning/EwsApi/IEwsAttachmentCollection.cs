/*
 * Splits an item's attachments into file and item attachments, removes one, and adds either a file
 * from a stream or a returned email attachment.
 */
using System.Collections.Generic;
using System.IO;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi {

    public interface IEwsAttachmentCollection {

        IEnumerable<IEwsFileAttachment> FileAttachments { get; }

        IEnumerable<IEwsItemAttachment> ItemAttachments { get; }

        void Remove(IEwsAttachment attachment);

        void AddFileAttachment(string name, Stream contentStream);

        IEwsItemAttachment AddEmailAttachment();
    }
}
