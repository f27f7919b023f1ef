// Stand-in for the namespace Enterprise.Common.Kashell of the maker's general utility library.
namespace Enterprise.Common.Kashell
{
    /// <summary>Status codes of a scanned object, as the host reports them.</summary>
    public enum KashellResult
    {
        SUCCESS,
        OBJECT_INFECTED,
        OBJECT_SUSPICIOUS,
        OBJECT_ENCRYPTED,
        OBJECT_FAILED,
        ERR_SCAN_TIMEOUT,
        ERR_UNKNOWN
    }
}
