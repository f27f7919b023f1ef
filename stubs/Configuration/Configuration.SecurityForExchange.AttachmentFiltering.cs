// Stand-in for the namespace Configuration.SecurityForExchange.AttachmentFiltering of the product's configuration library (attachment filtering settings).
using System;
using System.Collections.Generic;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.Configuration.Subsets;

namespace Configuration.SecurityForExchange.AttachmentFiltering
{
    /// <summary>
    /// What attachment filtering does, for one rule and for the whole message. Several names are
    /// used for the same job; they share one value.
    /// </summary>
    public enum AttachmentFilteringAction
    {
        /// <summary>Leave the message and its attachments as they are (only report).</summary>
        Skip = 0,
        DoNothing = Skip,
        Exclude = Skip,

        /// <summary>Remove the detected attachments; the message passes without them.</summary>
        Delete = 1,
        DeleteAttach = Delete,
        CleanAttachment = Delete,
        Remove = Delete,

        /// <summary>Remove the whole message (a copy can be kept in the backup).</summary>
        Quarantine = 2,
        DeleteMessage = Quarantine,
        DeleteSuspiciousMessage = Quarantine,
        Drop = Quarantine,

        /// <summary>Send the message to another address instead.</summary>
        Redirect = 3
    }

    /// <summary>Whose addresses a rule applies to.</summary>
    public enum UserScope
    {
        /// <summary>Everybody.</summary>
        All = 0,

        /// <summary>Addresses outside the accepted domains.</summary>
        External = 1,

        /// <summary>Only the addresses in the rule's list.</summary>
        ContainsInList = 2
    }

    /// <summary>Whether attachment filtering is on, and its rules.</summary>
    public interface IAttachmentFilteringSettings4
    {
        bool IsAttachmentFilteringEnabled { get; set; }

        IList<IAttachmentFilteringRule2> Rules { get; set; }
    }

    /// <summary>One attachment filtering rule: what it detects, whom it applies to and what it does.</summary>
    public interface IAttachmentFilteringRule2
    {
        bool IsRuleEnabled { get; set; }

        string RuleName { get; set; }

        Guid RuleId { get; set; }

        AttachmentFilteringAction FilteringAction { get; set; }

        bool DetectPasswordProtected { get; set; }

        bool AddSpamConfidenceLevelHeader { get; set; }

        bool DetectDocumentsWithMacros { get; set; }

        IAttachmentFilteringFileMasks FileMasks { get; set; }

        IAttachmentFilteringFileMasks ExcludedFileMasks { get; set; }

        IAttachmentFilteringFormats FormatIds { get; set; }

        IAttachmentFilteringFormats ExcludedFormatIds { get; set; }

        IAttachmentFilteringKeywords Keywords { get; set; }

        bool DoSaveOriginalCopyToBackup { get; set; }

        bool DoAddSubjectPrefix { get; set; }

        string SubjectPrefix { get; set; }

        IAttachmentFilteringBySizeSettings BySize { get; set; }

        IAttachmentFilteringUsers Recipients { get; set; }

        IAttachmentFilteringUsers Senders { get; set; }

        IAttachmentFilteringExcludedUsers ExcludedRecipients { get; set; }

        IAttachmentFilteringExcludedUsers ExcludedSenders { get; set; }
    }

    /// <summary>File name masks of a rule (such as "*.exe").</summary>
    public interface IAttachmentFilteringFileMasks : IEntityListSettings<string>
    {
    }

    /// <summary>File format ids of a rule (as the format recognizer numbers them).</summary>
    public interface IAttachmentFilteringFormats : IEntityListSettings<uint>
    {
    }

    /// <summary>One keyword a rule searches for.</summary>
    public interface IAttachmentFilteringKeyword
    {
        string Item { get; set; }
    }

    /// <summary>The keywords of a rule.</summary>
    public interface IAttachmentFilteringKeywords : IEntityList<IAttachmentFilteringKeyword>
    {
    }

    /// <summary>Filtering of attachments larger than a limit.</summary>
    public interface IAttachmentFilteringBySizeSettings
    {
        bool IsFilteringBySizeEnabled { get; set; }

        long MaximumSizeInBytes { get; set; }
    }

    /// <summary>The senders or recipients a rule applies to.</summary>
    public interface IAttachmentFilteringUsers : IEntityList<IScanExcludedItem>
    {
        UserScope Scope { get; set; }
    }

    /// <summary>The senders or recipients a rule does not apply to.</summary>
    public interface IAttachmentFilteringExcludedUsers : IEntityList<IScanExcludedItem>
    {
    }

    /// <summary>The senders or recipients of a rule with groups expanded to their members.</summary>
    public interface IGroupExpandedAttachmentFilteringUsers : IEntityList<IExpandedScanExcludedItem>
    {
        UserScope Scope { get; set; }
    }

    /// <summary>The address lists of one rule with groups expanded to their members.</summary>
    public interface IRuleBasedGroupExpandedUsersScanSettings
    {
        Guid RuleId { get; set; }

        IGroupExpandedAttachmentFilteringUsers Senders { get; set; }

        IGroupExpandedAttachmentFilteringUsers Recipients { get; set; }

        IEntityList<IExpandedScanExcludedItem> ExcludedSenders { get; set; }

        IEntityList<IExpandedScanExcludedItem> ExcludedRecipients { get; set; }
    }

    /// <summary>The group-expanded address lists of all enabled rules.</summary>
    public interface IGroupExpandedUsersAttachementFilteringRules : IEntityList<IRuleBasedGroupExpandedUsersScanSettings>
    {
    }

    /// <summary>The template of the text file that replaces attachments deleted by attachment filtering.</summary>
    public interface IAttachmentFilteringReplacementFileContentSubset
    {
        string Content { get; set; }
    }
}
