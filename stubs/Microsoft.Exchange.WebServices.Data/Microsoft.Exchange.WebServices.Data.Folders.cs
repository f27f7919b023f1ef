// Stand-in for the folder, id and search result types of the EWS Managed API.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data.Server;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>EWS id of a folder.</summary>
    public sealed class FolderId
    {
        internal FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        /// <summary>An EWS id string (for example from ConvertId) names the folder directly.</summary>
        public static implicit operator FolderId(string uniqueId)
        {
            return uniqueId == null ? null : new FolderId(uniqueId);
        }

        public override string ToString()
        {
            return UniqueId;
        }
    }

    /// <summary>EWS id of an item.</summary>
    public sealed class ItemId
    {
        internal ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        public override string ToString()
        {
            return UniqueId;
        }
    }

    /// <summary>A folder as the server returned it (a copy: later changes on the server are not seen).</summary>
    public sealed class Folder
    {
        private Folder(StoreFolder folder)
        {
            DisplayName = folder.DisplayName;
            Id = new FolderId(folder.Id);
            ParentFolderId = folder.Parent == null ? null : new FolderId(folder.Parent.Id);
        }

        public string DisplayName { get; }

        public FolderId Id { get; }

        public FolderId ParentFolderId { get; }

        /// <summary>Binds a well-known folder of the mailbox the service works for.</summary>
        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return service.Execute("GetFolder " + name, context =>
            {
                var mailbox = context.RequireMailbox();
                return FromStore(name == WellKnownFolderName.Outbox ? mailbox.Outbox : mailbox.MsgFolderRoot);
            });
        }

        internal static Folder FromStore(StoreFolder folder)
        {
            return new Folder(folder);
        }
    }

    /// <summary>One page of a folder search.</summary>
    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(List<Folder> folders, bool moreAvailable)
        {
            _folders = folders;
            MoreAvailable = moreAvailable;
        }

        /// <summary>True when later pages hold more folders.</summary>
        public bool MoreAvailable { get; }

        public IEnumerator<Folder> GetEnumerator()
        {
            return _folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly List<Folder> _folders;
    }

    /// <summary>One page of an item search.</summary>
    public sealed class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(List<TItem> items, bool moreAvailable)
        {
            _items = items;
            MoreAvailable = moreAvailable;
        }

        /// <summary>True when later pages hold more items.</summary>
        public bool MoreAvailable { get; }

        public IEnumerator<TItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly List<TItem> _items;
    }

    /// <summary>An id in one of the formats ConvertId translates between.</summary>
    public abstract class AlternateIdBase
    {
        internal AlternateIdBase(IdFormat format)
        {
            Format = format;
        }

        internal IdFormat Format { get; }
    }

    /// <summary>Id of a public folder in a given format.</summary>
    public class AlternatePublicFolderId : AlternateIdBase
    {
        public AlternatePublicFolderId(IdFormat format, string folderId) : base(format)
        {
            FolderId = folderId;
        }

        public string FolderId { get; }
    }
}
