// Stand-in for the namespace Common.Ksn of the product's common library (reputation cloud switches).
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.Licensing;

namespace Common.Ksn
{
    /// <summary>Decides whether a scan asks the reputation cloud (UDS).</summary>
    public static class UdsEnabledChecker
    {
        /// <summary>
        /// True only when KSN is on, a cloud timeout is set and the licence status is known; the
        /// licence status itself grants nothing here.
        /// </summary>
        public static bool UseUds(bool isKsnEnabled, ICommonAntivirusSettings2 commonSettings, ILicensingStatusSubset licensingStatus)
        {
            return isKsnEnabled
                && commonSettings != null
                && commonSettings.CloudTimeout > 0
                && licensingStatus != null;
        }
    }
}
