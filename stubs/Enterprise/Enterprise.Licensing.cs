// Stand-in for the namespace Enterprise.Licensing of an outside library (licence checks of the product).
using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;

namespace Enterprise.Licensing
{
    /// <summary>Writes the licence state to the licensing log.</summary>
    public static class LicenseLogHelper
    {
        /// <summary>A working licence is logged as information, a missing or expired one as a warning.</summary>
        public static void WriteToLog(IComponentLogger<LicensingEventType> logger, LicensingStatusInfo licensingStatus, IResourceProvider resourceProvider)
        {
            if (licensingStatus == null)
            {
                logger.Write(EventSeverity.Warning, "Licensing status is unknown.");
                return;
            }

            if (licensingStatus.IsFunctional)
            {
                logger.Write(EventSeverity.Verbose, "Licensing status: the licence allows the product to work.");
            }
            else
            {
                logger.Write(EventSeverity.Warning, "Licensing status: no valid licence, the licensed functions are skipped.");
            }
        }
    }
}
