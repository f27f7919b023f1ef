// Stand-in for the namespace Enterprise.Common.Logging.ExecutionContext of the maker's general utility library.
namespace Enterprise.Common.Logging.ExecutionContext
{
    /// <summary>Sets the logging context of the current operation (a service).</summary>
    public interface IExecutionContextSetter
    {
        /// <summary>Sets the context for the current operation; disposing the result restores the previous one.</summary>
        System.IDisposable SetExecutionContext(string contextName);
    }
}
