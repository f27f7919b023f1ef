/*
 * Builds the EWS item search filter collection from mailbox scan parameters.
 */
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning {

    public interface IItemSearchFilterCollectionFactory {

        SearchFilter.SearchFilterCollection Create(MailBoxScanParameters scanParameters);
    }
}
