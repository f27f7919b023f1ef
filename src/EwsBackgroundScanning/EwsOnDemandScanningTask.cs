/*
 * Configures the base EWS scanning task for an on-demand run. The time limit, message age limit
 * and body scanning come from the assigned on-demand settings, and the scan targets come from its
 * object list, split by the IsMailbox flag. Mailbox entries are resolved by GUID through the
 * mailbox provider, and public folder entries by path against the current public folder set.
 * Entries that cannot be resolved are logged and skipped. The settings must be assigned through
 * OnDemandMailboxScanning before any override that reads them is used.
 */
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.ExtensionAlgorithms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
    using EwsBackgroundScanning.Mailboxes;

    public sealed class EwsOnDemandScanningTask : EwsScanningTaskBase<IOnDemandScanningInformationSubset>
    {
        /// <summary>
        /// Set only through the write-only property below and null until then.
        /// </summary>
        private IOnDemandMailboxScanningSubset _onDemandMailboxScanning;

        private readonly IMailboxProvider _mailboxProvider;

        public EwsOnDemandScanningTask(EwsScanningTaskParameters parameters, IMailboxProvider mailboxProvider)
            : base(parameters)
        {
            _mailboxProvider = mailboxProvider;
        }

        /// <summary>
        /// Write-only: reading it throws NotSupportedException.
        /// </summary>
        public IOnDemandMailboxScanningSubset OnDemandMailboxScanning
        {
            get { throw new NotSupportedException(); }
            set { _onDemandMailboxScanning = value; }
        }

        protected override string TaskName
        {
            get { return "On demand"; }
        }

        protected override bool IsEnabled
        {
            get { return true; }
        }

        protected override bool DoLimitScanningByTime
        {
            get { return _onDemandMailboxScanning.DoLimitScanningByTime; }
        }

        protected override int ScanningTimeLimitInHours
        {
            get { return _onDemandMailboxScanning.ScanningTimeLimitInHours; }
        }

        protected override bool DoScanOnlyRecentMessages
        {
            get { return _onDemandMailboxScanning.DoScanOnlyRecentMessages; }
        }

        protected override int MessageAgeLimitInDays
        {
            get { return _onDemandMailboxScanning.MessageAgeLimitInDays; }
        }
        protected override bool DoScanMessageBody { get { return _onDemandMailboxScanning.DoScanMessageBody; } }

        /// <summary>
        /// This is a lazy iterator, so lookups and logging happen only as the caller enumerates. A
        /// mailbox is yielded only when it is found by GUID and has a valid SMTP address. Both
        /// failure cases log the same not-found message with the user name.
        /// </summary>
        protected override IEnumerable<MailboxDescriptor> GetMailboxesForScanning()
        {
            foreach (IOnDemandMailboxScanningObject mailboxForScan in GetObjectsForScanSpecialType(true))
            {
                MailboxDescriptor mailbox;
                if (_mailboxProvider.TryGetByGuid(mailboxForScan.UserGuid, out mailbox) && mailbox.IsSmtpAddressValid())
                {
                    yield return mailbox;
                    continue;
                }

                Parameters.EwsScanningLogger.LogMailboxNotFound(mailboxForScan.UserName);
            }
        }

        protected override IEnumerable<PublicFolderDescriptor> GetPublicFoldersForScanning()
        {
            // Materialising the entries lets an empty request end before the public folder list
            // provider is queried.
            IOnDemandMailboxScanningObject[] publicFoldersForScan = GetObjectsForScanSpecialType(false).ToArray();
            if (!publicFoldersForScan.Any())
            {
                yield break;
            }

            PublicFoldersSet publicFolders = Parameters.PublicFolderListProvider.GetPublicFolders();

            // Skipped folders are logged only when a requested entry matches them by exact path
            // equality.
            publicFolders.SkippedPublicFolders.Where(skippedFolder => publicFoldersForScan.Any(item => item.PublicFolderPath == skippedFolder.FullFolderName)).ForEach(Parameters.EwsScanningLogger.LogSkippedPublicFolder);

            PublicFolderDescriptor[] availablePublicFolderDescriptors = publicFolders.AvailableForScanningFolders.ToArray();
            foreach (IOnDemandMailboxScanningObject publicFolderForScan in publicFoldersForScan)
            {
                // The first case-insensitive path match is used. A path requested twice is yielded
                // twice, and an unmatched path is logged and skipped.
                PublicFolderDescriptor publicFolderDescriptor = availablePublicFolderDescriptors.FirstOrDefault(description => description.FullFolderName.EqualsIgnoreCase(publicFolderForScan.PublicFolderPath));
                if (publicFolderDescriptor == null)
                {
                    Parameters.EwsScanningLogger.LogPublicFolderNotFound(publicFolderForScan.PublicFolderPath);
                    continue;
                }

                yield return publicFolderDescriptor;
            }
        }

        /// <summary>
        /// The totals count every requested entry, including ones that later fail to resolve. The
        /// processed, scanned and threat counters all start from zero.
        /// </summary>
        protected override void InitializeScanningInformationSubset(IOnDemandScanningInformationSubset subset, int availableMailboxesCount, int availablePublicFoldersCount)
        {
            subset.TotalMailboxesCount = GetObjectsForScanSpecialType(true).Count();
            subset.TotalPublicFoldersCount = GetObjectsForScanSpecialType(false).Count();
            subset.ScannedMailboxesCount = 0;
            subset.ScannedPublicFoldersCount = 0;
            subset.ProcessedPublicFolderCount = 0;
            subset.ProcessedMailboxCount = 0;
            subset.ThreatInMailboxesCount = 0;
            subset.ThreatInPublicFoldersCount = 0;
        }

        /// <summary>
        /// A null object list is treated as empty. Each call filters again and returns a fresh
        /// array.
        /// </summary>
        private IEnumerable<IOnDemandMailboxScanningObject> GetObjectsForScanSpecialType(bool isMailbox)
        {
            return _onDemandMailboxScanning.ObjectsToScan.GetEmptyIfNull().Where(objectToScan => objectToScan.IsMailbox == isMailbox).ToArray();
        }
    }
}
