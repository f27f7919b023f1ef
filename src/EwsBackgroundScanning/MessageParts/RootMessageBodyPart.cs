/*
 * Treats a message body as a scannable part. The body text is written into the store object's
 * stream as UTF-8, and the request carries body properties with that stream's length. A modified
 * stream becomes the message's new body, saved with Update. ItemAttachmentBodyPart reuses
 * CreateNewMessageBody for attached items.
 */
using System.IO;
using System.Text;
using Enterprise.Common;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using Microsoft.Exchange.WebServices.Data;
using Enterprise.ObjectStore;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.MessageParts
{
    public class RootMessageBodyPart : MessagePart
    {
        #region Constructors and destructors

        public RootMessageBodyPart(VsapiPropertiesProvider propertiesProvider, ItemDescriptor message, MessageBody messageBody) : 
            base(propertiesProvider, message)
        {
            _messageBody = messageBody;
        }
        #endregion

        #region Methods

        public override AntivirusVsapiProcessorRequest CreateProcessorRequest(IStoreObject storeObject)
        {
            MessageProperties bodyProperties = VsapiPropertiesProvider.GetBodyProperties(Message, 
                storeObject.Stream.Length, _messageBody);
			
            return CreateRequest(storeObject, bodyProperties);
        }

        public override bool TryLoadContent(IStoreObject storeObject)
        {
            // The text is copied in 4096-byte blocks. The method never returns false, and any
            // exception from the copy propagates.
            _messageBody.Text.ToUtf8Content().CarryAll(storeObject.Stream, 4096);
	        return true;
        }

        public override void UpdateContent(IStoreObject storeObject, VsapiMessageChangedPropertySet modifiedProperties)
        {
            Message.Item.Body = CreateNewMessageBody(storeObject, modifiedProperties);
            Message.Item.Update();
       }

        #endregion

        public override string ToString()
        {
            return string.Format("RootMessageBodyPart(Message = {0})", Message);
        }

        protected static MessageBody CreateNewMessageBody(IStoreObject storeObject, VsapiMessageChangedPropertySet modifiedProperties)
        {
			// Only an exact "text/plain" MIME type keeps a plain-text body; any other value, null
			// included, produces an HTML body.
			return new MessageBody(
                modifiedProperties.MimeType == "text/plain" ? BodyType.Text : BodyType.HTML,
			    GetBodyContentAsString(storeObject));
        }

        private static string GetBodyContentAsString(IStoreObject storeObject)
        {
            storeObject.Stream.SetStreamToProcessingSuitableState();
            // This UTF8Encoding emits a byte order mark and replaces invalid bytes rather than
            // throwing on them.
            return storeObject.Stream.ConvertToString(new UTF8Encoding(true, false), true);
        }
        #region Fields

        private readonly MessageBody _messageBody;

        #endregion
    }
}
