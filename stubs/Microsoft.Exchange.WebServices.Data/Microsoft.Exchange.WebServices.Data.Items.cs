// Stand-in for the item types of the EWS Managed API (Item, EmailMessage and their property types).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Exchange.WebServices.Data.Server;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// An item as the server returned it: a copy of the store item holding the properties of the bind's property
    /// set. Subject, Body and attachment changes stay local until <see cref="Update"/>.
    /// </summary>
    public class Item
    {
        /// <summary>A new item that exists only locally (the item of a new item attachment).</summary>
        internal Item()
        {
            _attachments = new AttachmentCollection(this, Enumerable.Empty<Attachment>());
            _assigned.Add(ItemSchema.Attachments);
        }

        public ItemId Id { get; private set; }

        public MessageBody Body
        {
            get { return Get(ItemSchema.Body, _body); }
            set { Assign(ItemSchema.Body); _body = value; }
        }

        public string Subject
        {
            get { return Get(ItemSchema.Subject, _subject); }
            set { Assign(ItemSchema.Subject); _subject = value; }
        }

        public AttachmentCollection Attachments => Get(ItemSchema.Attachments, _attachments);

        public DateTime DateTimeSent => GetDate(ItemSchema.DateTimeSent, _dateTimeSent);

        public DateTime DateTimeReceived => GetDate(ItemSchema.DateTimeReceived, _dateTimeReceived);

        public DateTime DateTimeCreated => GetDate(ItemSchema.DateTimeCreated, _dateTimeCreated);

        public string ItemClass => Get(ItemSchema.ItemClass, _itemClass);

        public InternetMessageHeaderCollection InternetMessageHeaders => Get(ItemSchema.InternetMessageHeaders, _internetMessageHeaders);

        /// <summary>The service the item was bound through.</summary>
        internal ExchangeService Service { get; private set; }

        /// <summary>Id of the top-level store item that holds this item (the item itself, or the one it is attached to).</summary>
        internal string RootItemId { get; private set; }

        /// <summary>Binds an item of the service's mailbox or of a public folder.</summary>
        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet, CancellationToken? cancellationToken)
        {
            cancellationToken?.ThrowIfCancellationRequested();
            return service.Execute("GetItem " + id,
                context => FromStore(service, context.GetItem(id?.UniqueId), propertySet ?? PropertySet.FirstClassProperties, id.UniqueId));
        }

        /// <summary>Saves the local changes (subject, body, removed and added attachments) into the store item.</summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            RequireId();
            // The conflictResolutionMode argument is never read in this stub. Local changes are
            // written over the store item whatever mode is passed. The EWS Managed API sends the
            // mode with the request for the server to apply.
            Service.Execute("UpdateItem " + Id, context =>
            {
                var target = context.GetItem(Id.UniqueId);
                // Everything is checked before anything changes, so a failed update leaves the store item as it was.
                ValidateChanges(target);
                ApplyChanges(target, context.Store, DateTime.UtcNow);
                return true;
            });
        }

        /// <summary>Removes the item from the store.</summary>
        public void Delete(DeleteMode deleteMode)
        {
            RequireId();
            Service.Execute("DeleteItem " + Id, context =>
            {
                // The deleteMode argument is ignored here, and the item is always removed from the
                // store outright. The EWS Managed API passes the mode on, so SoftDelete or
                // MoveToDeletedItems leave the item recoverable.
                context.Store.RemoveItem(context.GetItem(Id.UniqueId));
                return true;
            });
        }

        /// <summary>Copies a store item (within the request's lock); the property set decides what can be read.</summary>
        internal static Item FromStore(ExchangeService service, StoreItem source, PropertySet propertySet, string rootItemId)
        {
            var item = source.IsEmailMessage ? new EmailMessage() : new Item();
            item.Service = service;
            item.RootItemId = rootItemId;
            item._propertySet = propertySet;
            item.Id = source.Folder != null ? new ItemId(source.Id) : null;
            item.CopyFrom(source);
            return item;
        }

        internal virtual void CopyFrom(StoreItem source)
        {
            _subject = source.Subject;
            _body = new MessageBody(source.BodyType, source.BodyText ?? string.Empty);
            _itemClass = source.ItemClass;
            _dateTimeSent = source.DateTimeSent;
            _dateTimeReceived = source.DateTimeReceived;
            _dateTimeCreated = source.DateTimeCreated;
            _internetMessageHeaders = new InternetMessageHeaderCollection(
                source.Headers.Select(header => new InternetMessageHeader(header.Key, header.Value)));
            _attachments = new AttachmentCollection(this, source.Attachments.Select(attachment => attachment.Item != null
                ? (Attachment)new ItemAttachment(this, attachment)
                : new FileAttachment(this, attachment)));
        }

        internal T Get<T>(PropertyDefinitionBase property, T value)
        {
            if (!_assigned.Contains(property) && (_propertySet == null || !_propertySet.Includes(property)))
            {
                throw new ServiceObjectPropertyException("You must load or assign this property before you can read its value.", property);
            }

            return value;
        }

        /// <summary>A new item for the store, made of what was assigned; its new attachments get their ids.</summary>
        internal StoreItem ToNewStoreItem(ExchangeStore store, DateTime nowUtc, ExchangeService service, string rootItemId)
        {
            MarkSaved(service, rootItemId);
            var storeItem = new StoreItem
            {
                ItemClass = this is EmailMessage ? StoreItem.EmailMessageClass : "IPM.Post",
                Subject = _subject,
                BodyType = _body?.BodyType ?? BodyType.Text,
                BodyText = _body?.Text ?? string.Empty,
                DateTimeCreated = nowUtc,
                DateTimeReceived = nowUtc,
                LastModifiedTime = nowUtc,
            };
            AddNewAttachments(storeItem, store, nowUtc, rootItemId);
            return storeItem;
        }

        private DateTime GetDate(PropertyDefinitionBase property, DateTime? value)
        {
            Get(property, value);
            if (!value.HasValue)
            {
                // A requested date the store item does not have (for example the sent date of a draft).
                throw new ServiceObjectPropertyException("This property was requested, but it wasn't returned by the server.", property);
            }

            return Service != null ? Service.ToServiceTime(value.Value) : value.Value;
        }

        private void Assign(PropertyDefinitionBase property)
        {
            _assigned.Add(property);
            _changed.Add(property);
        }

        private void RequireId()
        {
            if (Id == null || Service == null)
            {
                throw new InvalidOperationException("This operation can't be performed because this item has no id.");
            }
        }

        private bool HasChanges()
        {
            return _changed.Count != 0
                || _attachments.Removed.Count != 0
                || _attachments.Any(attachment => attachment.Id == null)
                || LoadedItemAttachments().Any(attachment => attachment.Item.HasChanges());
        }

        private IEnumerable<ItemAttachment> LoadedItemAttachments()
        {
            return _attachments.OfType<ItemAttachment>().Where(attachment => attachment.Id != null && attachment.Item != null);
        }

        private void ValidateChanges(StoreItem target)
        {
            foreach (var removed in _attachments.Removed)
            {
                if (target.FindAttachment(removed.Id) == null)
                {
                    throw new DeleteAttachmentException("The attachment '" + removed.Name + "' could not be deleted: it is no longer on the item.");
                }
            }

            foreach (var attachment in LoadedItemAttachments().Where(attachment => attachment.Item.HasChanges()))
            {
                var attachedItem = target.FindAttachment(attachment.Id)?.Item
                    ?? throw new ServiceResponseException(ServiceError.ErrorAttachmentNotFound, "The attachment '" + attachment.Name + "' was not found.");
                attachment.Item.ValidateChanges(attachedItem);
            }
        }

        private void ApplyChanges(StoreItem target, ExchangeStore store, DateTime nowUtc)
        {
            if (!HasChanges())
            {
                return;
            }

            if (_changed.Contains(ItemSchema.Subject))
            {
                target.Subject = _subject;
            }

            if (_changed.Contains(ItemSchema.Body))
            {
                target.BodyType = _body?.BodyType ?? BodyType.Text;
                target.BodyText = _body?.Text ?? string.Empty;
            }

            var removedIds = new HashSet<string>(_attachments.Removed.Select(attachment => attachment.Id));
            target.Attachments.RemoveAll(attachment => removedIds.Contains(attachment.Id));
            _attachments.Removed.Clear();

            // Changes inside attached items are saved with the item that holds them.
            foreach (var attachment in LoadedItemAttachments().Where(attachment => attachment.Item.HasChanges()).ToList())
            {
                attachment.Item.ApplyChanges(target.FindAttachment(attachment.Id).Item, store, nowUtc);
            }

            AddNewAttachments(target, store, nowUtc, RootItemId);
            target.LastModifiedTime = nowUtc;
            _changed.Clear();
        }

        private void AddNewAttachments(StoreItem target, ExchangeStore store, DateTime nowUtc, string rootItemId)
        {
            foreach (var attachment in _attachments.Where(attachment => attachment.Id == null).ToList())
            {
                var storeAttachment = attachment.ToStoreAttachment(store, nowUtc, rootItemId);
                target.Attachments.Add(storeAttachment);
                attachment.MarkSaved(storeAttachment.Id, Service, rootItemId);
            }
        }

        /// <summary>After a new attached item was saved: later loads go through the service to the root item.</summary>
        internal void MarkSaved(ExchangeService service, string rootItemId)
        {
            Service = service;
            RootItemId = rootItemId;
            _changed.Clear();
        }

        private readonly HashSet<PropertyDefinitionBase> _assigned = new HashSet<PropertyDefinitionBase>();
        private readonly HashSet<PropertyDefinitionBase> _changed = new HashSet<PropertyDefinitionBase>();
        private PropertySet _propertySet;
        private string _subject;
        private MessageBody _body;
        private string _itemClass;
        private DateTime? _dateTimeSent;
        private DateTime? _dateTimeReceived;
        private DateTime? _dateTimeCreated;
        private InternetMessageHeaderCollection _internetMessageHeaders;
        private AttachmentCollection _attachments;
    }

    /// <summary>An e-mail message (item class IPM.Note and below).</summary>
    public class EmailMessage : Item
    {
        /// <summary>
        /// In this stub a message can only come from a copy of a store item. The EWS Managed API
        /// has a public EmailMessage constructor that takes an ExchangeService and creates a new,
        /// unsaved message.
        /// </summary>
        internal EmailMessage()
        {
        }

        public EmailAddress From => Get(EmailMessageSchema.From, _from);

        public string InternetMessageId => Get(EmailMessageSchema.InternetMessageId, _internetMessageId);

        public EmailAddressCollection ToRecipients => Get(EmailMessageSchema.ToRecipients, _toRecipients);

        public EmailAddressCollection CcRecipients => Get(EmailMessageSchema.CcRecipients, _ccRecipients);

        public EmailAddressCollection BccRecipients => Get(EmailMessageSchema.BccRecipients, _bccRecipients);

        internal override void CopyFrom(StoreItem source)
        {
            base.CopyFrom(source);
            _from = source.From == null ? null : new EmailAddress(source.From.Name, source.From.Address);
            _internetMessageId = source.InternetMessageId;
            _toRecipients = new EmailAddressCollection(source.ToRecipients);
            _ccRecipients = new EmailAddressCollection(source.CcRecipients);
            _bccRecipients = new EmailAddressCollection(source.BccRecipients);
        }

        private EmailAddress _from;
        private string _internetMessageId;
        private EmailAddressCollection _toRecipients;
        private EmailAddressCollection _ccRecipients;
        private EmailAddressCollection _bccRecipients;
    }

    /// <summary>A mailbox address with its display name (no value equality).</summary>
    public sealed class EmailAddress
    {
        public EmailAddress(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }

        public string Address { get; }
    }

    /// <summary>Recipients of a message.</summary>
    public sealed class EmailAddressCollection : IEnumerable<EmailAddress>
    {
        internal EmailAddressCollection(IEnumerable<EmailAddress> addresses)
        {
            _addresses = addresses.Select(address => new EmailAddress(address.Name, address.Address)).ToList();
        }

        public IEnumerator<EmailAddress> GetEnumerator()
        {
            return _addresses.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly List<EmailAddress> _addresses;
    }

    /// <summary>Body of an item: its text and whether it is HTML or plain text.</summary>
    public sealed class MessageBody
    {
        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        public BodyType BodyType { get; }

        public string Text { get; }
    }

    /// <summary>One internet header of a message.</summary>
    public sealed class InternetMessageHeader
    {
        internal InternetMessageHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }

    /// <summary>The internet headers of a message, in their order.</summary>
    public sealed class InternetMessageHeaderCollection : IEnumerable<InternetMessageHeader>
    {
        internal InternetMessageHeaderCollection(IEnumerable<InternetMessageHeader> headers)
        {
            _headers = headers.ToList();
        }

        public IEnumerator<InternetMessageHeader> GetEnumerator()
        {
            return _headers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly List<InternetMessageHeader> _headers;
    }
}
