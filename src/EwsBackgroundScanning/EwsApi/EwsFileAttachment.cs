/*
 * Wraps an EWS file attachment and adds only content download; base class members cover the rest.
 * Load hands the caller's stream to the EWS attachment, which writes the content into it.
 */
using System.IO;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
    public sealed class EwsFileAttachment : EwsAttachmentBase, IEwsFileAttachment
    {
        private readonly FileAttachment _fileAttachment;

        public EwsFileAttachment(FileAttachment fileAttachment) : base(fileAttachment)
        {
            _fileAttachment = fileAttachment;
        }

        public void Load(Stream stream)
        {
            _fileAttachment.Load(stream);
        }
    }
}
