/*
 * Builds the transport scanning pipeline and, from the same constructor, every other part of the
 * start. The constructor runs in a fixed order: it loads the start settings from the JSON file and
 * creates the output folder. It then makes the file-backed services, builds Settings and expands
 * its address lists, and creates the four transport filters. Transport is set up lazily, so
 * CreateProcessor runs only when the processor is first needed. VSAPI, the bases update tasks, the
 * background scan schedule and EWS scanning follow. CreateProcessor subscribes post-scan handlers
 * to a TransportProcessor, adds a bulk messages processor and assembles a core from several filter
 * groups. Logs, statistics, mail, event log entries and quarantine all go to files under
 * OutputFolder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Antivirus.AttachmentFiltering;
using BusinessRules.Antivirus.BulkMessagesFiltering;
using BusinessRules.Antivirus.Logging;
using BusinessRules.Antivirus.Notification;
using BusinessRules.Antivirus.OnProcessedActions;
using BusinessRules.Antivirus.OnScanActions;
using BusinessRules.Antivirus.OnScanActions.ContentFiltering;
using BusinessRules.Antivirus.PreprocessFilters;
using BusinessRules.Antivirus.ScanningTaskEventHandlers;
using BusinessRules.Scanning;
using BusinessRules.Scanning.AcceptedDomains;
using BusinessRules.Scanning.Keywords;
using BusinessRules.Scanning.Logging;
using Common.Emailing;
using Common.PerformanceCounters;
using Common.Statistics;
using Common.UserScanExclusion;
using Configuration.SecurityForExchange;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Configuration.SecurityForExchange.Ksn;
using Configuration.SecurityForExchange.Licensing;
using Configuration.SecurityForExchange.Notifications;
using Enterprise.Common;
using Enterprise.Common.ActiveDirectory;
using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.ExecutionContext;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.Threading;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Logging.AdvancedProtection;
using Enterprise.Notifications.Notifiers;
using Enterprise.Notifications.Transformation;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antivirus;
using Enterprise.Statistics.Schema;
using InterceptorContext;
using Kse.Ksc.Integration.Interfaces;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// The start of transport scanning: builds <see cref="Transport"/> from the settings file and the
    /// platform services, and keeps its parts reachable (a test can build a processor behind the
    /// licence check with <see cref="CreateProcessor"/>).
    /// </summary>
    public sealed partial class AntivirusStart
    {
        /// <summary>
        /// Fixed culture for entity providers and deleted-attachment info, so output does not
        /// depend on the machine's culture.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// Every Load in the start reads from this JSON configuration; KeepConfigurationChanges
        /// directs its changes to configuration.json in OutputFolder.
        /// </summary>
        private readonly JsonConfiguration _configuration;
        private readonly IResourceProvider _resources = new EnglishResourceProvider();
        private readonly ITemplateTransformer _transformer = new TemplateTransformer();
        /// <summary>
        /// One clock shared by the loggers, backups, bases update, background scan schedule and
        /// bulk filtering.
        /// </summary>
        private readonly ICurrentTimeProvider _time = new SystemTimeProvider();
        private readonly IAcceptedDomainsProvider _domains;
        /// <summary>
        /// The "Transport" component log, also used by the VSAPI filters, backuper and processor
        /// wrappers.
        /// </summary>
        private readonly IComponentLogger _log;
        private readonly IFilterLogger<IAntivirusTransportMessage> _filterLog;
        private readonly IStatisticsComponentDataSink _statistics;
        private readonly IEventLogLogger _eventLog;
        private readonly IAsyncEmailSender _email;
        /// <summary>
        /// Used for group expansion through Arguments and by the VSAPI backuper.
        /// </summary>
        private readonly IDirectoryEntryFactory _directory = new ExchangeStoreDirectoryEntryFactory();

        public AntivirusStart(string settingsPath, string outputFolder = null)
        {
            // Nothing else can be configured before this, since StartSettings and OutputFolder
            // come from the loaded file.
            _configuration = new JsonConfiguration(settingsPath);
            StartSettings = _configuration.Load<IAntivirusStartSettings>();
            // A null outputFolder falls back to the settings file's folder. GetFullPath resolves a
            // relative path against the current directory now, so later working directory changes
            // do not move the output.
            OutputFolder = Path.GetFullPath(outputFolder ?? StartSettings.OutputFolder);
            // Creates the folder if absent (nothing happens if it exists). It must precede
            // KeepConfigurationChanges and every file logger below, all of which write into it.
            Directory.CreateDirectory(OutputFolder);
            KeepConfigurationChanges();

            // The accepted domains come from the start settings and are shared by scan logs,
            // notifiers, subject modification and bulk filtering.
            _domains = new AcceptedDomainsProvider(StartSettings.AcceptedDomains);
            _log = new FileComponentLogger(OutputFolder, "Transport");
            _filterLog = new FilterLogger<IAntivirusTransportMessage>(_log);
            _statistics = new FileStatisticsSink(OutputFolder);
            _eventLog = new FileEventLogLogger(OutputFolder);
            _email = new FileEmailSender(OutputFolder);
            // One object store, shared by both engines, the keyword scanner and the backupers of
            // the transport and VSAPI pipelines.
            ObjectStore = new ObjectStore();
            // One counter repository serves both the transport and the VSAPI processors.
            Counters = new PerformanceCounterRepository<BusinessRulesAntivirusVerdict>(AntivirusPerformanceCounterSet.Instance);

            // Filled before the filters and the rules provider, whose constructors read it.
            Settings = new TransportAntivirusSettings
            {
                TransportGeneralSettings = _configuration.Load<ITransportAntivirusGeneralSettings>(),
                TransportActionSettings = _configuration.Load<ITransportAntivirusActionSettings2>(),
                TransportAttachmentFilteringSettings = _configuration.Load<IAttachmentFilteringSettings4>(),
                KsnCloudSettingsSubset = _configuration.Load<IKsnCloudSettingsSubset4>(),
                CommonSettings = _configuration.Load<ICommonAntivirusSettings2>(),
                LicensingStatus = _configuration.Load<ILicensingStatusSubset>(),
                ExclusionSettings = _configuration.Load<IAntivirusExclusionSettings3>(),
                PerformanceSettings = new AntivirusPerformanceSettings
                {
                    Timeout = TimeSpan.FromSeconds(StartSettings.ScanTimeoutSeconds),
                    SkipRepeatedScanning = StartSettings.SkipRepeatedScanning
                },
                UpdateStatus = _configuration.Load<IAntivirusUpdateStatusSubset>(),
                ErrorFilterAction = StartSettings.ErrorFilterAction,
                TimeoutFilterAction = StartSettings.TimeoutFilterAction,
                AntivirusSubjectPrefixSettings = _configuration.Load<ITransportAntivirusActionSubjectPrefixSubset2>(),
                BulkMessagesFilteringSettings = _configuration.Load<IBulkMessagesFilteringSettings>()
            };
            // MailboxSettings is still null here, so only the three transport lists are filled;
            // StartVsapi calls this again.
            ExpandAddressLists();

            // The interceptor status header name is passed to three of these filters, the fallback
            // processor and the switch filter.
            var header = StartSettings.InterceptorStatusHeaderName;
            // The stamp filter gets Settings through its initializer rather than its constructor.
            AntivirusFilters = new IAntivirusTransportPreprocessFilter[]
            {
                new AntivirusTransportLicenseBasedFilter(
                    new LicenseBasedFilterParameters<IAntivirusTransportMessage>(_filterLog, StartSettings.ServerName, _resources,
                        () => new LicensingStatusProvider(), () => new FileComponentLogger<LicensingEventType>(OutputFolder, "Licensing"), () => _statistics),
                    header),
                new AntivirusTransportAddressBasedFilter(_filterLog, _log, new FileComponentLogger<MessageFilterEvents>(OutputFolder, "Filters"),
                    header, Settings, () => _statistics, StartSettings.ServerName),
                new AntivirusTransportBasesStatusBasedFilter(_filterLog, header, new AntivirusBasesStatusHolder { StatusSubset = Settings.UpdateStatus }),
                new AntivirusTransportStampBasedFilter(_filterLog) { AntivirusSettings = Settings }
            };

            // Lazy<T> with a factory defaults to thread-safe single creation, so concurrent first
            // calls build one processor. An exception thrown by CreateProcessor is cached and
            // rethrown on later calls.
            var processor = new Lazy<IAntivirusTransportProcessor>(() => CreateProcessor(AntivirusFilters));
            // The wrapper receives a delegate, not a processor, so constructing AntivirusStart
            // never runs CreateProcessor itself.
            Transport = new AntivirusTransportProcessorLazyWrapper(() => processor.Value);

            // It must follow Settings, since MailboxSettings takes its performance settings from
            // it. It must also come before CreateEwsScanning, which is handed Vsapi.
            StartVsapi();
            BasesUpdate = CreateBasesUpdate();
            // The update task wraps the bases update task, so BasesUpdate must exist first.
            UpdateTask = CreateUpdateTask(BasesUpdate);
            BackgroundScanningSchedule = CreateBackgroundScanningSchedule();
            StartEwsScanning();
            (EwsBackgroundScanning, EwsOnDemandScanning, MailboxScanningTasks, MailboxScanningTasksPool) = CreateEwsScanning(Vsapi);
        }

        /// <summary>What the transport agent calls once per message.</summary>
        public IAntivirusTransportProcessor Transport { get; }

        /// <summary>
        /// Loaded first; it supplies the output folder, server name, header names, timeout, filter
        /// actions and fallback action.
        /// </summary>
        public IAntivirusStartSettings StartSettings { get; }

        /// <summary>
        /// The filters and most post-scan handlers keep and read this object.
        /// </summary>
        public TransportAntivirusSettings Settings { get; }

        /// <summary>Where the host puts the message content, and where the cleaned content is left.</summary>
        public IObjectStore ObjectStore { get; }

        /// <summary>The anti-virus pre-process filters in their order: licence, address, bases, stamp.</summary>
        internal IReadOnlyList<IAntivirusTransportPreprocessFilter> AntivirusFilters { get; }

        public PerformanceCounterRepository<BusinessRulesAntivirusVerdict> Counters { get; }

        /// <summary>
        /// Always a full path; every file logger, sink and the kept configuration write under it.
        /// </summary>
        public string OutputFolder { get; }

        /// <summary>
        /// Exposes the same JSON configuration that every Load reads.
        /// </summary>
        public IConfigurationManager Configuration
        {
            get { return _configuration; }
        }

        /// <summary>
        /// Fills the group-expanded address lists of <see cref="Settings"/> and <see cref="MailboxSettings"/> from the configured ones;
        /// call it again after changing those.
        /// </summary>
        public void ExpandAddressLists()
        {
            // Each list is built by a provider given the configured subset, the configuration and
            // the directory factory. The explicit cast throws InvalidCastException if the loaded
            // subset does not implement the target interface.
            Settings.ExcludedEmailAddressesSettings = (IGroupExpandedAntivirusUserScanExclusions)new GroupExpandedAntivirusUserScanExclusionsSubsetProvider(
                Arguments(Settings.ExclusionSettings)).Load().Subset;
            Settings.TransportRuleBasedGroupExpandedUsersAttachmentFilteringRules = (IGroupExpandedUsersAttachementFilteringRules)new AttachmentFilteringRuleBasedGroupExpandedUsersScanSettingsProvider(
                Arguments(Settings.TransportAttachmentFilteringSettings)).Load().Subset;
            Settings.BulkMessagesFilteringSenderScanExclusions = (IGroupExpandedBulkMessagesFilteringExclusions)new GroupExpandedBulkMessagesFilteringSettingsProvider(
                Arguments(Settings.BulkMessagesFilteringSettings)).Load().Subset;
            // This is false on the constructor's first call, because StartVsapi has not yet
            // created MailboxSettings.
            if (MailboxSettings != null)
            {
                // The mailbox exclusions are expanded from their own loaded exclusion subset,
                // separate from the transport one.
                MailboxSettings.ExcludedEmailAddressesSettings = (IGroupExpandedAntivirusUserScanExclusions)new GroupExpandedAntivirusUserScanExclusionsSubsetProvider(
                    Arguments(MailboxSettings.ExclusionSettings)).Load().Subset;
            }
        }

        /// <summary>
        /// Builds the whole transport processor around the given anti-virus filters (and, for a
        /// test, another engine).
        /// </summary>
        internal IAntivirusTransportProcessor CreateProcessor(IEnumerable<IAntivirusTransportPreprocessFilter> antivirusFilters, IProductAntivirusScanner scanner = null)
        {
            // Captured once; the handlers below keep this settings object.
            var s = Settings;
            var header = StartSettings.InterceptorStatusHeaderName;
            // Used by the bulk switch filter, the bulk address filter and the bulk processor.
            var bulkHeader = StartSettings.BulkMessagesFilteringStatusHeaderName;
            var server = StartSettings.ServerName;
            // Loaded once per call and shared by all three notifiers.
            var emailSettings = _configuration.Load<IEmailSendingSettingsSubset>();
            var notificationList = _configuration.Load<INotificationListSubset5>();
            // One product.log writer, shared by both processed-message notifiers.
            var productLog = new FileLogWriter(OutputFolder, "product.log");
            var recipients = new AntivirusTransportMessageRecipientNotificationAddressListProvider();
            // One entity factory, shared by the anti-virus and attachment filtering notification
            // builders.
            var entities = new AntivirusMessageEntityProviderFactory<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext>(_resources, Culture) { UpdateStatusSubset = s.UpdateStatus };
            // Both backupers share these parameters and the quarantine folder in OutputFolder.
            var backup = new BackuperParameters(ObjectStore, _time, new FolderQuarantineBackupService(OutputFolder), _log);

            // The keyword scan timeout is the same as the anti-virus timeout, which is
            // ScanTimeoutSeconds from the start settings.
            var transportProcessor = new TransportProcessor(s,
                new AntivirusTransportScanningLogger(new FileComponentLogger<ScanningLoggerEvents>(OutputFolder, "ScanLog"), "Antivirus", _time,
                    new CsvFileDataLogger<ScanningLoggerMessage>(OutputFolder, "scanlog.csv"), "Antivirus", _domains),
                Counters, scanner ?? CreateEngine(), new KeywordsScanner(ObjectStore),
                new KeywordsScanSettings { Timeout = s.PerformanceSettings.Timeout }, ObjectStore, _resources, _log, _eventLog, _time, TimeSpan.FromHours(1));

            // Choosers first, then backupers (they set WasBackuped), then the order-free handlers, notifiers last.
            transportProcessor.MessageScannedByAntivirus += new AntivirusOnTransportBusinessRuleActionChooser(s,
                new AntivirusDeletedAttachmentsInfoProvider(Culture, _configuration, _transformer)).OnMessageScanned;
            // Both choosers must come before the backupers and modifiers that act on what they
            // choose.
            transportProcessor.MessageScannedByAntivirus += new AttachmentFilteringTransportBusinessRulesActionChooser(
                new AttachmentFilteringDeletedAttachmentsInfoProvider(Culture, _configuration, _transformer)).OnMessageScanned;
            // The anti-virus and the attachment filtering backupers share the backup parameters.
            transportProcessor.MessageScannedByAntivirus += new AntivirusTransportMessageBackuper(backup, s, _resources).OnMessageScanned;
            transportProcessor.MessageScannedByAntivirus += new AttachmentFilterMessageBackuper(backup, s, _resources).OnMessageScanned;
            transportProcessor.MessageScannedByAntivirus += new MessageSubjectModifier(s, _domains).OnMessageScanned;
            // A static handler, so it needs no instance or settings.
            transportProcessor.MessageScannedByAntivirus += AttachmentFilteringMessageSubjectModifier.OnMessageScanned;
            transportProcessor.MessageScannedByAntivirus += new MessageHeadersWriter(_resources).OnMessageScanned;
            transportProcessor.MessageScannedByAntivirus += new AttachmentFilteringMessageHeadersWriter(_resources).OnMessageScanned;
            transportProcessor.MessageScannedByAntivirus += new AntivirusMessageSclModifier().OnMessageScanned;
            // The stamp records the scan in the message; the stamp-based pre-process filter reads
            // Settings to act on it.
            transportProcessor.MessageScannedByAntivirus += new AntivirusStampModifier<ITransportAntivirusActionSettings2>(s).OnMessageScanned;
            // Tagged with the Gateway source, unlike the VSAPI pipeline's Mailbox.
            transportProcessor.MessageScannedByAntivirus += new StatisticsWriter(AntivirusStatisticsElementSource.Gateway, _statistics, server).OnMessageScanned;
            transportProcessor.MessageScannedByAntivirus += new AntivirusEngineLogger<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext>(
                new FileComponentLogger<AntivirusEngineLoggerEvents>(OutputFolder, "Engine"), _resources,
                "{0}: object '{1}' of message '{2}' from {3} to {4} sent {5}").OnMessageScanned;
            // Anti-virus detections produce event log warnings with id 1001 under "Antivirus". Its
            // detect logger writes the same detectlog.csv as the VSAPI one.
            transportProcessor.MessageScannedByAntivirus += new AntivirusTransportMessageProcessedNotifier(_email,
                new EventLogWriter(_eventLog, EventSeverity.Warning, 1001, "Antivirus"), new FileKscEventsNotifier(OutputFolder),
                new NotificationBuilderForAntivirusWithAttachmentRemoving<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext, ITransportAntivirusActionSettings2>(
                    _transformer, entities, _resources, s),
                recipients, productLog, _log,
                new AntivirusTransportDetectLoggingFacility<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext>(
                    new CsvFileDataLogger<AdvancedProtectionCsvLogEntry>(OutputFolder, "detectlog.csv"), new AdvancedProtectionEventFactory(_time), _resources)
                { AntivirusActionSettings = s.TransportActionSettings },
                _domains) { EmailSendingSettings = emailSettings, NotificationList = notificationList }.HandleProcessedMessage;
            // Attachment filtering has its own notifier and event log warnings with id 1002.
            transportProcessor.MessageScannedByAntivirus += new AttachmentFilteringMessageProcessedNotifier(_email,
                new EventLogWriter(_eventLog, EventSeverity.Warning, 1002, "Attachment filtering"),
                new AttachmentFilteringNotificationBuilder(_transformer, entities, _resources), recipients, productLog, _log, _domains,
                new FileKscEventsNotifier(OutputFolder)) { EmailSendingSettings = emailSettings, NotificationList = notificationList }.HandleProcessedMessage;

            // The bulk notifier shares the email settings and notification list with the other
            // notifiers, and reads the bulk filtering settings from Settings.
            var bulkNotifier = new BulkMessagesFilteringNotifier(_email, _time, _resources, _transformer, _eventLog, TimeSpan.FromMinutes(5))
            {
                EmailSendingSettings = emailSettings,
                NotificationList = notificationList,
                BulkMessagesFilteringSettings = s.BulkMessagesFilteringSettings
            };
            // The bulk processor gets its own scan logger, labelled "BulkMessagesFiltering",
            // writing to the shared ScanLog component and scanlog.csv.
            var bulkProcessor = new BulkMessagesFilteringProcessor(new BulkMessagesFilter(_time, s, new DelayedJobExecuter(), TimeSpan.FromMinutes(1)), bulkHeader,
                new BulkMessagesTransportScanningLogger(new FileComponentLogger<ScanningLoggerEvents>(OutputFolder, "ScanLog"), "BulkMessagesFiltering", _time,
                    new CsvFileDataLogger<ScanningLoggerMessage>(OutputFolder, "scanlog.csv"), "BulkMessagesFiltering", _domains),
                bulkNotifier) { BulkMessagesFilteringSettings = s.BulkMessagesFilteringSettings };

            // The core gets the signature filter, the anti-virus and attachment filtering switch
            // filters, and four filter groups: an empty group, the passed anti-virus filters, the
            // bulk switch and address filters, and the handlers (fallback ahead of the scanning
            // processor). It also gets the bulk processor.
            var core = new AntivirusTransportProcessorCore(
                new HeaderWithSignatureBasedFilter<IAntivirusTransportMessage>(StartSettings.SignatureHeaderName, _filterLog),
                new AntivirusTransportSwitchBasedFilter(_filterLog, header, s),
                new AttachmentFilteringSwitchBasedFilter(_filterLog, _resources, s),
                new IAntivirusTransportPreprocessFilter[0],
                antivirusFilters,
                new IAntivirusTransportPreprocessFilter[]
                {
                    new BulkMessagesFilteringSwitchBasedFilter(_filterLog, bulkHeader, s),
                    new BulkMessagesFilteringAddressBasedFilter(_filterLog, new BulkMessagesFilteringSenderAddressMatcher(s), _domains, bulkHeader)
                },
                new IHandler<AntivirusProcessorTask<IAntivirusTransportMessage>>[]
                {
                    new AntivirusTransportFallbackProcessor(StartSettings.FallbackAction, header),
                    transportProcessor
                },
                bulkProcessor,
                new DeadlockWatcher(), _log,
                new ReactiveEventPublisher<MessageProcessorEvents>(_log),
                new FilterActionReactiveLogger(new FileComponentLogger<FilterAction>(OutputFolder, "FilterAction")),
                _resources, Culture, Counters,
                new AttachmentFilteringApplicableRulesProvider(s, _domains, _log),
                StartSettings.AttachmentFilteringStatusHeaderName);

            // The returned wrapper adds interceptor events, execution context and result logging;
            // the Lazy in the constructor caches it.
            return new AntivirusTransportProcessor(core, new ReactiveEventPublisher<InterceptorEvents>(_log), new ExecutionContextSetter(),
                new MessageProcessingResultLogger(_log));
        }

        /// <summary>The anti-virus engine the processors scan with.</summary>
        private IProductAntivirusScanner CreateEngine()
        {
            // The real engine reads message content from the shared object store.
            var engine = new ProductAntivirusScanner(ObjectStore);
            // This is null when the settings set neither an error message nor a positive delay.
            var emulater = CreateScannerProblemsEmulater();
            // When the settings ask for emulation, the engine is wrapped and the wrapper logs to
            // the Engine component.
            return emulater == null ? engine
                : new AntivirusScannerProblemsEmulatingWrapper(engine, new FileComponentLogger<MessageProcessorEvents>(OutputFolder, "Engine"), emulater);
        }

        private GroupExpandedUserScanExclusionsProviderArguments<T> Arguments<T>(T subset)
        {
            // The subset is wrapped in a holder and paired with the configuration and the
            // directory factory, which the group expansion providers use.
            return new GroupExpandedUserScanExclusionsProviderArguments<T>(new SubsetHolder<T>(subset), _configuration, _directory);
        }
    }
}
