/*
 * Matches sender addresses against the bulk-filtering sender whitelist read from the transport
 * antivirus settings. It reapplies the wildcards through SetEmailWildcards whenever that list's
 * change event fires.
 */
using Enterprise.Common.Mailing;

namespace BusinessRules.Antivirus.BulkMessagesFiltering
{
    public class BulkMessagesFilteringSenderAddressMatcher : EmailAddressListMatcher
    {
        public BulkMessagesFilteringSenderAddressMatcher(TransportAntivirusSettings transportAntivirusSettings)
            : base(() => transportAntivirusSettings.BulkMessagesFilteringSenderAddressWhiteList)
        {
            transportAntivirusSettings.OnBulkMessagesFilteringSenderWhiteListSettingsChanged += SetEmailWildcards;
        }
    }
}
