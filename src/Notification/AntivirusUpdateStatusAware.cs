/*
 * Holds the antivirus update status for classes that derive from it.
 */
using Enterprise.Configuration.Subsets.Updates;

namespace BusinessRules.Antivirus.Notification
{
    public class AntivirusUpdateStatusAware
    {
        /// <summary>
        /// Settable, so it stays null until the owner assigns it.
        /// </summary>
        public IAntivirusUpdateStatusSubset UpdateStatusSubset { get; set; }
    }
}
