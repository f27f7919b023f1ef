/*
 * Decorates the exchange service so that every call runs through the recoverable executer. Items
 * it returns are rewrapped in recoverable decorators. Folders, folder sequences, item ids and
 * converted ids are passed back exactly as the inner service returned them.
 */
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering
{
    public sealed class RecoverableEwsExchangeService : IEwsExchangeService
    {
        private readonly IEwsExchangeService _wrapped;
        private readonly IRecoverableEwsExecuter _recoverableEwsExecuter;

        public RecoverableEwsExchangeService(IEwsExchangeService wrapped, IRecoverableEwsExecuter recoverableEwsExecuter)
        {
            _wrapped = wrapped;
            _recoverableEwsExecuter = recoverableEwsExecuter;
        }

        public IEwsFolder GetEwsFolder(WellKnownFolderName folderName)
        {
            return _recoverableEwsExecuter.Execute(() => _wrapped.GetEwsFolder(folderName));
        }

        public IEwsItem GetEwsItem(ItemId itemId)
        {
            // Only the bind runs inside the executer; the wrapping below is local.
            var item = _recoverableEwsExecuter.Execute(() => _wrapped.GetEwsItem(itemId));
            // An EwsEmailMessage from the inner service becomes a RecoverableEwsEmailMessage so
            // its email members stay reachable. Any other result becomes a plain
            // RecoverableEwsItem.
            var email = item as EwsEmailMessage;

            return email == null ? new RecoverableEwsItem(item, _recoverableEwsExecuter) : new RecoverableEwsEmailMessage(email, _recoverableEwsExecuter);
        }

        public IEnumerable<IEwsFolder> FindFolders(FolderId rootOfSearch)
        {
            return _recoverableEwsExecuter.Execute(() => _wrapped.FindFolders(rootOfSearch));
        }

        public IEnumerable<ItemId> FindItems(FolderId rootOfSearch, SearchFilter.SearchFilterCollection searchFilter)
        {
            return _recoverableEwsExecuter.Execute(() => _wrapped.FindItems(rootOfSearch, searchFilter));
        }

        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            return _recoverableEwsExecuter.Execute(() => _wrapped.ConvertId(id, destinationFormat));
        }
    }
}
