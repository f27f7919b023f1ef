/*
 * Represents one file attachment of a message as a scannable part. TryLoadContent downloads the
 * attachment into the store object's stream. CreateProcessorRequest builds the VSAPI request from
 * the attachment's properties and that stream's length. UpdateContent swaps the attachment for the
 * stream's content under the file name reported back by the scan, and Remove drops it. Both
 * changes are saved by updating the owning message item.
 */
using System.IO;
using Enterprise.Common;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using Microsoft.Exchange.WebServices.Data;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using Enterprise.ObjectStore;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.MessageParts
{
    public sealed class FileAttachmentPart : MessagePart
    {
        #region Constructors and destructors

        public FileAttachmentPart(VsapiPropertiesProvider vsapiPropertiesProvider, ItemDescriptor message, IEwsFileAttachment attachment, IEwsAttachmentCollection owner)
            : base(vsapiPropertiesProvider, message)
        {
            _attachment = attachment;
            _owner = owner;
        }
        #endregion

        #region Methods

        public override bool TryLoadContent(IStoreObject storeObject)
        {
            try
            {
                // CreateProcessorRequest reads this stream's length, so loading has to come first.
                _attachment.Load(storeObject.Stream);
                return true;
            }
            catch (ServiceResponseException ex)
            {
                // An attachment that has vanished from the server is reported as not loaded rather
                // than as an error; any other service error propagates.
                if (ex.ErrorCode == ServiceError.ErrorAttachmentNotFound)
                {
                    return false;
                }
                throw;
            }
        }

        #endregion
        #region Public properties

        public string Name
        {
            get { return _attachment.Name; }
        }

        #endregion

        #region Public methods

        public override AntivirusVsapiProcessorRequest CreateProcessorRequest(IStoreObject storeObject)
        {
            MessageProperties attachmentProperties = VsapiPropertiesProvider.GetAttachmentProperties(Message,
                storeObject.Stream.Length, _attachment);
            return CreateRequest(storeObject, attachmentProperties);
        }

        public void Remove()
        {
            _owner.Remove(_attachment);
            // The removal is only in the local collection until the parent message is updated.
            Message.Item.Update();
        }

        public override void UpdateContent(IStoreObject storeObject, VsapiMessageChangedPropertySet modifiedProperties)
        {
            storeObject.Stream.SetStreamToProcessingSuitableState();

            // The attachment is replaced, not edited: the old one is removed, a new one is added
            // from the stream, and a single Update saves both changes.
            _owner.Remove(_attachment);
            _owner.AddFileAttachment(modifiedProperties.FileName, storeObject.Stream);
            Message.Item.Update();
        }

        #endregion

        public override string ToString()
        {
            return string.Format("FileAttachmentPart(Name = {0}, Message = {1})", _attachment.Name, Message);
        }

        #region Fields

        private readonly IEwsFileAttachment _attachment;
        private readonly IEwsAttachmentCollection _owner;

        #endregion
    }
}
