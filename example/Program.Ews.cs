/*
 * Runs one pass of the EWS background or on-demand scanning task over a store loaded from a
 * folder, prints the counts the task left in its configuration subset, and saves the store into
 * the output folder. Two handlers share the local container name: the progress handler sets it,
 * and the report handler prints each report under the name set last. A completed background status
 * is moved back to started before the task executes.
 */
using System;
using System.IO;
using BusinessRules.Antivirus;
using BusinessRules.Antivirus.EwsBackgroundScanning;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common.Scheduling;
using Enterprise.Scheduling;
using Microsoft.Exchange.WebServices.Data.Server;

namespace Example
{
    /// <summary>"ews-background" and "ews-ondemand" play the product's scheduler: one pass of the task over a store folder.</summary>
    public static partial class Program
    {
        private static int EwsScan(AntivirusStart start, string storeDirectory, bool onDemand)
        {
            // Set before anything runs; the same object is saved at the end, so whatever the pass
            // changed in it is written out.
            ExchangeStore.Current = ExchangeStoreFiles.Load(storeDirectory);

            // The tasks name each mailbox and public folder as its scan begins, then publish its report.
            var container = string.Empty;
            // MailboxScanning gives the prefix "mailbox "; any other stage gives "public folder ".
            start.EwsScanProgress.Written += (name, stage) => container = (stage == EwsBackgroundScannerEvent.MailboxScanning ? "mailbox " : "public folder ") + name;
            start.EwsScanEvents.Published += (stage, data) =>
            {
                // Other published data is ignored; each set flag appends its suffix, e.g. "mailbox
                // a: 10 messages scanned, 1 with threats, cancelled".
                if (data is EwsMessagesScanningReport report)
                {
                    Console.WriteLine(container + ": " + report.ScannedItemsCount + " messages scanned, " + report.ThreatCount + " with threats"
                                      + (report.CanNotBeScanned ? ", can not be scanned" : string.Empty)
                                      + (report.IsCancelRequested ? ", cancelled" : string.Empty)
                                      + (report.ShouldEwsScanningBeAborted ? ", scan aborted: " + report.CriticalException : string.Empty));
                }
            };

            // As the scheduler: a new background pass once the last one completed; one left in progress or stopped resumes.
            if (!onDemand)
            {
                // On-demand runs leave their status as it stands.
                start.Configuration.Modify<IBackgroundScanningInformationSubset2>(subset =>
                    subset.Status = subset.Status == EwsBackgroundScanTaskState.ScanningCompleted ? EwsBackgroundScanTaskState.Started : subset.Status);
            }

            // The cast gives both branches the common type ITask.
            var task = onDemand ? (ITask)start.EwsOnDemandScanning : start.EwsBackgroundScanning;
            // Passes the enum's default value, not Scheduled as UpdateBases does.
            task.Execute(default(TaskStartReason));

            // Both subsets are read as IMailboxScanningInformationBase, which carries the counts
            // printed below.
            var information = onDemand
                ? (IMailboxScanningInformationBase)start.Configuration.Load<IOnDemandScanningInformationSubset>()
                : start.Configuration.Load<IBackgroundScanningInformationSubset2>();
            Console.WriteLine("mailboxes: " + information.ProcessedMailboxCount + " of " + information.TotalMailboxesCount + " processed, "
                              + information.ScannedMailboxesCount + " scanned, " + information.ThreatInMailboxesCount + " with threats");
            Console.WriteLine("public folders: " + information.ProcessedPublicFolderCount + " of " + information.TotalPublicFoldersCount + " processed, "
                              + information.ScannedPublicFoldersCount + " scanned, " + information.ThreatInPublicFoldersCount + " with threats");
            Console.WriteLine("state: " + information.Status);

            // Written to a "store" subfolder of the output folder, so the input folder is left as
            // it was.
            var output = Path.Combine(start.OutputFolder, "store");
            ExchangeStoreFiles.Save(ExchangeStore.Current, output);
            Console.WriteLine("store written: " + output);
            return 0;
        }
    }
}
