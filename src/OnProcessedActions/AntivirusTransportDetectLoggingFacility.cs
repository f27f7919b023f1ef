/*
 * Gives the shared detect-logging base its transport-specific parts: the action settings, taken
 * from a settable property, a fixed scan-mode label, and a one-line text form of the scan
 * settings. The caller must assign AntivirusActionSettings before the base class asks for it.
 */
using System.Linq;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common.Collections;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Logging.AdvancedProtection;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnProcessedActions
{
    public sealed class AntivirusTransportDetectLoggingFacility<TMessage, TScanContext>
        : DetectLoggingFacility<TMessage, TScanContext, ITransportAntivirusActionSettings2> where TMessage : class, IMessage
                                                                                            where TScanContext : IAntivirusMessageScanContext<TMessage>
    {
        public AntivirusTransportDetectLoggingFacility(ICsvDataLogger<AdvancedProtectionCsvLogEntry> logger, AdvancedProtectionEventFactory eventFactory, IResourceProvider resourceProvider) : base(logger, eventFactory, resourceProvider)
        {
        }

        /// <summary>
        /// Until a caller assigns this property it holds null, and GetAntivirusActionSettings hands
        /// that null to the base class.
        /// </summary>
        public ITransportAntivirusActionSettings2 AntivirusActionSettings { get; set; }

        protected override ITransportAntivirusActionSettings2 GetAntivirusActionSettings()
        {
            return AntivirusActionSettings;
        }

        /// <summary>
        /// The message is ignored, so every transport message is logged with the same on-receive
        /// scan-mode label.
        /// </summary>
        protected override string GetAntivirusScanMode(TMessage message)
        {
            return "Проверка при получении";
        }

        protected override string DescribeScanSettings(ITransportAntivirusActionSettings2 scanningSettings)
        {
            // The array holds one setting, so the result is a single "Name: Value" pair with no
            // separator. Adding another SettingValue would yield "A: x; B: y".
            return new SettingValue[]
                       {
                           AdvancedProtectionLoggingServices.DescribeInfectedAction(scanningSettings),
                       }.Select(setting => setting.Name + ": " + setting.Value)
                        .JoinToString("; ");
        }
    }
}
