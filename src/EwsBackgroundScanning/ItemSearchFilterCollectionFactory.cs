/*
 * Builds the EWS search filter that selects items for scanning, using the scan parameters and the
 * current UTC time. Conditions are joined with And, so an item must pass every condition that was
 * added.
 */
using Enterprise.Common;
using Microsoft.Exchange.WebServices.Data;
using static Microsoft.Exchange.WebServices.Data.SearchFilter;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  public sealed class ItemSearchFilterCollectionFactory : IItemSearchFilterCollectionFactory
  {
    public ItemSearchFilterCollectionFactory(ICurrentTimeProvider currentTimeProvider)
    {
      _currentTimeProvider = currentTimeProvider;
    }

    public SearchFilterCollection Create(MailBoxScanParameters scanParameters)
    {
      var searchFilterCollection = new SearchFilterCollection(LogicalOperator.And);
      if (scanParameters.ScanningAgeLimitEnabled)
      {
        // The cutoff is the current time minus the day count. With 30 days, only items last
        // modified within the past 30 days match. A negative count moves the cutoff into the
        // future.
        searchFilterCollection.Add(new IsGreaterThan(ItemSchema.LastModifiedTime, _currentTimeProvider.GetCurrentUtcTime().AddDays(-scanParameters.ScanningAgeLimitDaysCount)));
      }
      
      if (!scanParameters.BodyScanEnabled)
      {
        searchFilterCollection.Add(new IsEqualTo(ItemSchema.HasAttachments, true));
      }

      return searchFilterCollection;
    }

    private readonly ICurrentTimeProvider _currentTimeProvider;
  }
}
