/*
 * Produces one message-parts enumerator per item id in a single public folder, using the given
 * search filter. The descriptor identifies the folder by a hex entry id, which the Exchange
 * service converts to an EWS id before the item search. Every resulting item carries the
 * descriptor's full folder name.
 */
using System.Collections.Generic;
using System.Linq;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using Enterprise.Common.Logging;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class PublicFolderEnumerator
	{
		private readonly IEwsExchangeService _exchangeService;
		private readonly PublicFolderDescriptor _publicFolderDescriptor;
		private readonly MessagePartsEnumeratorFactory _messagePartsEnumeratorFactory;
		private readonly SearchFilter.SearchFilterCollection _itemsFilter;
		private readonly IComponentLogger _componentLogger;

		public PublicFolderEnumerator(
			IEwsExchangeService exchangeService,
			PublicFolderDescriptor publicFolderDescriptor,
			MessagePartsEnumeratorFactory messagePartsEnumeratorFactory,
			SearchFilter.SearchFilterCollection itemsFilter,
			IComponentLogger componentLogger)
		{
			_exchangeService = exchangeService;
			_publicFolderDescriptor = publicFolderDescriptor;
			_messagePartsEnumeratorFactory = messagePartsEnumeratorFactory;
			_itemsFilter = itemsFilter;
			_componentLogger = componentLogger;
		}

		public IEnumerable<MessagePartsEnumerator> GetAllMessages()
		{
			var itemsEnumerator = CreateFoldersItemsEnumerator();
			// GetAllMessages is not an iterator, so this conversion call to the service runs as
			// soon as the method is called, not when the sequence is read.
			var folderEwsId = ConvertEntryIdToEwsId(_publicFolderDescriptor.FolderHexEntryId);

			var itemsIds = itemsEnumerator.GetFolderItemsIds(folderEwsId);
			// The Select is lazy: Create runs once per item id, only as the caller enumerates.
			return itemsIds.Select(itemId =>
				_messagePartsEnumeratorFactory.Create(itemId, _publicFolderDescriptor.FullFolderName));
		}

		private string ConvertEntryIdToEwsId(string hexEntryId)
		{
			var alternateId = new AlternatePublicFolderId(IdFormat.HexEntryId, hexEntryId);
			// The cast assumes the service answers this conversion with an
			// AlternatePublicFolderId; only its folder id string is kept.
			var convertedId = (AlternatePublicFolderId)_exchangeService.ConvertId(alternateId, IdFormat.EwsId);
			return convertedId.FolderId;
		}

		private ItemsEnumerator CreateFoldersItemsEnumerator()
		{
			return new ItemsEnumerator(_exchangeService, _componentLogger, _itemsFilter);
		}
	}
}
