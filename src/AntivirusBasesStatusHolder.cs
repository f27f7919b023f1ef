/*
 * Holds one settable antivirus update status subset, which stays null until something assigns it.
 */
using Enterprise.Configuration.Subsets.Updates;

namespace BusinessRules.Antivirus
{
    public sealed class AntivirusBasesStatusHolder
    {
        public IAntivirusUpdateStatusSubset StatusSubset { get; set; }
    }
}
