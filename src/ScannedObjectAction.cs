/*
 * Action taken on a scanned object: none, cleaned or deleted.
 */
namespace BusinessRules.Antivirus {

    public enum ScannedObjectAction {

        None,
        Cleaned,
        Deleted,

    }

}
