/*
 * Supplies the email-address exclusion list, taken from antivirus exclusion settings, to the
 * group-expanding exclusion provider in the base class. The base class receives its arguments
 * unchanged.
 */
namespace BusinessRules.Antivirus
{
    using Configuration.SecurityForExchange.Antivirus;
    using Configuration.SecurityForExchange.ScanExcludedItem;
    using Common.UserScanExclusion;
    using Enterprise.Configuration.Subsets;

    public sealed class GroupExpandedAntivirusUserScanExclusionsSubsetProvider :
        GroupExpandedAntivirusUserScanExclusionsProvider<IAntivirusExclusionSettings3, IGroupExpandedAntivirusUserScanExclusions>
    {
        public GroupExpandedAntivirusUserScanExclusionsSubsetProvider(GroupExpandedUserScanExclusionsProviderArguments<IAntivirusExclusionSettings3> arguments)
            : base(arguments)
        { }

        /// <summary>
        /// Selects ExcludedEmailAddresses as the list of excluded items. No other list in the
        /// subset is read here.
        /// </summary>
        protected override IEntityListSettings<IScanExcludedItem> GetExclusionListProperty(IAntivirusExclusionSettings3 userScanExclusionSubset)
        {
            return userScanExclusionSubset.ExcludedEmailAddresses;
        }
    }
}
