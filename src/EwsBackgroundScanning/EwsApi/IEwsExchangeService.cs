using System.Collections.Generic;

using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi {

    /// <summary>
    /// Wrapper over the EWS ExchangeService used by the scanner.
    /// </summary>
    public interface IEwsExchangeService {

        IEwsFolder GetEwsFolder(WellKnownFolderName folderName);

        IEwsItem GetEwsItem(ItemId itemId);
        
        IEnumerable<IEwsFolder> FindFolders(FolderId rootOfSearch);

        /// <summary>
        /// Returns only item ids. Each item is loaded separately through GetEwsItem.
        /// </summary>
        IEnumerable<ItemId> FindItems(FolderId rootOfSearch, SearchFilter.SearchFilterCollection searchFilter);

        /// <summary>
        /// Конвертация формата Id (напр., Legacy, EntryId, StoreId). 
        /// Для корректного перечисления публичных папок требуется конвертация из форматов Uri и EntryId в формат StoreId.
        /// </summary>
        AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat);
    }
}
