/*
 * Lazily yields one message-parts enumerator for every item in each folder under the mailbox's
 * message-folder root, skipping the Outbox. Folders are fetched once and given full path names
 * relative to the root by FullFolderNameCalculator. Then each folder's item ids are read using the
 * shared item filter. Because the method is an iterator, no EWS call happens until the caller
 * starts enumerating.
 */
using System.Collections.Generic;
using System.Linq;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using BusinessRules.Antivirus.EwsBackgroundScanning.Folders;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Microsoft.Exchange.WebServices.Data;
using SearchFilter = Microsoft.Exchange.WebServices.Data.SearchFilter;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class MailboxEnumerator
	{
		private readonly IEwsExchangeService _ewsExchangeService;
		private readonly IComponentLogger _componentLogger;
		private readonly MessagePartsEnumeratorFactory _messagePartsEnumeratorFactory;
		private readonly SearchFilter.SearchFilterCollection _itemsFilter;
		private readonly FullFolderNameCalculator _fullFolderNameCalculator;

		public MailboxEnumerator(
			SearchFilter.SearchFilterCollection itemsFilter,
			MessagePartsEnumeratorFactory messagePartsEnumeratorFactory, 
			IComponentLogger componentLogger, 
			IEwsExchangeService ewsExchangeService)
		{
			_messagePartsEnumeratorFactory = messagePartsEnumeratorFactory;
			_componentLogger = componentLogger;
			_ewsExchangeService = ewsExchangeService;
			_itemsFilter = itemsFilter;
			_fullFolderNameCalculator = new FullFolderNameCalculator(componentLogger);
		}
		
		public IEnumerable<MessagePartsEnumerator> GetAllMessages()
		{
			var rootFolder = _ewsExchangeService.GetEwsFolder(WellKnownFolderName.MsgFolderRoot);
			var outboxFolder = _ewsExchangeService.GetEwsFolder(WellKnownFolderName.Outbox);
			// The result is materialized so the name calculation and the loop below work on the
			// same descriptor objects. The loop then reads the full names the calculation
			// assigned.
			var allFolders = _ewsExchangeService.FindFolders(rootFolder.Id)
				.Select(folder => new FolderDescriptor(folder)).ToArray();

			_fullFolderNameCalculator.Calculate(allFolders, new FolderDescriptor(rootFolder));

			// The Outbox is recognized by UniqueId and excluded; every other folder found under
			// the root is enumerated.
			foreach (var folder in allFolders.Where(folder => folder.EwsFolder.UniqueId != outboxFolder.UniqueId))
			{
				_componentLogger.WriteVerbose("Enumerating items in folder "
					+ folder.EwsFolder.DisplayName.GetDefaultIfNullOrWhiteSpace("[empty]"));

				// A fresh ItemsEnumerator is built for each folder, using the same filter every
				// time.
				var itemsEnumerator = new ItemsEnumerator(_ewsExchangeService, _componentLogger, _itemsFilter);
				
				foreach (var itemId in itemsEnumerator.GetFolderItemsIds(folder.EwsFolder.Id))
				{
					// Each item is tagged with the full name of its folder as computed above.
					yield return _messagePartsEnumeratorFactory.Create(itemId, folder.FullFolderName);
				}
			}
		}
	}
}
