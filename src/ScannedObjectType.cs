/*
 * Category of a scanned object: infected, suspected or protected.
 */
namespace BusinessRules.Antivirus {

    public enum ScannedObjectType {

        Infected,
        Suspected,
        Protected,

    }

}
