/*
 * Builds the mailbox (VSAPI) scanning pipeline that Vsapi exposes. StartVsapi fills
 * MailboxSettings from configuration subsets and from the already built transport Settings,
 * expands its address lists, builds the six pre-process filters, then hands them to
 * CreateVsapiProcessor. That method reads MailboxSettings, so StartVsapi must run first. It wraps
 * one engine in a VsapiProcessor, subscribes the post-scan handlers in a fixed order, and puts the
 * filters plus a fallback-then-scan handler list into a core. An outer wrapper goes around that
 * core. Log, statistics, quarantine and notification output goes to files in OutputFolder, shared
 * with the transport side.
 */
using System;
using System.Collections.Generic;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Antivirus.Exchange;
using BusinessRules.Antivirus.Notification;
using BusinessRules.Antivirus.OnProcessedActions;
using BusinessRules.Antivirus.OnScanActions;
using BusinessRules.Antivirus.PreprocessFilters;
using BusinessRules.Antivirus.ScanningTaskEventHandlers;
using BusinessRules.Antivirus.Vsapi;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;
using Common.Statistics;
using Configuration.SecurityForExchange;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.ExchangeAuthentication;
using Configuration.SecurityForExchange.Ksn;
using Configuration.SecurityForExchange.Licensing;
using Configuration.SecurityForExchange.Notifications;
using Enterprise.Common;
using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.ExecutionContext;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Logging.AdvancedProtection;
using Enterprise.Notifications.Notifiers;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using Kse.Ksc.Integration.Interfaces;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// The start of mailbox (VSAPI) scanning: builds <see cref="Vsapi"/>, the processor the Exchange
    /// store (and EWS scanning) hands each message part to, and keeps its parts reachable (a test can
    /// build one behind the licence check with <see cref="CreateVsapiProcessor"/>).
    /// </summary>
    public sealed partial class AntivirusStart
    {
        /// <summary>What the Exchange store calls once per message part.</summary>
        public IAntivirusVsapiProcessor Vsapi { get; private set; }

        /// <summary>
        /// Null until StartVsapi runs. ExpandAddressLists skips the mailbox part while it is null,
        /// and CreateVsapiProcessor reads it with no check, so StartVsapi must have set it first.
        /// </summary>
        public MailboxAntivirusSettings MailboxSettings { get; private set; }

        /// <summary>The VSAPI pre-process filters in their order: licence, bases, signature, public folder, file name, recipient.</summary>
        internal IReadOnlyList<IHandler<IVsapiMessage>> VsapiFilters { get; private set; }

        /// <summary>The user who last started an on-demand scan, as the mailbox detect log names it.</summary>
        internal ScanningTaskStartStopLoggingFacility ScanningTaskLogging { get; } = new ScanningTaskStartStopLoggingFacility();

        /// <summary>Fills <see cref="MailboxSettings"/> (before the filters, which read it) and builds <see cref="Vsapi"/>.</summary>
        private void StartVsapi()
        {
            // PerformanceSettings comes from the transport Settings (timeout and repeated-scan
            // skipping from the start settings), so the constructor must build Settings before
            // calling StartVsapi.
            MailboxSettings = new MailboxAntivirusSettings
            {
                MailboxActionSettings = _configuration.Load<IMailboxAntivirusActionSettings>(),
                ExclusionSettings = _configuration.Load<IAntivirusExclusionSettings3>(),
                PerformanceSettings = Settings.PerformanceSettings,
                UpdateStatus = _configuration.Load<IAntivirusUpdateStatusSubset>(),
                KsnCloudSettingsSubset = _configuration.Load<IKsnCloudSettingsSubset4>(),
                CommonSettings = _configuration.Load<ICommonAntivirusSettings2>(),
                LicensingStatus = _configuration.Load<ILicensingStatusSubset>(),
                ErrorFilterAction = StartSettings.ErrorFilterAction,
                TimeoutFilterAction = StartSettings.TimeoutFilterAction
            };
            // The constructor's earlier call ran while MailboxSettings was still null, so only
            // this call fills the mailbox exclusions. It also recomputes the transport lists.
            ExpandAddressLists();

            // One filter logger is shared by every filter below that takes one; the public folder
            // filter takes none.
            var filterLog = new FilterLogger<IVsapiMessage>(_log);
            // The licence filter gets factories rather than a status provider, logger and
            // statistics sink, so those are made when the filter calls them. The signature filter
            // receives the Exchange login subset through the initializer, after its constructor
            // has run.
            VsapiFilters = new IHandler<IVsapiMessage>[]
            {
                new AntivirusVsapiLicenseBasedFilter(new LicenseBasedFilterParameters<IVsapiMessage>(filterLog, StartSettings.ServerName, _resources,
                    () => new LicensingStatusProvider(), () => new FileComponentLogger<LicensingEventType>(OutputFolder, "Licensing"), () => _statistics)),
                new AntivirusVsapiBasesStatusBasedFilter(filterLog, _resources, new AntivirusBasesStatusHolder { StatusSubset = MailboxSettings.UpdateStatus }),
                new HeaderWithSignatureBasedVsapiFilter(StartSettings.SignatureHeaderName, new ExchangeFolderHelper(), filterLog)
                {
                    ExchangeAuthenticationLoginSubset = _configuration.Load<IExchangeAuthenticationLoginSubset>()
                },
                new AntivirusVsapiInternalPublicFolderMessagesFilter(),
                new AntivirusVsapiFileNameBasedFilter(MailboxSettings, filterLog),
                new AntivirusVsapiRecipientAddressBasedFilter(filterLog, _log, new FileComponentLogger<MessageFilterEvents>(OutputFolder, "Filters"),
                    () => _statistics, MailboxSettings, StartSettings.ServerName)
            };
            // The stored list is passed in, so a test can call CreateVsapiProcessor with a
            // different list and the same settings.
            Vsapi = CreateVsapiProcessor(VsapiFilters);
        }

        /// <summary>
        /// Builds the whole VSAPI processor around the given filters (and, for a test, another engine;
        /// it then also stands for the scanner without fallback).
        /// </summary>
        internal IAntivirusVsapiProcessor CreateVsapiProcessor(IEnumerable<IHandler<IVsapiMessage>> filters, IProductAntivirusScanner scanner = null)
        {
            // Captured once: a processor built here keeps using this settings object even if
            // StartVsapi later assigns a new one.
            var s = MailboxSettings;
            var server = StartSettings.ServerName;
            // This single entity factory is shared by the content replacer, whose lambda returns
            // this same instance, and by the notification builder.
            var entities = new AntivirusVsapiMessageEntityProviderFactory(_resources, Culture) { UpdateStatusSubset = s.UpdateStatus };

            // A passed scanner replaces the engine outright. Otherwise CreateEngine may wrap the
            // real engine in the problems emulation. The same object fills both engine arguments
            // below.
            var engine = scanner ?? CreateEngine();
            // Writes to the same ScanLog component and scanlog.csv in OutputFolder as the
            // transport processor, labelled "Mailbox" instead of "Antivirus".
            var vsapiProcessor = new VsapiProcessor(s,
                new VsapiScanningLogger(new FileComponentLogger<ScanningLoggerEvents>(OutputFolder, "ScanLog"), "Antivirus", _time,
                    new CsvFileDataLogger<ScanningLoggerMessage>(OutputFolder, "scanlog.csv"), "Mailbox", _domains),
                Counters, engine, ObjectStore, _resources, engine);

            // The chooser first: the backuper, the replacer and the detect log read what it sets. The backuper
            // before the replacer, which renames the part; notifiers last.
            vsapiProcessor.MessageScannedByAntivirus += new VsapiBusinessRuleActionsChooser(s).OnVsapiMessagePartScanned;
            // Quarantine copies go to a folder-based backup service in OutputFolder.
            vsapiProcessor.MessageScannedByAntivirus += new VsapiMessageBackuper(new BackuperParameters(ObjectStore, _time, new FolderQuarantineBackupService(OutputFolder), _log),
                s, _resources, _directory, _log).OnMessageScanned;
            // The body and attachment content factories are built anew each time their lambdas are
            // called; attachment content is plain text.
            vsapiProcessor.MessageScannedByAntivirus += new VsapiMessageContentReplacer(_resources, () => entities,
                () => new VsapiBodyContentFactory(_resources), () => new VsapiAttachmentContentFactory(MimeType.Text, _resources)).OnMessageScanned;
            // Statistics are tagged with the Mailbox source, whereas the transport pipeline uses
            // Gateway.
            vsapiProcessor.MessageScannedByAntivirus += new StatisticsWriter(AntivirusStatisticsElementSource.Mailbox, _statistics, server).OnMessageScanned;
            // Logs to the same Engine component that CreateEngine's emulation wrapper writes to.
            vsapiProcessor.MessageScannedByAntivirus += new AntivirusEngineLogger<IVsapiMessage, IVsapiMessageScanContext>(
                new FileComponentLogger<AntivirusEngineLoggerEvents>(OutputFolder, "Engine"), _resources,
                "{0}: object '{1}' of message '{2}' from {3} to {4} sent {5}").OnMessageScanned;
            // Event log warnings use id 1003 under "Mailbox anti-virus"; the transport notifiers
            // use 1001 and 1002. The detect log gets ScanningTaskLogging so it can name the user
            // of an on-demand scan.
            vsapiProcessor.MessageScannedByAntivirus += new AntivirusMessageProcessedNotifier<IVsapiMessage, IVsapiMessageScanContext>(_email,
                new EventLogWriter(_eventLog, EventSeverity.Warning, 1003, "Mailbox anti-virus"), new FileKscEventsNotifier(OutputFolder),
                new NotificationBuilderForAntivirusWithAttachmentRemoving<IVsapiMessage, IVsapiMessageScanContext, IMailboxAntivirusActionSettings>(
                    _transformer, entities, _resources, s),
                new VsapiMessageRecipientNotificationAddressListProvider(), new FileLogWriter(OutputFolder, "product.log"), _log,
                new AntivirusVsapiDetectLoggingFacility<IVsapiMessage, IVsapiMessageScanContext>(
                    new CsvFileDataLogger<AdvancedProtectionCsvLogEntry>(OutputFolder, "detectlog.csv"), new AdvancedProtectionEventFactory(_time), _resources,
                    ScanningTaskLogging) { AntivirusActionSettings = s.MailboxActionSettings },
                _domains)
            {
                // The initializer runs before HandleProcessedMessage is turned into a delegate, so
                // both subsets are set before the handler is subscribed.
                EmailSendingSettings = _configuration.Load<IEmailSendingSettingsSubset>(),
                NotificationList = _configuration.Load<INotificationListSubset5>()
            }.HandleProcessedMessage;

            // The handler array puts the fallback processor, configured by
            // StartSettings.FallbackAction, ahead of the scanning processor. Each built processor
            // gets its own deadlock watcher and FilterAction logger.
            var core = new AntivirusVsapiProcessorCore(filters,
                new IHandler<AntivirusProcessorTask<IVsapiMessage>>[] { new AntivirusVsapiFallbackProcessor(StartSettings.FallbackAction), vsapiProcessor },
                new DeadlockWatcher(), _log, new ReactiveEventPublisher<MessageProcessorEvents>(_log),
                new FilterActionReactiveLogger(new FileComponentLogger<FilterAction>(OutputFolder, "FilterAction")), _resources, Counters);

            // This outer object is what Vsapi holds. It adds interceptor event publishing,
            // execution context setting and result logging around the core.
            return new AntivirusVsapiProcessor(core, new ReactiveEventPublisher<InterceptorEvents>(_log), new ExecutionContextSetter(),
                new MessageProcessingResultLogger(_log));
        }
    }
}
