/*
 * Runs the EWS calls the scanner needs against one configured service: binding folders and items,
 * paging through folder and item searches, and converting id formats. Items are bound with a fixed
 * property set of ids, subject, body, dates, headers, attachments and recipients. A bound email
 * comes back as the email wrapper. Folder search yields folders lazily, page by page, while item
 * search collects every matching id into a list before returning.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.Common;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
    public sealed class EwsExchangeService : IEwsExchangeService
    {
        private readonly ExchangeService _exchangeService;
        private readonly PropertySet _itemPropertySet;
        /// <summary>
        /// Page size for both folder and item searches. After each page the view offset advances by
        /// this amount.
        /// </summary>
        private const int PageSize = 50;

        public EwsExchangeService(ExchangeService exchangeService)
        {
            _exchangeService = exchangeService;
            _itemPropertySet = CreateItemPropertySet();
        }

        public IEwsFolder GetEwsFolder(WellKnownFolderName folderName)
        {
            return new EwsFolder(_exchangeService, folderName);
        }

        public IEwsItem GetEwsItem(ItemId itemId)
        {
            // One server call that loads only the properties in the set built by
            // CreateItemPropertySet.
            var item = Item.Bind(_exchangeService, itemId, _itemPropertySet, null);
            var email = item as EmailMessage;

            return email == null ? new EwsItem(item) : new EwsEmailMessage(email);
        }

        public IEnumerable<IEwsFolder> FindFolders(FolderId rootOfSearch)
        {            
            // The view is built once and its offset is moved after each page, so the same view
            // object drives every request.
            var folderView = CreateFolderView(PageSize);
            FindFoldersResults folders;
            do
            {
                // Runs lazily: each request is made only when the caller enumerates past the
                // previous page. With 120 folders the offsets are 0, 50 and 100, and the third
                // page of 20 ends the loop because MoreAvailable is false.
                folders = _exchangeService.FindFolders(rootOfSearch, folderView);
                folderView.Offset += PageSize;
                foreach(var folder in folders)
	            {
                    yield return new EwsFolder(folder);
	            }
                
            } while (folders.MoreAvailable);
        }

        public IEnumerable<ItemId> FindItems(FolderId rootOfSearch, SearchFilter.SearchFilterCollection searchFilter)
        {
            var itemIds = new List<ItemId>();
            var itemView = CreateItemView();
            FindItemsResults<Item> findResults;
            do
            {
                findResults = GetNextPage(rootOfSearch, itemView, searchFilter);
                // Only ids are gathered, because the view loads nothing but ids.
                itemIds.AddRange(findResults.Select(elem => elem.Id));
                itemView.Offset += PageSize;
            } while (findResults.MoreAvailable);

            return itemIds;
        }

        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            return _exchangeService.ConvertId(id, destinationFormat);
        }

        private static PropertySet CreateItemPropertySet()
        {
            return new PropertySet(BasePropertySet.IdOnly,
                    ItemSchema.Subject,
                    ItemSchema.Body,
                    ItemSchema.DateTimeCreated,
                    ItemSchema.DateTimeReceived,
                    ItemSchema.DateTimeSent,
                    ItemSchema.ItemClass,
                    ItemSchema.Size,
                    ItemSchema.LastModifiedTime,
                    ItemSchema.ParentFolderId,
                    ItemSchema.IsDraft,
                    ItemSchema.InternetMessageHeaders,
                    ItemSchema.Attachments,
                    EmailMessageSchema.From,
                    EmailMessageSchema.ToRecipients,
                    EmailMessageSchema.CcRecipients,
                    EmailMessageSchema.BccRecipients,
                    EmailMessageSchema.InternetMessageId);
        }

        private static FolderView CreateFolderView(int pageSize)
        {
            // Deep traversal returns every folder below the root, not just its direct children.
            return new FolderView(pageSize)
            {
                Traversal = FolderTraversal.Deep,
                PropertySet = PropertySet.FirstClassProperties,
            };
        }

        private FindItemsResults<Item> GetNextPage(FolderId folderId, ViewBase itemsView, SearchFilter.SearchFilterCollection searchFilter)
        {
            // An empty filter collection selects the unfiltered overload, so a search with no
            // filters returns every item in the folder.
            return searchFilter.Count != 0
                ? _exchangeService.FindItems(folderId, searchFilter, itemsView)
                : _exchangeService.FindItems(folderId, itemsView);
        }

        private static ItemView CreateItemView()
        {
            // Shallow traversal lists only the folder's own items, not those in its subfolders.
            return new ItemView(PageSize)
            {
                Traversal = ItemTraversal.Shallow,
                PropertySet = PropertySet.IdOnly
            };
        }
    }
}
