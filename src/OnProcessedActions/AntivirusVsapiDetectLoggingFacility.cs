using System.Linq;
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common.Collections;
using Enterprise.Common.Localizing;
using Enterprise.Logging.AdvancedProtection;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnProcessedActions
{
    /// <summary>
    /// Provides advanced logging of scenario, when message is processed using VSAPI Antivirus.
    /// </summary>
    public sealed class AntivirusVsapiDetectLoggingFacility<TMessage, TScanContext> : DetectLoggingFacility<TMessage, TScanContext, IMailboxAntivirusActionSettings>
        where TMessage : class, IVsapiMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
    {
        /// <summary>
        /// Supplies the user name written to each detect entry, so detects are attributed to
        /// whoever last started the on-demand scanning task rather than to the service.
        /// </summary>
        private readonly ScanningTaskStartStopLoggingFacility _scanningTaskStartStopLoggingFacility;

        /// <summary>
        /// Ctor.
        /// </summary>
        public AntivirusVsapiDetectLoggingFacility(
            Enterprise.Common.Logging.ICsvDataLogger<AdvancedProtectionCsvLogEntry> logger,
            AdvancedProtectionEventFactory eventFactory, IResourceProvider resourceProvider,
            ScanningTaskStartStopLoggingFacility scanningTaskStartStopLoggingFacility)
            : base(logger, eventFactory, resourceProvider)
        {
            _scanningTaskStartStopLoggingFacility = scanningTaskStartStopLoggingFacility;
        }

        #region IDetectLoggingFacility<TMessage,TScanContext> Members

        /// <summary>
        /// Mailbox antivirus action settings to describe in log entry.
        /// </summary>
        public IMailboxAntivirusActionSettings AntivirusActionSettings { get; set; }

        #endregion

        #region Methods: protected

        /// <summary>
        /// Determines the name of the processing user.
        /// </summary>
        protected override string GetExecutingUser()
        {
            // The value comes from the last task start seen by the start/stop facility; if no task
            // start has been recorded, whatever that property holds by default is logged.
            return _scanningTaskStartStopLoggingFacility.LastOdsTaskStartUser;
        }

        /// <summary>
        /// Gets antivirus settings to be logged.
        /// </summary>
        protected override IMailboxAntivirusActionSettings GetAntivirusActionSettings()
        {
            // Returns whatever the caller last assigned; if the property was never set, null
            // reaches DescribeScanSettings and the Protected lookup fails there.
            return AntivirusActionSettings;
        }

        /// <summary>
        /// Determines the antivirus mode of the processing.
        /// </summary>
        protected override string GetAntivirusScanMode(TMessage message)
        {
            // Only OnDemand and High count as on-demand scanning; every other scan type, including
            // any added later, is logged as on-access.
            return message.ScanType != ScanType.OnDemand && message.ScanType != ScanType.High
                ? "Проверка при обращении" : "Проверка по требованию";
        }

        /// <summary>
        /// Translates scanning settings to human readable text.
        /// </summary>
        protected override string DescribeScanSettings(IMailboxAntivirusActionSettings scanningSettings)
        {
            // Produces "name: value; name: value" with the infected-object action first and the
            // password-protected action second, e.g. "A: x; B: y".
            return new[] {AdvancedProtectionLoggingServices.DescribeInfectedAction(scanningSettings), DescribePasswordProtectedAction(scanningSettings)}
                .Select(setting => setting.Name + ": " + setting.Value).JoinToString("; ");
        }

        #endregion

        #region Methods: private

        /// <summary>
        /// Builds the password-protected entry from settings.Protected so that both entries are
        /// shown in the same name/value form.
        /// </summary>
        private static SettingValue DescribePasswordProtectedAction(IMailboxAntivirusActionSettings settings)
        {
            return new SettingValue {Name = "Защищенные паролем", Value = AdvancedProtectionLoggingServices.ToString(settings.Protected)};
        }

        #endregion
    }
}
