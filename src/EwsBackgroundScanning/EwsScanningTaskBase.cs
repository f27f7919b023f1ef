/*
 * Runs a background antivirus scan over mailboxes and then public folders through a task manager,
 * and records progress in a persisted configuration subset of type TScanningSubset. Execute
 * repeats passes while continuous scanning is on and no stop or time limit is reached. Each pass
 * checks the EWS address, sorts the containers, initializes the subset, scans mailboxes, then
 * public folders, and writes a final status. Each container is queued as a task, polled until
 * done, cancelled on stop or timeout, and removed. Processed counts stored in the subset let a
 * pass skip containers already handled, and a volatile flag set by TryAbort or by a scanner abort
 * fault is checked between containers and during polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Common.Logging;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.Scheduling;
using Enterprise.Configuration;
using Enterprise.Logging.AdvancedProtection;
using Enterprise.Scheduling;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
    /// <summary>
    /// Derived types supply the switches, limits and container lists through the abstract members,
    /// and decide in InitializeScanningInformationSubset how the subset is prepared for a pass.
    /// </summary>
    public abstract class EwsScanningTaskBase<TScanningSubset> : ITask, IDisposable where TScanningSubset : IMailboxScanningInformationBase
    {
        /// <summary>
        /// Id of the task queued last. The task lambda, the cancel call in the poll loop and the
        /// removal delegate in PerformScanningTask all read it.
        /// </summary>
        private Guid _currentScanningTaskId;

        private bool _isDisposed;
        /// <summary>
        /// Set at the start of each pass, so the time limit applies to one pass and not to the
        /// whole Execute call.
        /// </summary>
        private DateTime _scanningStartUtcTime;

        protected EwsScanningTaskBase(EwsScanningTaskParameters parameters)
        {
            Parameters = parameters;
            // The Modify call runs here, at construction: a subset whose stored status is still
            // one of the in-progress states is set to TaskStopped before any new pass starts.
            Parameters.ConfigurationManager.Modify<TScanningSubset>(InterruptTaskIfInProgress);
        }

        protected abstract string TaskName { get; }

        protected abstract bool IsEnabled { get; }

        protected abstract bool DoLimitScanningByTime { get; }

        protected abstract int ScanningTimeLimitInHours { get; }

        protected abstract bool DoScanOnlyRecentMessages { get; }

        protected abstract int MessageAgeLimitInDays { get; }

        protected abstract bool DoScanMessageBody { get; }

        /// <summary>
        /// Both sequences are sorted and copied to arrays in ScanMailboxesAndPublicFolders, so each
        /// is enumerated once per pass.
        /// </summary>
        protected abstract IEnumerable<MailboxDescriptor> GetMailboxesForScanning();

        protected abstract IEnumerable<PublicFolderDescriptor> GetPublicFoldersForScanning();

        protected abstract void InitializeScanningInformationSubset(TScanningSubset subset,
                                                                    int availableMailboxesCount,
                                                                    int availablePublicFoldersCount);

        #region ITask Members

        public void Execute(TaskStartReason taskStartReason)
        {
            // A disabled task returns before the start is logged, so no stop is logged either.
            if (!IsEnabled) return;


            // Cleared so that a TryAbort from an earlier run does not end this run at once.
            _isTerminationRequested = false;
            Parameters.ScanningTaskStartStopLoggingFacility.LogTaskStarted(taskStartReason);
            Parameters.AntivirusScanningTaskEventsLogger.LogTaskStarted(taskStartReason);

            try
            {
                do
                {
                    // Each pass restarts the clock used by IsTimeoutExpired and GetTimeLeft.
                    _scanningStartUtcTime = Parameters.CurrentTimeProvider.GetCurrentUtcTime();

                    // An exception from a pass is handed to the lambda, which logs it, and then
                    // the loop condition is evaluated as usual.
                    ExceptionHandling.CriticalExceptionSafeHandle(ScanMailboxesAndPublicFolders,
                                                                  exception =>
                                                                      Parameters.ComponentLogger.WriteException(
                                                                          exception));
                } while (Parameters.DoScanContinuously && !IsTerminationRequired());
            }
            finally
            {
                // Inside finally, so both loggers record the stop even if an exception leaves the
                // loop.
                Parameters.ScanningTaskStartStopLoggingFacility.LogTaskStopped();
                Parameters.AntivirusScanningTaskEventsLogger.LogTaskStopped();
            }
        }

        public void TryAbort()
        {
            // Only sets the volatile flag. The running pass sees it at the next container, the
            // next one-second poll or the loop test in Execute, and then stores TaskStopped.
            _isTerminationRequested = true;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Calls after the first do nothing.
            if (_isDisposed) return;

            _isDisposed = true;
            // The stop event is written only if the stored status still shows a scan in progress.
            if (IsScanningInProgress(Parameters.ConfigurationManager.Load<TScanningSubset>()))
            {
                Parameters.AntivirusScanningTaskEventsLogger.LogTaskStopped();
            }
        }

        #endregion

        protected EwsScanningTaskParameters Parameters { get; private set; }

        private void InterruptTaskIfInProgress(TScanningSubset subset)
        {
            // Other states, such as ScanningCompleted or InitializedScanningTask, keep their
            // status and finish date.
            if (!IsScanningInProgress(subset)) return;

            // The finish date uses local time, while the time limit is measured in UTC.
            subset.Status = EwsBackgroundScanTaskState.TaskStopped;
            subset.DateOfLastScanFinish = Parameters.CurrentTimeProvider.GetCurrentLocalTime();
        }

        private static bool IsScanningInProgress(TScanningSubset subset)
        {
            return subset.Status == EwsBackgroundScanTaskState.MailboxScanningInProgress ||
                   subset.Status == EwsBackgroundScanTaskState.PublicFolderScanningInProgress;
        }

        private void ScanMailboxesAndPublicFolders()
        {
            var scanParameters = GetScanParameters();
            // With an invalid address the pass logs and returns before the subset is touched, so
            // the stored status stays as it was. In continuous mode the next pass starts right
            // away.
            if (!IsValidWebServiceAddress(scanParameters.EwsServiceAddress))
            {
                LogInvalidEwsServiceSettings(scanParameters.EwsServiceAddress);
                return;
            }

            Parameters.ComponentLogger.WriteInformation(TaskName + " scan started.");

            // Sorting gives the same order on every pass, which the Skip in
            // PerformInterruptibleScan depends on: the stored processed count must refer to the
            // same leading containers each time.
            var mailboxes = GetMailboxesForScanning().OrderBy(mailbox => mailbox.MailboxName).ToArray();
            var publicFolders =
                GetPublicFoldersForScanning().OrderBy(publicFolder => publicFolder.FolderHexEntryId).ToArray();

            // Runs before any scanning status is set, so the derived type receives this pass's
            // container totals.
            Parameters.ConfigurationManager.Modify<TScanningSubset>(subset =>
                {
                    InitializeScanningInformationSubset(subset, mailboxes.Length, publicFolders.Length);
                    subset.Status = EwsBackgroundScanTaskState.InitializedScanningTask;
                });

            // Mailboxes are always entered first. ScanPublicFolders returns at once if a stop or
            // timeout happened during the mailboxes.
            ScanMailboxes(scanParameters, mailboxes);
            ScanPublicFolders(scanParameters, publicFolders);

            Parameters.ConfigurationManager.Modify<TScanningSubset>(subset =>
                {
                    // Uses the same check as the Execute loop, so a pass cut short by TryAbort, an
                    // abort fault or the time limit is stored as TaskStopped, even if the limit
                    // ran out just after the last container.
                    var state = IsTerminationRequired()
                                    ? EwsBackgroundScanTaskState.TaskStopped
                                    : EwsBackgroundScanTaskState.ScanningCompleted;
                    subset.Status = state;
                    subset.DateOfLastScanFinish = Parameters.CurrentTimeProvider.GetCurrentLocalTime();
                });

            Parameters.ComponentLogger.WriteInformation(TaskName + " scan complete.");
            Parameters.ReactiveLogger.Write(EwsBackgroundScannerEvent.ScanComplete);
        }

        private void ScanMailboxes(MailBoxScanParameters scanParameters, MailboxDescriptor[] mailboxesForScanning)
        {
            Parameters.ConfigurationManager.Modify<TScanningSubset>(
                subset => { subset.Status = EwsBackgroundScanTaskState.MailboxScanningInProgress; });
            // Only the first 1000 names go into the verbose line, which bounds its length.
            Parameters.ComponentLogger.WriteVerbose(TaskName + " scanning first 1000 mailboxes: " +
                                                    mailboxesForScanning.Take(1000)
                                                                        .JoinToString(";", mailbox =>
                                                                        mailbox.MailboxName)
                                                    + ".");

            // Loaded after the status change. Its counts are the starting values for the resume
            // skip and for the running totals.
            var subsetSource = Parameters.ConfigurationManager.Load<TScanningSubset>();

            PerformInterruptibleScan(mailboxesForScanning,
                                     (MailboxDescriptor mailbox) =>
                                         {
                                             // The lower-cased name is written before the scan
                                             // starts. The report is published as soon as the scan
                                             // returns, including reports flagged CanNotBeScanned.
                                             Parameters.ReactiveLogger.Write(mailbox.MailboxName.ToLowerInvariant(),
                                                                             EwsBackgroundScannerEvent.
                                                                                 MailboxScanning);
                                             var report = ScanMailboxAndGetReport(mailbox, scanParameters);
                                             Parameters.ReactiveEventPublisher.Publish(
                                                 EwsBackgroundScannerEvent.MailboxScanReportCreated, report);
                                             return report;
                                         },
                                     UpdateScannedMailboxesCount,
                                     UpdateProcessedMailboxesCount,
                                     UpdateThreatInMailboxesCount,
                                     subsetSource.ScannedMailboxesCount,
                                     subsetSource.ProcessedMailboxCount,
                                     subsetSource.ThreatInMailboxesCount,
                                     "Mailbox");
        }

        private void ScanPublicFolders(MailBoxScanParameters scanParameters,
                                       PublicFolderDescriptor[] publicFoldersForScanning)
        {
            // A stop or timeout during the mailboxes skips public folders and leaves the status at
            // MailboxScanningInProgress until the final Modify in ScanMailboxesAndPublicFolders.
            if (IsTerminationRequired()) return;

            Parameters.ConfigurationManager.Modify<TScanningSubset>(
                subset => subset.Status = EwsBackgroundScanTaskState.PublicFolderScanningInProgress);

            Parameters.ComponentLogger.WriteVerbose(TaskName + " scanning first 1000 public folders: " +
                                                    publicFoldersForScanning.Take(1000)
                                                                            .JoinToString(";",
                                                                                          publicFolder =>
                                                                                          publicFolder.
                                                                                              FullFolderName) +
                                                    ".");

            // Reloaded so that the public-folder counters start from what the subset holds now.
            var subsetSource = Parameters.ConfigurationManager.Load<TScanningSubset>();
            PerformInterruptibleScan(publicFoldersForScanning,
                                     (PublicFolderDescriptor publicFolder) =>
                                         {
                                             Parameters.ReactiveLogger.Write(
                                                 publicFolder.FullFolderName.ToLowerInvariant(),
                                                 EwsBackgroundScannerEvent.PublicFolderScanning);
                                             var report = ScanPublicFolderAndGetReport(publicFolder, scanParameters);
                                             Parameters.ReactiveEventPublisher.Publish(
                                                 EwsBackgroundScannerEvent.PublicFolderScanReportCreated, report);
                                             return report;
                                         },
                                     UpdateScannedPublicFolderCount,
                                     UpdateProcessedPublicFolderCount,
                                     UpdateThreatInPublicFolderCount,
                                     subsetSource.ScannedPublicFoldersCount,
                                     subsetSource.ProcessedPublicFolderCount,
                                     subsetSource.ThreatInPublicFoldersCount,
                                     "Public folder");
        }

        private void PerformInterruptibleScan<TMessageContainerDescriptor>(
            IEnumerable<TMessageContainerDescriptor> allMessageContainers,
            Func<TMessageContainerDescriptor, EwsMessagesScanningReport> performScanAndGetReport,
            Action<int> updateScannedMessageContainerCount,
            Action<int> updateProcessedMessageContainerCount,
            Action<int> updateThreatCount,
            int scannedContainerCount,
            int processedContainerCount,
            int threatCount,
            string messageContainerName)
        {
            // Skip drops containers already processed. Example: ten sorted mailboxes with a stored
            // processed count of 4 leave six to scan. A count of zero scans all of them, and a
            // count at or above the total leaves none.
            List<TMessageContainerDescriptor> messageContainerForScanning =
                allMessageContainers.Skip(processedContainerCount).ToList();

            Parameters.ComponentLogger.WriteInformation(string.Format("{0} scanning {1} count to scan: {2}; {3} ",
                                                                      TaskName, messageContainerName,
                                                                      messageContainerForScanning.Count,
                                                                      messageContainerName) +
                                                        string.Format("count already scanned: {0}.",
                                                                      scannedContainerCount));

            foreach (var messageContainer in messageContainerForScanning)
            {
                // Checked before each container, so a stop lets the current container finish or be
                // cancelled but starts no new one.
                if (IsTerminationRequired()) break;

                var report = performScanAndGetReport(messageContainer);
                // Only a report that is not unscannable, not cancelled and not asking for abortion
                // counts as scanned and adds its threats. Example: of six remaining containers
                // with one unscannable, processed rises from 4 to 10 but scanned rises by only 5.
                if (!report.CanNotBeScanned && !report.IsCancelRequested &&
                    !report.ShouldEwsScanningBeAborted)
                {
                    updateScannedMessageContainerCount(++scannedContainerCount);
                    // Threats are added to the count loaded from the subset, and the running
                    // total, not the increment, is stored.
                    threatCount += report.ThreatCount;
                    updateThreatCount(threatCount);
                }

                // Processed grows for every container reached, so a later pass skips it even if it
                // failed or was cancelled.
                updateProcessedMessageContainerCount(++processedContainerCount);
            }
        }

        /// <summary>
        /// Each of these six writers stores one absolute counter value through its own Modify call,
        /// once per container.
        /// </summary>
        private void UpdateScannedMailboxesCount(int scannedCount)
        {
            Parameters.ConfigurationManager.Modify<TScanningSubset>(
                subset => subset.ScannedMailboxesCount = scannedCount);
        }

        private void UpdateScannedPublicFolderCount(int scannedCount)
        {
            Parameters.ConfigurationManager.Modify<TScanningSubset>(
                subset => subset.ScannedPublicFoldersCount = scannedCount);
        }

        private void UpdateProcessedMailboxesCount(int processedCount)
        {
            Parameters.ConfigurationManager.Modify<TScanningSubset>(
                subset => subset.ProcessedMailboxCount = processedCount);
        }

        private void UpdateProcessedPublicFolderCount(int processedCount)
        {
            Parameters.ConfigurationManager.Modify<TScanningSubset>(
                subset => subset.ProcessedPublicFolderCount = processedCount);
        }

        private void UpdateThreatInMailboxesCount(int threatCount)
        {
            Parameters.ConfigurationManager.Modify<TScanningSubset>(
                subset => subset.ThreatInMailboxesCount = threatCount);
        }

        private void UpdateThreatInPublicFolderCount(int threatCount)
        {
            Parameters.ConfigurationManager.Modify<TScanningSubset>(
                subset => subset.ThreatInPublicFoldersCount = threatCount);
        }

        private EwsMessagesScanningReport ScanMailboxAndGetReport(MailboxDescriptor mailbox,
                                                                  MailBoxScanParameters scanParameters)
        {
            // An invalid descriptor is reported as unscannable without queuing a task, so it is
            // counted as processed but not scanned.
            if (!mailbox.IsValid())
            {
                Parameters.ComponentLogger.WriteError(TaskName + " scanning " +
                                                      string.Format(
                                                          "{0} contains invalid authorization or storage information and can not be scanned.",
                                                          mailbox));
                return new EwsMessagesScanningReport {CanNotBeScanned = true};
            }

            Parameters.ComponentLogger.WriteInformation(string.Format("{0} scanning mailbox {1}.", TaskName, mailbox));
            return PerformScanningTask(
                () => Parameters.MailboxScanningTasksManager.AddMailboxScanningTask(mailbox, scanParameters),
                () => Parameters.EwsScanningLogger.LogMailboxScanError(mailbox));
        }

        private EwsMessagesScanningReport ScanPublicFolderAndGetReport(PublicFolderDescriptor publicFolder,
                                                                       MailBoxScanParameters scanParameters)
        {
            // Public folders have no validity check here and always go to the task manager.
            Parameters.ComponentLogger.WriteInformation(string.Format("{0} scanning public folder {1}.", TaskName,
                                                                      publicFolder));
            return PerformScanningTask(
                () =>
                Parameters.MailboxScanningTasksManager.AddPublicFolderScanningTask(publicFolder, scanParameters),
                () => Parameters.EwsScanningLogger.LogPublicFolderScanError(publicFolder));
        }

        /// <summary>
        /// Mailboxes and public folders both end up here. The id returned by addTask is kept in the
        /// field, and the last delegate uses it to remove the task from the manager.
        /// </summary>
        private EwsMessagesScanningReport PerformScanningTask(Func<Guid> addTask, Action logScanError)
        {
            return ExceptionHandling.CriticalExceptionSafeHandle(() =>
                {
                    _currentScanningTaskId = addTask();
                    // The wait is bounded by what remains of the pass time limit.
                    return AwaitScanningTaskResult(_currentScanningTaskId, GetTimeLeft());
                },
                                                                 exception =>
                                                                     {
                                                                         // An abort fault from the scanner triggers TryAbort
                                                                         // and skips the per-container error log; any other
                                                                         // exception is logged against the container. Both
                                                                         // paths return a CanNotBeScanned report.
                                                                         if (
                                                                             !TryHandleEwsScanAbortionError(
                                                                                 exception))
                                                                         {
                                                                             logScanError();
                                                                         }
                                                                         return new EwsMessagesScanningReport
                                                                                    {
                                                                                        CanNotBeScanned = true
                                                                                    };
                                                                     },
                                                                 () =>
                                                                 Parameters.MailboxScanningTasksManager.
                                                                     RemoveTask(_currentScanningTaskId)
                );
        }

        /// <summary>
        /// Polls once a second. On stop or timeout it cancels the task and returns the last report,
        /// which is not completed. IsCancelRequested is expected there, so the container is counted
        /// as processed but not scanned. The report is read once more on return, so one that asks
        /// for abortion raises the fault even if it completed during a poll.
        /// </summary>
        private EwsMessagesScanningReport AwaitScanningTaskResult(Guid taskId, TimeSpan timeout)
        {
            // The timeout counts from entry into this method, because GetTimeLeft has already
            // subtracted the time the pass has spent.
            DateTime timeOnEntry = Parameters.CurrentTimeProvider.GetCurrentUtcTime();
            EwsMessagesScanningReport report;

            while (!(report = Parameters.MailboxScanningTasksManager.GetTaskReport(taskId)).IsCompleted)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));
                // The flag is read directly rather than through IsTerminationRequired, so nothing
                // is logged here, and the pass time limit acts only through the timeout argument.
                if (_isTerminationRequested ||
                    Parameters.CurrentTimeProvider.GetCurrentUtcTime() - timeOnEntry > timeout)
                {
                    Parameters.MailboxScanningTasksManager.Cancel(_currentScanningTaskId);
                    break;
                }
            }

            return Parameters.MailboxScanningTasksManager.GetTaskReport(taskId);
        }

        /// <summary>
        /// Without DoLimitScanningByTime a container wait is not bounded. Example: an 8-hour limit
        /// with 3 hours spent gives a 5-hour timeout.
        /// </summary>
        private TimeSpan GetTimeLeft()
        {
            if (!DoLimitScanningByTime) return TimeSpan.MaxValue;

            // Once the limit is passed the result is negative, so the first poll after one second
            // exceeds it and cancels the task. Example: an 8-hour limit with 9 hours spent gives
            // minus one hour.
            return (TimeSpan.FromHours(ScanningTimeLimitInHours) -
                    (Parameters.CurrentTimeProvider.GetCurrentUtcTime() - _scanningStartUtcTime));
        }

        private bool TryHandleEwsScanAbortionError(Exception exception)
        {
            // Only this typed fault counts as an abortion request. A plain FaultException or any
            // other exception returns false.
            if (exception is FaultException<EwsScanMustBeAbortedError>)
            {
                Parameters.ComponentLogger.WriteError(TaskName + " scanning outproc scanner requested EWS scan " +
                                                      "task abortion.");
                Parameters.EwsScanningLogger.LogScannerRequestAbortion();
                // TryAbort makes IsTerminationRequired true. That ends the container loop, skips
                // public folders, stores TaskStopped and ends the loop in Execute.
                TryAbort();
                return true;
            }
            return false;
        }

        private void LogInvalidEwsServiceSettings(string ewsServiceAddress)
        {
            Parameters.ComponentLogger.WriteError(TaskName + " scan can not be performed due to incorrect EWS " +
                                                  "service address " + ewsServiceAddress + ".");
        }

        private static bool IsValidWebServiceAddress(string ewsServiceAddress)
        {
            return ewsServiceAddress.IsWellFormedUri(UriKind.Absolute);
        }

        private MailBoxScanParameters GetScanParameters()
        {
            // Built fresh for each pass, so a changed address or setting takes effect from the
            // next pass.
            return new MailBoxScanParameters(Parameters.EwsServiceAddressProvider.GetEwsServiceAddress(),
                                             DoScanOnlyRecentMessages, MessageAgeLimitInDays, DoScanMessageBody);
        }

        #region Termination state

        private volatile bool _isTerminationRequested;

        /// <summary>
        /// Checks the abort flag first, then the time limit, and writes an information line every
        /// time it returns true, so repeated checks after a stop log repeatedly.
        /// </summary>
        private bool IsTerminationRequired()
        {
            if (_isTerminationRequested)
            {
                Parameters.ComponentLogger.WriteInformation(TaskName + " scanning termination was requested.");
                return true;
            }

            if (IsTimeoutExpired())
            {
                Parameters.ComponentLogger.WriteInformation(TaskName + " scanning timeout was expired.");
                return true;
            }

            return false;
        }

        private bool IsTimeoutExpired()
        {
            if (!DoLimitScanningByTime) return false;

            DateTime currentTime = Parameters.CurrentTimeProvider.GetCurrentUtcTime();
            // The test is strict: with an 8-hour limit, a pass started at 01:00 UTC is still
            // within it at exactly 09:00 and has expired a moment later.
            return currentTime - _scanningStartUtcTime > TimeSpan.FromHours(ScanningTimeLimitInHours);
        }

        #endregion
    }

    /// <summary>
    /// Holds the shared dependencies and the continuous-scan switch for the task. Values are set
    /// only in the constructor and are read afterwards.
    /// </summary>
    public sealed class EwsScanningTaskParameters
    {
        public EwsScanningTaskParameters(
            IMailboxScanningTasksManager mailboxScanningTasksManager,
            IComponentLogger componentLogger,
            IComponentLogger<EwsBackgroundScannerEvent> reactiveLogger,
            IReactiveEventPublisher<EwsBackgroundScannerEvent> reactiveEventPublisher,
            IConfigurationManager configurationManager,
            ICurrentTimeProvider currentTimeProvider,
            bool doScanContinuously,
            IScanningTaskStartStopLoggingFacility scanningTaskStartStopLoggingFacility,
            IAntivirusScanningTaskEventsLogger antivirusScanningTaskEventsLogger,
            IEwsServiceAddressProvider ewsServiceAddressProvider,
            IEwsScanningLogger ewsScanningLogger,
            IPublicFolderListProvider publicFolderListProvider)
        {
            MailboxScanningTasksManager = mailboxScanningTasksManager;

            ComponentLogger = componentLogger;
            ReactiveLogger = reactiveLogger;
            ReactiveEventPublisher = reactiveEventPublisher;

            ConfigurationManager = configurationManager;
            CurrentTimeProvider = currentTimeProvider;

            DoScanContinuously = doScanContinuously;

            ScanningTaskStartStopLoggingFacility = scanningTaskStartStopLoggingFacility;
            AntivirusScanningTaskEventsLogger = antivirusScanningTaskEventsLogger;

            EwsServiceAddressProvider = ewsServiceAddressProvider;
            EwsScanningLogger = ewsScanningLogger;

            PublicFolderListProvider = publicFolderListProvider;
        }

        public IMailboxScanningTasksManager MailboxScanningTasksManager { get; private set; }

        public IComponentLogger ComponentLogger { get; private set; }

        public IComponentLogger<EwsBackgroundScannerEvent> ReactiveLogger { get; private set; }

        public IReactiveEventPublisher<EwsBackgroundScannerEvent> ReactiveEventPublisher { get; private set; }

        public IConfigurationManager ConfigurationManager { get; private set; }

        public ICurrentTimeProvider CurrentTimeProvider { get; private set; }

        /// <summary>
        /// When true, Execute starts a new pass after each one until a stop or timeout.
        /// </summary>
        public bool DoScanContinuously { get; private set; }

        public IScanningTaskStartStopLoggingFacility ScanningTaskStartStopLoggingFacility { get; private set; }

        public IAntivirusScanningTaskEventsLogger AntivirusScanningTaskEventsLogger { get; private set; }

        public IEwsServiceAddressProvider EwsServiceAddressProvider { get; private set; }

        public IEwsScanningLogger EwsScanningLogger { get; private set; }

        public IPublicFolderListProvider PublicFolderListProvider { get; private set; }
    }
}
