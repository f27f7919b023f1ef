// Stand-in for the namespace Enterprise.Common.Logging of the maker's general utility library: the logger only the EWS scanning code uses.
namespace Enterprise.Common.Logging
{
    /// <summary>Writes lines to the support-information log (a service).</summary>
    public interface ISupportInformationLogger
    {
        void Log(string message);
    }
}
