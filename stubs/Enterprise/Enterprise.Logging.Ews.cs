// Stand-in for the namespace Enterprise.Logging of an outside library (the product's logging settings).
namespace Enterprise.Logging
{
    /// <summary>Tells which components have verbose logging turned on (a service).</summary>
    public interface IVerboseLogComponentInfoProvider
    {
        bool IsVerboseLoggingTurnedOnForComponent(string componentName);
    }
}
