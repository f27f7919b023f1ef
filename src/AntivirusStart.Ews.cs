using System;
using BusinessRules.Antivirus.EwsBackgroundScanning;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering;
using BusinessRules.Antivirus.EwsBackgroundScanning.Impersonation;
using BusinessRules.Antivirus.EwsBackgroundScanning.Mailboxes;
using BusinessRules.Antivirus.OnScanActions;
using Common.Logging;
using Common.PowerShell;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.ExchangeWebServices;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;
using Enterprise.Common.Threading;
using Enterprise.Logging;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// The start of EWS scanning: the background and on-demand tasks the scheduler runs, the tasks manager the WCF
    /// clients call (in process and through the pool adapter) and the public-folder paths the configuration serves.
    /// <see cref="CreateEwsScanning"/> builds the scanning parts around a given VSAPI processor, so that a test can
    /// begin behind the licence check.
    /// </summary>
    public sealed partial class AntivirusStart
    {
        /// <summary>The pooled clients of the tasks manager: one per scanning task.</summary>
        private const int TasksManagerClientsCount = 2;

        private IComponentLogger _ewsLog;
        private IEwsServiceAddressProvider _ewsAddress;
        private IEwsScanningLogger _ewsScanningLogger;
        private IPublicFolderListProvider _publicFolders;
        private ISubsetLogger _subsetLogger;

        /// <summary>The state of the out-of-process scanner's controller, as the host sets it when it stops.</summary>
        private readonly OutprocControllerState _outprocController = new OutprocControllerState();

        /// <summary>What the scheduler runs for the background scan of mailboxes, then public folders.</summary>
        public EwsBackgroundScanningTask EwsBackgroundScanning { get; private set; }

        /// <summary>What the scheduler runs for an on-demand scan of the mailboxes and public folders the settings name.</summary>
        public EwsOnDemandScanningTask EwsOnDemandScanning { get; private set; }

        /// <summary>The tasks manager in process (the product's WCF service).</summary>
        public IMailboxScanningTasksManager MailboxScanningTasks { get; private set; }

        /// <summary>The tasks manager as the scanning tasks call it: through a pool of its clients, with a timeout and fallbacks.</summary>
        public IMailboxScanningTasksManager MailboxScanningTasksPool { get; private set; }

        /// <summary>The public-folder paths on-demand scanning can be asked for (registered with the configuration).</summary>
        public OnDemandMailboxScanningPublicFolderPathsSubsetStorage PublicFolderPaths { get; private set; }

        /// <summary>The reports the scanning tasks publish, one per mailbox and public folder, for the host's observers.</summary>
        public ReactiveEventPublisher<EwsBackgroundScannerEvent> EwsScanEvents { get; private set; }

        /// <summary>The progress the scanning tasks write: the name of each mailbox and public folder as its scan begins.</summary>
        public FileComponentLogger<EwsBackgroundScannerEvent> EwsScanProgress { get; private set; }

        /// <summary>Sets the tasks' write-only settings from the configuration; call it again after changing those.</summary>
        public void ApplyEwsScanningSettings()
        {
            ApplyEwsScanningSettings(EwsBackgroundScanning, EwsOnDemandScanning);
        }

        /// <summary>
        /// Builds what the scanning tasks share: loggers, the EWS address, the public-folder list with its paths
        /// storage, the Exchange shell.
        /// </summary>
        private void StartEwsScanning()
        {
            _ewsLog = new FileComponentLogger(OutputFolder, "Ews");
            _subsetLogger = new SubsetLogger(_ewsLog);
            var scanningLog = new FileComponentLogger<EwsScanningLoggerEvent>(OutputFolder, "EwsScanning");
            _ewsScanningLogger = new EwsScanningLogger(scanningLog, _eventLog, _resources, "EWS scanning");
            _ewsAddress = new EwsServiceAddressProvider(new ExchangeWebServiceListProvider(_configuration.Load<IAntivirusEwsStartSettings>().EwsServiceAddresses),
                _configuration, scanningLog, _resources);
            ExchangePowerShellScript.Host = new ExchangeStorePowerShellHost();
            _publicFolders = new PublicFolderListProvider(_ewsLog, _configuration, _subsetLogger, StartSettings.ServerName);
            PublicFolderPaths = new OnDemandMailboxScanningPublicFolderPathsSubsetStorage(_publicFolders, _configuration);
            _configuration.Register(PublicFolderPaths);
            EwsScanEvents = new ReactiveEventPublisher<EwsBackgroundScannerEvent>(_ewsLog);
            EwsScanProgress = new FileComponentLogger<EwsBackgroundScannerEvent>(OutputFolder, "EwsProgress");
        }

        /// <summary>
        /// Both scanning tasks over the pooled tasks manager, the manager over the mailbox scanner, and everything
        /// under it down to the given VSAPI processor, which scans each message part.
        /// </summary>
        internal (EwsBackgroundScanningTask Background, EwsOnDemandScanningTask OnDemand, MailboxScanningTasksManager Manager,
            MailboxScanningTasksManagerAdapterForPool Pool) CreateEwsScanning(IAntivirusVsapiProcessor vsapi)
        {
            var settings = _configuration.Load<IAntivirusEwsStartSettings>();
            var support = new FileSupportInformationLogger(OutputFolder);
            var services = new RecoverableEwsExchangeServiceProvider(
                new ExchangeServiceProvider(_configuration, new EwsImpersonationService(), _ewsLog, TimeSpan.FromSeconds(settings.EwsTimeoutSeconds),
                    new VerboseLogComponentInfoProvider(new string[0])),
                new RecoverableEwsExecuter(TimeSpan.FromSeconds(settings.EwsRetryDelaySeconds), support, settings.EwsRetriesCount));
            var filters = new ItemSearchFilterCollectionFactory(_time);
            var messages = new EwsConcurrentMessagesScanner(
                new EwsMessageScanner(new EwsMessagePartScanner(false, vsapi, _ewsLog, ObjectStore),
                    new AntivirusDeletedAttachmentsInfoProvider(Culture, _configuration, _transformer), _ewsLog),
                services, settings.EwsScanningThreadsCount, new ThreadJobExecuter(), _ewsLog);

            // Containers and messages have executers of their own: a container's job waits for its message jobs.
            var manager = new MailboxScanningTasksManager(new ThreadJobExecuter(), new AntivirusMailboxScanner(
                new MailboxEnumeratorFactory(services, filters, _ewsLog), new PublicFolderEnumeratorFactory(services, filters, _ewsLog),
                _ewsLog, _resources, messages));
            var pool = new MailboxScanningTasksManagerAdapterForPool(new ObjectsPool<IMailboxScanningTasksManager>(() => manager, TasksManagerClientsCount),
                _outprocController, support, TimeSpan.FromSeconds(settings.TasksManagerCallTimeoutSeconds));

            var background = new EwsBackgroundScanningTask(TaskParameters(pool, "Background scanning"),
                new MailboxListProvider(_directory, _configuration, _subsetLogger, StartSettings.ServerName));
            var onDemand = new EwsOnDemandScanningTask(TaskParameters(pool, "On-demand scanning"), new MailboxProvider(_directory));
            ApplyEwsScanningSettings(background, onDemand);
            return (background, onDemand, manager, pool);
        }

        internal void ApplyEwsScanningSettings(EwsBackgroundScanningTask background, EwsOnDemandScanningTask onDemand)
        {
            background.MailBoxAntivirusSettings = _configuration.Load<IVsapiScanningSettings2>();
            background.MailboxLowerAgeLimitSettings = _configuration.Load<IVsapiBackgroundScanningLowerAgeLimitSettings>();
            onDemand.OnDemandMailboxScanning = _configuration.Load<IOnDemandMailboxScanningSubset>();
        }

        /// <summary>One pass per start: the scheduler starts each pass.</summary>
        private EwsScanningTaskParameters TaskParameters(IMailboxScanningTasksManager manager, string taskName)
        {
            return new EwsScanningTaskParameters(manager, _ewsLog, EwsScanProgress, EwsScanEvents, _configuration, _time, false,
                ScanningTaskLogging, new EventLogScanningTaskEventsLogger(_eventLog, taskName), _ewsAddress, _ewsScanningLogger, _publicFolders);
        }
    }
}
