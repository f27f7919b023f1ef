// Stand-in for the namespace Configuration.SecurityForExchange.Antivirus of the product's configuration library: the subsets of the EWS background and on-demand scans.
using System;
using System.Collections.Generic;

namespace Configuration.SecurityForExchange.Antivirus
{
    /// <summary>Stage of an EWS scanning task, as kept in its information subset.</summary>
    public enum EwsBackgroundScanTaskState
    {
        Started,
        InitializedScanningTask,
        MailboxScanningInProgress,
        PublicFolderScanningInProgress,
        ScanningCompleted,
        TaskStopped,
    }

    /// <summary>Progress of an EWS scanning task, kept so a later run can resume (a settings subset).</summary>
    public interface IMailboxScanningInformationBase
    {
        EwsBackgroundScanTaskState Status { get; set; }

        DateTime DateOfLastScanFinish { get; set; }

        int TotalMailboxesCount { get; set; }

        int TotalPublicFoldersCount { get; set; }

        int ScannedMailboxesCount { get; set; }

        int ScannedPublicFoldersCount { get; set; }

        int ProcessedMailboxCount { get; set; }

        int ProcessedPublicFolderCount { get; set; }

        int ThreatInMailboxesCount { get; set; }

        int ThreatInPublicFoldersCount { get; set; }
    }

    /// <summary>Progress of the background scan (a settings subset).</summary>
    public interface IBackgroundScanningInformationSubset2 : IMailboxScanningInformationBase
    {
    }

    /// <summary>Progress of the on-demand scan (a settings subset).</summary>
    public interface IOnDemandScanningInformationSubset : IMailboxScanningInformationBase
    {
    }

    /// <summary>Mailbox (VSAPI) scanning settings, with the limits of the background scan (a settings subset).</summary>
    public interface IVsapiScanningSettings2
    {
        bool Enabled { get; set; }

        /// <summary>Whether a background scan pass stops after <see cref="StoppingInterval"/> hours.</summary>
        bool EnableStopping { get; set; }

        /// <summary>Hours a background scan pass may run.</summary>
        int StoppingInterval { get; set; }

        /// <summary>Whether the background scan skips message bodies (scans attachments only).</summary>
        bool BackgroundScanningAttachmentMessagesOnly { get; set; }
    }

    /// <summary>Age limit of the messages the background scan takes (a settings subset).</summary>
    public interface IVsapiBackgroundScanningLowerAgeLimitSettings
    {
        bool Enabled { get; set; }

        int DayCount { get; set; }
    }

    /// <summary>One mailbox or public folder an on-demand scan was asked for.</summary>
    public interface IOnDemandMailboxScanningObject
    {
        bool IsMailbox { get; set; }

        Guid UserGuid { get; set; }

        string UserName { get; set; }

        string PublicFolderPath { get; set; }
    }

    /// <summary>What an on-demand scan covers and its limits (a settings subset).</summary>
    public interface IOnDemandMailboxScanningSubset
    {
        bool DoLimitScanningByTime { get; set; }

        int ScanningTimeLimitInHours { get; set; }

        bool DoScanOnlyRecentMessages { get; set; }

        int MessageAgeLimitInDays { get; set; }

        bool DoScanMessageBody { get; set; }

        List<IOnDemandMailboxScanningObject> ObjectsToScan { get; set; }
    }

    /// <summary>The public folder paths an on-demand scan can be asked for (a settings subset).</summary>
    public interface IOnDemandMailboxScanningPublicFolderPaths
    {
        List<string> PublicFolderPaths { get; set; }
    }
}
