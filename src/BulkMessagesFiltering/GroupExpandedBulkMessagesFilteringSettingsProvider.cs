/*
 * Connects bulk-filtering settings to the group-expanding exclusion provider. It tells the base
 * class to use the settings' ExcludedEmailAddresses as the exclusion list. All other behaviour,
 * including expanding groups, comes from the base class.
 */
using System.Diagnostics.CodeAnalysis;
using Common.Directory;
using Common.UserScanExclusion;
using Enterprise.Configuration.Subsets;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.ScanExcludedItem;

namespace BusinessRules.Antivirus.BulkMessagesFiltering
{
    [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
    public sealed class GroupExpandedBulkMessagesFilteringSettingsProvider :
        GroupExpandedAntivirusUserScanExclusionsProvider
            <IBulkMessagesFilteringSettings, IGroupExpandedBulkMessagesFilteringExclusions>
    {
        public GroupExpandedBulkMessagesFilteringSettingsProvider(
            GroupExpandedUserScanExclusionsProviderArguments<IBulkMessagesFilteringSettings> arguments)
            : base(arguments)
        {
        }

        protected override IEntityListSettings<IScanExcludedItem> GetExclusionListProperty(
            IBulkMessagesFilteringSettings bulkMessagesFilteringSettings)
        {
            return bulkMessagesFilteringSettings.ExcludedEmailAddresses;
        }
    }
}
