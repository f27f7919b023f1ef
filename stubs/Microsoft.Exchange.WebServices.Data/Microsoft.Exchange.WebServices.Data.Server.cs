// Stand-in for the Exchange server behind the EWS Managed API: an in-memory store of mailboxes, folders, items and public folders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Exchange.WebServices.Data.Server
{
    /// <summary>
    /// The in-memory Exchange store that <see cref="ExchangeService"/> talks to (the one in <see cref="Current"/> when
    /// the service is created). Holds mailboxes (each with a folder tree under its message-folder root) and the public
    /// folder tree. Every request locks <see cref="SyncRoot"/>.
    /// </summary>
    public sealed class ExchangeStore
    {
        internal const string FolderIdPrefix = "AQMkAD";
        internal const string ItemIdPrefix = "AAMkAD";
        internal const string AttachmentIdPrefix = "AAMkAT";

        public ExchangeStore()
        {
            PublicFolderRoot = new StoreFolder(this, null, null, "IPM_SUBTREE", "public|", true);
        }

        /// <summary>The store new services talk to.</summary>
        public static ExchangeStore Current { get; set; } = new ExchangeStore();

        public object SyncRoot { get; } = new object();

        /// <summary>Newest version the server speaks; a request for a later one fails with ServiceVersionException.</summary>
        public ExchangeVersion ServerVersion { get; set; } = ExchangeVersion.Exchange2013;

        /// <summary>When set, every request fails as if the server refused the connection.</summary>
        public bool IsOffline { get; set; }

        /// <summary>When cleared, every impersonated request fails with ErrorImpersonationDenied.</summary>
        public bool IsImpersonationAllowed { get; set; } = true;

        public IReadOnlyList<StoreMailbox> Mailboxes => _mailboxes;

        /// <summary>Root of the public folders (its children are the top-level public folders).</summary>
        public StoreFolder PublicFolderRoot { get; }

        /// <summary>Every public folder, parents before children.</summary>
        public IReadOnlyList<StoreFolder> PublicFolders => PublicFolderRoot.GetDescendants();

        /// <summary>The mailbox public folders are opened as (their owner); the first mailbox unless set.</summary>
        public StoreMailbox PublicFolderMailbox
        {
            get { return _publicFolderMailbox ?? _mailboxes.FirstOrDefault(); }
            set { _publicFolderMailbox = value; }
        }

        /// <summary>Adds a mailbox with the usual folders (Inbox, Outbox, Sent Items, Deleted Items, Drafts).</summary>
        public StoreMailbox AddMailbox(string smtpAddress)
        {
            lock (SyncRoot)
            {
                if (FindMailbox(smtpAddress) != null)
                {
                    throw new ArgumentException("The mailbox " + smtpAddress + " already exists.", nameof(smtpAddress));
                }

                var mailbox = new StoreMailbox(this, smtpAddress);
                _mailboxes.Add(mailbox);
                return mailbox;
            }
        }

        public StoreMailbox FindMailbox(string smtpAddress)
        {
            return _mailboxes.FirstOrDefault(mailbox => string.Equals(mailbox.SmtpAddress, smtpAddress, StringComparison.OrdinalIgnoreCase));
        }

        public StoreMailbox FindMailboxBySid(string sid)
        {
            return _mailboxes.FirstOrDefault(mailbox => string.Equals(mailbox.Sid, sid, StringComparison.OrdinalIgnoreCase));
        }

        public StoreFolder FindFolder(string id)
        {
            return id != null && _folders.TryGetValue(id, out var folder) ? folder : null;
        }

        public StoreItem FindItem(string id)
        {
            return id != null && _items.TryGetValue(id, out var item) ? item : null;
        }

        /// <summary>A public folder by its EWS id or hex entry id (hex compared ignoring case).</summary>
        public StoreFolder FindPublicFolder(string id, IdFormat format)
        {
            return PublicFolders.FirstOrDefault(folder => format == IdFormat.HexEntryId
                ? string.Equals(folder.HexEntryId, id, StringComparison.OrdinalIgnoreCase)
                : folder.Id == id);
        }

        public void RemoveItem(StoreItem item)
        {
            lock (SyncRoot)
            {
                _items.Remove(item.Id);
                item.Folder?.RemoveItem(item);
                item.Folder = null;
            }
        }

        /// <summary>A new id: stable for a given seed (so a store loaded twice has the same ids), random without one.</summary>
        internal string NewId(string prefix, string seed = null)
        {
            return prefix + Convert.ToBase64String(Hash(seed ?? Guid.NewGuid().ToString()));
        }

        internal static byte[] Hash(string seed)
        {
            return MD5.HashData(Encoding.UTF8.GetBytes(seed));
        }

        internal void Register(StoreFolder folder)
        {
            _folders.Add(folder.Id, folder);
        }

        internal void Register(StoreItem item)
        {
            _items.Add(item.Id, item);
        }

        private readonly List<StoreMailbox> _mailboxes = new List<StoreMailbox>();
        private readonly Dictionary<string, StoreFolder> _folders = new Dictionary<string, StoreFolder>();
        private readonly Dictionary<string, StoreItem> _items = new Dictionary<string, StoreItem>();
        private StoreMailbox _publicFolderMailbox;
    }

    /// <summary>A mailbox: its address, the directory data that names it, and its folders.</summary>
    public sealed class StoreMailbox
    {
        internal StoreMailbox(ExchangeStore store, string smtpAddress)
        {
            SmtpAddress = smtpAddress;
            DisplayName = smtpAddress.Split('@')[0];
            var hash = ExchangeStore.Hash("mailbox|" + smtpAddress.ToLowerInvariant());
            Guid = new Guid(hash);
            Sid = string.Format("S-1-5-21-{0}-{1}-{2}-{3}", BitConverter.ToUInt32(hash, 0), BitConverter.ToUInt32(hash, 4),
                BitConverter.ToUInt32(hash, 8), 1000 + BitConverter.ToUInt16(hash, 12) % 9000);

            var seed = "mailbox|" + smtpAddress.ToLowerInvariant() + "|";
            Root = new StoreFolder(store, this, null, "Root", seed + "#root", false);
            MsgFolderRoot = new StoreFolder(store, this, Root, "Top of Information Store", seed, true);
            Inbox = MsgFolderRoot.GetOrAddFolder("Inbox");
            Outbox = MsgFolderRoot.GetOrAddFolder("Outbox");
            MsgFolderRoot.GetOrAddFolder("Sent Items");
            MsgFolderRoot.GetOrAddFolder("Deleted Items");
            MsgFolderRoot.GetOrAddFolder("Drafts");
        }

        public string SmtpAddress { get; }

        public string DisplayName { get; set; }

        /// <summary>Mailbox GUID (stable for the address).</summary>
        public Guid Guid { get; set; }

        /// <summary>SID of the owner account (stable for the address).</summary>
        public string Sid { get; set; }

        /// <summary>Name of the mailbox database that holds the mailbox.</summary>
        public string DatabaseName { get; set; } = "Mailbox Database 01";

        /// <summary>The mailbox root, above the message-folder root.</summary>
        public StoreFolder Root { get; }

        /// <summary>The message-folder root ("Top of Information Store"); the folders the user sees are below it.</summary>
        public StoreFolder MsgFolderRoot { get; }

        public StoreFolder Inbox { get; }

        public StoreFolder Outbox { get; }

        public override string ToString()
        {
            return SmtpAddress;
        }
    }

    /// <summary>A folder of a mailbox, or a public folder (then <see cref="Mailbox"/> is null).</summary>
    public sealed class StoreFolder
    {
        internal StoreFolder(ExchangeStore store, StoreMailbox mailbox, StoreFolder parent, string displayName, string seed, bool isPathRoot)
        {
            _store = store;
            _seed = seed;
            _isPathRoot = isPathRoot;
            Mailbox = mailbox;
            Parent = parent;
            DisplayName = displayName;
            Id = store.NewId(ExchangeStore.FolderIdPrefix, seed);
            HexEntryId = "00000000" + Convert.ToHexString(ExchangeStore.Hash(seed + "|entryid"));
            store.Register(this);
        }

        public string Id { get; }

        /// <summary>MAPI entry id in hex, the form public folders are listed by.</summary>
        public string HexEntryId { get; }

        public string DisplayName { get; }

        public StoreFolder Parent { get; }

        public StoreMailbox Mailbox { get; }

        public bool IsPublic => Mailbox == null;

        public IReadOnlyList<StoreFolder> Children => _children;

        public IReadOnlyList<StoreItem> Items => _items;

        /// <summary>Path below the message-folder root or the public root, as "\Inbox\Sub" ("" for those roots).</summary>
        public string Path
        {
            get
            {
                if (_isPathRoot || Parent == null)
                {
                    return string.Empty;
                }

                return Parent.Path + @"\" + DisplayName;
            }
        }

        /// <summary>The folder at a relative path ("A/B" or "A\B"), made if missing.</summary>
        public StoreFolder GetOrAddFolder(string path)
        {
            lock (_store.SyncRoot)
            {
                var folder = this;
                foreach (var name in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var child = folder._children.FirstOrDefault(candidate => string.Equals(candidate.DisplayName, name, StringComparison.OrdinalIgnoreCase));
                    if (child == null)
                    {
                        child = new StoreFolder(_store, Mailbox, folder, name, folder._seed + "/" + name.ToLowerInvariant(), false);
                        folder._children.Add(child);
                    }

                    folder = child;
                }

                return folder;
            }
        }

        /// <summary>Puts an item into the folder and gives it and its attachments ids (stable when it has a file name).</summary>
        public StoreItem AddItem(StoreItem item)
        {
            lock (_store.SyncRoot)
            {
                var seed = item.FileName == null ? null : _seed + "|" + item.FileName.ToLowerInvariant();
                item.Id = item.Id ?? _store.NewId(ExchangeStore.ItemIdPrefix, seed);
                item.AssignAttachmentIds(_store, seed);
                item.Folder = this;
                _store.Register(item);
                _items.Add(item);
                return item;
            }
        }

        /// <summary>Every folder below this one, parents before children.</summary>
        public IReadOnlyList<StoreFolder> GetDescendants()
        {
            var result = new List<StoreFolder>();
            foreach (var child in _children)
            {
                result.Add(child);
                result.AddRange(child.GetDescendants());
            }

            return result;
        }

        internal void RemoveItem(StoreItem item)
        {
            _items.Remove(item);
        }

        public override string ToString()
        {
            return (Mailbox?.SmtpAddress ?? "public") + Path;
        }

        private readonly ExchangeStore _store;
        private readonly string _seed;
        private readonly bool _isPathRoot;
        private readonly List<StoreFolder> _children = new List<StoreFolder>();
        private readonly List<StoreItem> _items = new List<StoreItem>();
    }

    /// <summary>An item of the store (an e-mail message unless its class says otherwise), or an attached item.</summary>
    public sealed class StoreItem
    {
        public const string EmailMessageClass = "IPM.Note";

        /// <summary>EWS id; given when the item is put into a folder (attached items get one too, but cannot be bound).</summary>
        public string Id { get; internal set; }

        /// <summary>The folder holding the item; null for attached items and removed ones.</summary>
        public StoreFolder Folder { get; internal set; }

        /// <summary>Name of the .eml file the item was loaded from or is written to.</summary>
        public string FileName { get; set; }

        public string ItemClass { get; set; } = EmailMessageClass;

        public string Subject { get; set; }

        public BodyType BodyType { get; set; } = BodyType.Text;

        public string BodyText { get; set; } = string.Empty;

        public EmailAddress From { get; set; }

        public List<EmailAddress> ToRecipients { get; } = new List<EmailAddress>();

        public List<EmailAddress> CcRecipients { get; } = new List<EmailAddress>();

        public List<EmailAddress> BccRecipients { get; } = new List<EmailAddress>();

        /// <summary>Internet message id with its angle brackets.</summary>
        public string InternetMessageId { get; set; }

        /// <summary>The internet headers in their order (name, value).</summary>
        public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>Sent date in UTC; null when the message has none (it is then not returned by the server).</summary>
        public DateTime? DateTimeSent { get; set; }

        public DateTime? DateTimeReceived { get; set; }

        public DateTime? DateTimeCreated { get; set; }

        public DateTime? LastModifiedTime { get; set; }

        public List<StoreAttachment> Attachments { get; } = new List<StoreAttachment>();

        /// <summary>Items of class IPM.Note and below are e-mail messages (bound as EmailMessage).</summary>
        public bool IsEmailMessage =>
            ItemClass == null || ItemClass.Equals(EmailMessageClass, StringComparison.OrdinalIgnoreCase)
            || ItemClass.StartsWith(EmailMessageClass + ".", StringComparison.OrdinalIgnoreCase);

        /// <summary>Rough size in bytes: texts, headers and attachment contents.</summary>
        public int Size =>
            Encoding.UTF8.GetByteCount((Subject ?? string.Empty) + (BodyText ?? string.Empty))
            + Headers.Sum(header => header.Key.Length + (header.Value ?? string.Empty).Length + 4)
            + Attachments.Sum(attachment => attachment.Item?.Size ?? attachment.Content?.Length ?? 0);

        /// <summary>The value a search filter compares for a property (null when the item has none).</summary>
        internal object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Subject": return Subject;
                case "ItemClass": return ItemClass;
                case "DateTimeCreated": return DateTimeCreated;
                case "DateTimeReceived": return DateTimeReceived;
                case "DateTimeSent": return DateTimeSent;
                case "LastModifiedTime": return LastModifiedTime;
                case "Size": return Size;
                case "IsDraft": return DateTimeSent == null && DateTimeReceived == null;
                case "HasAttachments": return Attachments.Count != 0;
                case "ParentFolderId": return Folder?.Id;
                case "From": return From?.Address;
                case "InternetMessageId": return InternetMessageId;
                default: return null;
            }
        }

        internal StoreAttachment FindAttachment(string id)
        {
            return Attachments.FirstOrDefault(attachment => attachment.Id == id);
        }

        /// <summary>An attachment of this item or of an item attached to it, at any depth.</summary>
        internal StoreAttachment FindAttachmentDeep(string id)
        {
            return FindAttachment(id)
                ?? Attachments.Select(attachment => attachment.Item?.FindAttachmentDeep(id)).FirstOrDefault(found => found != null);
        }

        internal void AssignAttachmentIds(ExchangeStore store, string seed)
        {
            for (var index = 0; index < Attachments.Count; index++)
            {
                var attachment = Attachments[index];
                var attachmentSeed = seed == null ? null : seed + "|" + index;
                attachment.Id = attachment.Id ?? store.NewId(ExchangeStore.AttachmentIdPrefix, attachmentSeed);
                if (attachment.Item != null)
                {
                    attachment.Item.Id = attachment.Item.Id ?? store.NewId(ExchangeStore.ItemIdPrefix, attachmentSeed == null ? null : attachmentSeed + "|item");
                    attachment.Item.AssignAttachmentIds(store, attachmentSeed);
                }
            }
        }

        public override string ToString()
        {
            return ItemClass + " '" + Subject + "'";
        }
    }

    /// <summary>A file attachment (with content) or an attached item.</summary>
    public sealed class StoreAttachment
    {
        public StoreAttachment(string name, string contentType, byte[] content, StoreItem item)
        {
            Name = name;
            ContentType = contentType;
            Content = content;
            Item = item;
        }

        internal StoreAttachment(string id, string name, string contentType, byte[] content, StoreItem item)
            : this(name, contentType, content, item)
        {
            Id = id;
        }

        public string Id { get; internal set; }

        public string Name { get; set; }

        public string ContentType { get; set; }

        /// <summary>Content of a file attachment.</summary>
        public byte[] Content { get; set; }

        /// <summary>The attached item of an item attachment.</summary>
        public StoreItem Item { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
