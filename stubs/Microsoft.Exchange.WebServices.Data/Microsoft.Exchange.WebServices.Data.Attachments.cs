// Stand-in for the attachment types of the EWS Managed API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data.Server;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>An attachment of an item; one without an id was added locally and is saved by the item's Update.</summary>
    public abstract class Attachment
    {
        internal Attachment(Item owner, StoreAttachment source)
        {
            Owner = owner;
            Id = source?.Id;
            Name = source?.Name;
            ContentType = source?.ContentType;
        }

        public string Id { get; private set; }

        public string Name { get; set; }

        public string ContentType { get; protected set; }

        /// <summary>The item whose collection holds the attachment.</summary>
        internal Item Owner { get; }

        internal abstract StoreAttachment ToStoreAttachment(ExchangeStore store, DateTime nowUtc, string rootItemId);

        internal virtual void MarkSaved(string id, ExchangeService service, string rootItemId)
        {
            Id = id;
        }

        /// <summary>Fetches this attachment from the store (within the request's lock).</summary>
        internal StoreAttachment GetFromStore(RequestContext context)
        {
            var rootItem = context.Store.FindItem(Owner.RootItemId);
            if (rootItem == null)
            {
                throw new ServiceResponseException(ServiceError.ErrorInvalidAttachmentId,
                    "The attachment id " + Id + " is invalid: the item holding it no longer exists.");
            }

            context.GetItem(rootItem.Id);
            return rootItem.FindAttachmentDeep(Id)
                ?? throw new ServiceResponseException(ServiceError.ErrorAttachmentNotFound, "The attachment " + Id + " was not found.");
        }
    }

    /// <summary>A file attachment; its content is read from the server by <see cref="Load"/>.</summary>
    public sealed class FileAttachment : Attachment
    {
        internal FileAttachment(Item owner, StoreAttachment source) : base(owner, source)
        {
        }

        internal FileAttachment(Item owner, string name, byte[] content) : base(owner, null)
        {
            Name = name;
            ContentType = MimeKit.MimeTypes.GetMimeType(name ?? string.Empty);
            _content = content;
        }

        /// <summary>Writes the content into the stream (from the server, or the local content of a new attachment).</summary>
        public void Load(Stream stream)
        {
            var content = _content ?? Owner.Service.Execute("GetAttachment " + Id,
                context => GetFromStore(context).Content?.ToArray() ?? Array.Empty<byte>());
            stream.Write(content, 0, content.Length);
        }

        internal override StoreAttachment ToStoreAttachment(ExchangeStore store, DateTime nowUtc, string rootItemId)
        {
            return new StoreAttachment(store.NewId(ExchangeStore.AttachmentIdPrefix), Name, ContentType, _content, null);
        }

        internal override void MarkSaved(string id, ExchangeService service, string rootItemId)
        {
            base.MarkSaved(id, service, rootItemId);
            _content = null;
        }

        private byte[] _content;
    }

    /// <summary>An attached item; the item is read from the server by <see cref="Load"/> (a new one is there at once).</summary>
    public class ItemAttachment : Attachment
    {
        internal ItemAttachment(Item owner, StoreAttachment source) : base(owner, source)
        {
        }

        internal ItemAttachment(Item owner, Item newItem) : base(owner, null)
        {
            ContentType = "message/rfc822";
            Item = newItem;
        }

        public Item Item { get; private set; }

        /// <summary>Loads the attached item with its first-class properties and the given ones.</summary>
        public void Load(params PropertyDefinitionBase[] additionalProperties)
        {
            if (Id == null)
            {
                return;
            }

            var service = Owner.Service;
            Item = service.Execute("GetAttachment " + Id, context =>
            {
                var attachedItem = GetFromStore(context).Item
                    ?? throw new ServiceResponseException(ServiceError.ErrorAttachmentNotFound, "The attachment " + Id + " holds no item.");
                return Item.FromStore(service, attachedItem, PropertySet.FirstClassProperties, Owner.RootItemId);
            });
        }

        internal override StoreAttachment ToStoreAttachment(ExchangeStore store, DateTime nowUtc, string rootItemId)
        {
            var storeItem = Item.ToNewStoreItem(store, nowUtc, Owner.Service, rootItemId);
            return new StoreAttachment(store.NewId(ExchangeStore.AttachmentIdPrefix), Name ?? storeItem.Subject, ContentType, null, storeItem);
        }
    }

    /// <summary>A new item attachment whose item is of the given type.</summary>
    public sealed class ItemAttachment<TItem> : ItemAttachment where TItem : Item
    {
        internal ItemAttachment(Item owner, TItem newItem) : base(owner, newItem)
        {
        }
    }

    /// <summary>The attachments of an item; Remove and the Add methods change it locally until the item's Update.</summary>
    public sealed class AttachmentCollection : IEnumerable<Attachment>
    {
        internal AttachmentCollection(Item owner, IEnumerable<Attachment> attachments)
        {
            _owner = owner;
            _attachments = attachments.ToList();
        }

        /// <summary>Attachments from the server removed since the last Update.</summary>
        internal List<Attachment> Removed { get; } = new List<Attachment>();

        public bool Remove(Attachment attachment)
        {
            if (!_attachments.Remove(attachment))
            {
                return false;
            }

            if (attachment.Id != null)
            {
                Removed.Add(attachment);
            }

            return true;
        }

        /// <summary>Adds a file attachment with the content the stream holds from its current position.</summary>
        public FileAttachment AddFileAttachment(string name, Stream contentStream)
        {
            using (var content = new MemoryStream())
            {
                contentStream.CopyTo(content);
                var attachment = new FileAttachment(_owner, name, content.ToArray());
                _attachments.Add(attachment);
                return attachment;
            }
        }

        /// <summary>Adds an attachment holding a new item of type <typeparamref name="TItem"/>.</summary>
        public ItemAttachment<TItem> AddItemAttachment<TItem>() where TItem : Item
        {
            var item = (TItem)Activator.CreateInstance(typeof(TItem), nonPublic: true);
            var attachment = new ItemAttachment<TItem>(_owner, item);
            _attachments.Add(attachment);
            return attachment;
        }

        public IEnumerator<Attachment> GetEnumerator()
        {
            return _attachments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly Item _owner;
        private readonly List<Attachment> _attachments;
    }
}
