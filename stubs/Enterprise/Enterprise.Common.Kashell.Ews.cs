// Stand-in for the namespace Enterprise.Common.Kashell of the maker's general utility library: the helper only the EWS scanning code uses.
namespace Enterprise.Common.Kashell
{
    /// <summary>Reading of scan statuses.</summary>
    public static class KashellResultHelpers
    {
        /// <summary>True when the status reports a threat: an infected or a suspicious object.</summary>
        public static bool IsDetect(this KashellResult result)
        {
            return result == KashellResult.OBJECT_INFECTED || result == KashellResult.OBJECT_SUSPICIOUS;
        }
    }
}
