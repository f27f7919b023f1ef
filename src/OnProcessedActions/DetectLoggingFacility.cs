/*
 * Writes one CSV advanced-protection entry for each antivirus detection. LogAntivirusDetect
 * creates the entry through the event factory and fills in the message id, threat description and
 * scan settings text. It then fills in the scan mode, a result derived from the filter action and
 * scan state, and the executing user, and writes the entry. Subclasses supply the settings, the
 * scan-mode text and the settings description. The user defaults to the installer service name.
 */
using Enterprise.Common.Localizing;
using Enterprise.Logging.AdvancedProtection;
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnProcessedActions
{
    /// <summary>
    /// Provides advanced logging of scenario, when message is processed using Antivirus.
    /// </summary>
    public abstract class DetectLoggingFacility<TMessage, TScanContext, TAntivirusActionSettings> : IDetectLoggingFacility<TMessage, TScanContext>
        where TMessage : class, IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
        where TAntivirusActionSettings : IAntivirusActionSettings
    {
        private readonly Enterprise.Common.Logging.ICsvDataLogger<AdvancedProtectionCsvLogEntry> _logger;
        private readonly AdvancedProtectionEventFactory _eventFactory;
        private readonly string _serviceName;

        /// <summary>
        /// Ctor.
        /// </summary>
        protected DetectLoggingFacility(Enterprise.Common.Logging.ICsvDataLogger<AdvancedProtectionCsvLogEntry> logger,
            AdvancedProtectionEventFactory eventFactory, IResourceProvider resourceProvider)
        {
            _logger = logger;
            _eventFactory = eventFactory;
            // The service name is resolved once here and reused for every entry that does not
            // override GetExecutingUser.
            _serviceName = resourceProvider.GetString_Installer_ServiceName();
        }

        #region IDetectLoggingFacility<TMessage,TScanContext> Members

        /// <summary>
        /// Logs antivirus detect to a file.
        /// </summary>
        public void LogAntivirusDetect(TScanContext scanContext)
        {
            // Settings come from the subclass hook on every call, so a subclass can return values
            // that change between detections.
            var eventEntry = CreateLogEntry(scanContext, GetAntivirusActionSettings());
            eventEntry.AntivirusScanMode = GetAntivirusScanMode(scanContext.Message);
            // The result uses the context's filter action together with its scan result and
            // modification flag.
            eventEntry.EventResult = GetEventResult(scanContext, scanContext.FilterAction);
            eventEntry.User = GetExecutingUser();

            _logger.Write(eventEntry);
        }

        #endregion

        #region Methods: protected

        /// <summary>
        /// Determines the name of the processing user.
        /// </summary>
        protected virtual string GetExecutingUser()
        {
            return _serviceName;
        }

        /// <summary>
        /// Gets antivirus settings to be logged.
        /// </summary>
        protected abstract TAntivirusActionSettings GetAntivirusActionSettings();

        /// <summary>
        /// Determines the antivirus mode of the processing.
        /// </summary>
        protected abstract string GetAntivirusScanMode(TMessage message);

        /// <summary>
        /// Translates scanning settings to human readable text.
        /// </summary>
        protected abstract string DescribeScanSettings(TAntivirusActionSettings scanningSettings);

        #endregion

        #region Methods: private

        /// <summary>
        /// Each entry starts from the factory with a fixed event title. It then receives the
        /// message id, a threat description and the subclass's text for the settings.
        /// </summary>
        private AdvancedProtectionCsvLogEntry CreateLogEntry(TScanContext scanContext, TAntivirusActionSettings scanningSettings)
        {
            AdvancedProtectionCsvLogEntry result = _eventFactory.CreateLoggingEvent("Обнаружен вредоносный объект");
            result.SubjectId = scanContext.Message.MessageId;
            result.ThreatDescription = GetThreatDescription(scanContext);
            result.AntivirusScanSettings = DescribeScanSettings(scanningSettings);
            return result;
        }

        private static string GetThreatDescription(TScanContext scanContext)
        {
            // A Protected verdict logs fixed text instead of threat names. Any other verdict joins
            // the scan result's threat names with semicolons.
            return scanContext.AntivirusVerdict == BusinessRulesAntivirusVerdict.Protected
                ? "Защищенный" : scanContext.ScanResult.GetThreatNames(";");
        }

        /// <summary>
        /// The order of these checks decides the result. Delete or Quarantine wins over everything
        /// else, so a quarantined message whose scan timed out is still logged as deleted. An error
        /// or timeout wins over modification, a modified message comes next, and anything else
        /// falls to the final text.
        /// </summary>
        private static string GetEventResult(TScanContext scanContext, FilterAction filterAction)
        {
            if (filterAction == FilterAction.Delete || filterAction == FilterAction.Quarantine)
            {
                return "Сообщение удалено";
            }

            if (scanContext.ScanResult.ContainsErrorsOrTimeouted())
            {
                return "Пропущено из-за ошибки";
            }

            if (scanContext.MessageWasOrWillBeModifiedByAntivirus)
            {
                return "Вылечено";
            }

            return "Пропущено";
        }

        #endregion
    }
}
