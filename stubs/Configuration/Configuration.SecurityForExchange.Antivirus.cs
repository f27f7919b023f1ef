// Stand-in for the namespace Configuration.SecurityForExchange.Antivirus of the product's configuration library (anti-virus settings subsets).
using Configuration.SecurityForExchange.ScanExcludedItem;
using Configuration.SecurityForExchange.Scheduling.Subsets;
using Enterprise.Configuration.Subsets;
using Enterprise.Configuration.Subsets.Antivirus;

namespace Configuration.SecurityForExchange.Antivirus
{
    /// <summary>What anti-virus scanning does with infected objects (shared by transport and mailbox scanning).</summary>
    public interface IAntivirusActionSettings
    {
        AntivirusAction Infected { get; set; }

        bool SaveOriginalCopyToBackup { get; set; }
    }

    /// <summary>Anti-virus actions of transport scanning.</summary>
    public interface ITransportAntivirusActionSettings2 : IAntivirusActionSettings
    {
    }

    /// <summary>Anti-virus actions of mailbox (VSAPI) scanning.</summary>
    public interface IMailboxAntivirusActionSettings : IAntivirusActionSettings
    {
        AntivirusRestrictedAction Protected { get; set; }
    }

    /// <summary>Whether anti-virus protection is on.</summary>
    public interface IAntivirusGeneralSettings
    {
        bool ProtectionEnabled { get; set; }
    }

    /// <summary>Whether anti-virus protection of the transport is on.</summary>
    public interface ITransportAntivirusGeneralSettings : IAntivirusGeneralSettings
    {
    }

    /// <summary>What anti-virus scanning leaves out: file masks, archives, nesting depth, addresses.</summary>
    public interface IAntivirusExclusionSettings3
    {
        IEntityListSettings<IFileMask> ExcludedFileMasks { get; set; }

        bool ExcludeArchives { get; set; }

        bool UseMaximumDepth { get; set; }

        int MaximumDepth { get; set; }

        IEntityListSettings<IScanExcludedItem> ExcludedEmailAddresses { get; set; }
    }

    /// <summary>The excluded addresses of anti-virus scanning with groups expanded to their members.</summary>
    public interface IGroupExpandedAntivirusUserScanExclusions : IEntityListSettings<IExpandedScanExcludedItem>
    {
    }

    /// <summary>Settings common to all anti-virus scanning.</summary>
    public interface ICommonAntivirusSettings2
    {
        /// <summary>How long to wait for the reputation cloud, in seconds.</summary>
        int CloudTimeout { get; set; }
    }

    /// <summary>Bulk (mass) mail filtering: limits, checks, action and excluded senders.</summary>
    public interface IBulkMessagesFilteringSettings
    {
        bool IsProtectionEnabled { get; set; }

        bool DoCheckAttachment { get; set; }

        bool DoCheckSubject { get; set; }

        int MaximumMailsCount { get; set; }

        int PeriodInMinutes { get; set; }

        AntivirusRestrictedAction Action { get; set; }

        IEntityListSettings<IScanExcludedItem> ExcludedEmailAddresses { get; set; }
    }

    /// <summary>The excluded senders of bulk mail filtering with groups expanded to their members.</summary>
    public interface IGroupExpandedBulkMessagesFilteringExclusions : IEntityListSettings<IExpandedScanExcludedItem>
    {
    }

    /// <summary>One subject prefix: whether it is added and its text.</summary>
    public interface ISubjectPrefixSettings
    {
        bool AddSubjectPrefix { get; set; }

        string SubjectPrefix { get; set; }
    }

    /// <summary>The subject prefixes for infected messages, for internal and for external recipients.</summary>
    public interface ITransportAntivirusActionSubjectPrefixSubset2
    {
        ISubjectPrefixSettings Infected { get; set; }

        ISubjectPrefixSettings InfectedForExternal { get; set; }
    }

    /// <summary>When background scanning of the mailboxes runs.</summary>
    public interface IVsapiBackgroundScanningScheduleSettings
    {
        BackgroundScanningScheduleType Type { get; set; }

        IEveryDaySchedule EveryDaySchedule { get; set; }

        ISelectedDaysSchedule SelectedDaysSchedule { get; set; }

        IMonthlySchedule MonthlySchedule { get; set; }
    }

    /// <summary>The scanning version VSAPI stamps on scanned items; a new value makes Exchange rescan.</summary>
    public interface IVsapiVersionSettings
    {
        uint Version { get; set; }
    }

    /// <summary>The template of the text file that replaces attachments deleted by anti-virus scanning.</summary>
    public interface IAntivirusReplacementFileContentSubset
    {
        string Content { get; set; }
    }
}
