/*
 * Wraps an item attachment and loads its embedded item from the server only when it is first asked
 * for, then caches the wrapper.
 */
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
    public sealed class EwsItemAttachment : EwsAttachmentBase, IEwsItemAttachment
    {
        private readonly ItemAttachment _itemAttachment;
        private bool _itemLoaded;
        private IEwsItem _item;

        public EwsItemAttachment(ItemAttachment itemAttachment, bool newItem) : base(itemAttachment)
        {
            _itemAttachment = itemAttachment;
            // A newly added attachment has nothing on the server to load, so its item is wrapped
            // at once and marked as loaded.
            if (!newItem) return;

            _item = new EwsItem(_itemAttachment.Item);
            _itemLoaded = true;
        }

        public IEwsItem Item
        {
            get
            {
                if(!_itemLoaded)
                {
                    // Load runs before the flag is set, so if it throws the attachment stays
                    // unloaded and the next access tries again.
                    Load();
                    _item = new EwsItem(_itemAttachment.Item);
                    _itemLoaded = true;
                }

                return _item;
            }
        }

        private void Load()
        {
            // Only the body and the attachments of the embedded item are requested.
            _itemAttachment.Load(ItemSchema.Body, ItemSchema.Attachments);
        }
    }
}
