/*
 * Scans the body of a message attached as an item, reusing the root body logic on that attached
 * item's body. Because the attached item is replaced rather than edited, UpdateContent removes it
 * and adds a new email attachment. The new attachment gets the old subject as both its name and
 * subject, plus a body rebuilt from the scanned stream. Everything is saved through the parent
 * message's Update.
 */
using InterceptorContext.MessageProperties;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using Enterprise.ObjectStore;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.MessageParts
{
	public sealed class ItemAttachmentBodyPart : RootMessageBodyPart
	{
		#region Constructors and destructors
		
		public ItemAttachmentBodyPart(VsapiPropertiesProvider propertiesProvider, ItemDescriptor message, IEwsItemAttachment itemAttachment, IEwsAttachmentCollection owner) :
			base(propertiesProvider, message, itemAttachment.Item.Body)
		{
			_owner = owner;
			_itemAttachment = itemAttachment;
		}
		#endregion

		#region Public methods

		public override void UpdateContent(IStoreObject storeObject, VsapiMessageChangedPropertySet modifiedProperties)
        {
            _owner.Remove(_itemAttachment);

            IEwsItemAttachment attachedMessage = _owner.AddEmailAttachment();
		    // The new attachment is named after the item's subject, not after the old attachment's
		    // name.
		    attachedMessage.Name = _itemAttachment.Item.Subject;

		    attachedMessage.Item.Subject = _itemAttachment.Item.Subject;
		    attachedMessage.Item.Body = CreateNewMessageBody(storeObject, modifiedProperties);
		    Message.Item.Update();
		}

        #endregion

        public override string ToString()
        {
            return string.Format("ItemAttachmentBodyPart(Name = {0}, Message = {1})", _itemAttachment.Name, Message);
        }

        #region Fields

        private readonly IEwsAttachmentCollection _owner;
		private readonly IEwsItemAttachment _itemAttachment;

		#endregion
	}
}
