/*
 * Lists the ids of the items in one folder that match a fixed search filter, using the injected
 * EWS service. Failures are logged instead of being passed to the caller.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Microsoft.Exchange.WebServices.Data;
using static Microsoft.Exchange.WebServices.Data.SearchFilter;
using System;
using System.Collections.Generic;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  internal sealed class ItemsEnumerator
  {
    public ItemsEnumerator(IEwsExchangeService exchangeService, IComponentLogger componentLogger, SearchFilterCollection itemsFilter)
      : this(exchangeService, componentLogger)
    {
      _itemsFilter = itemsFilter;
    }

    /// <summary>
    /// Only reachable through the public constructor, which also sets the filter.
    /// </summary>
    private ItemsEnumerator(IEwsExchangeService exchangeService, IComponentLogger componentLogger)
    {
      _exchangeService = exchangeService;
      _componentLogger = componentLogger;
    }

    public IEnumerable<ItemId> GetFolderItemsIds(FolderId folderId)
    {
      // Exceptions routed to the fallback are logged and produce an empty id array, so to the
      // caller a failing folder looks the same as an empty one.
      return ExceptionHandling.CriticalExceptionSafeHandle<IEnumerable<ItemId>>(
        () => _exchangeService.FindItems(folderId, _itemsFilter),
        (Exception exception) =>
                                                         {
                                                           _componentLogger.WriteException(exception);
                                                           return new ItemId[0];
                                                         });
    }

    private readonly IEwsExchangeService _exchangeService;
    private readonly IComponentLogger _componentLogger;
    private readonly SearchFilterCollection _itemsFilter;
  }
}
