// Stand-in for the namespace Enterprise.Logging of an outside library (the product's logging settings).
namespace Enterprise.Logging
{
    /// <summary>Tells which components have verbose logging turned on (a service).</summary>
    public interface IVerboseLogComponentInfoProvider
    {
        bool IsVerboseLoggingTurnedOnForComponent(string componentName);
    }

    /// <summary>Verbose logging is on for the components named (ignoring case) and off for the others.</summary>
    public sealed class VerboseLogComponentInfoProvider : IVerboseLogComponentInfoProvider
    {
        public VerboseLogComponentInfoProvider(System.Collections.Generic.IEnumerable<string> verboseComponents)
        {
            _verboseComponents = new System.Collections.Generic.HashSet<string>(verboseComponents ?? new string[0], System.StringComparer.OrdinalIgnoreCase);
        }

        public bool IsVerboseLoggingTurnedOnForComponent(string componentName)
        {
            return _verboseComponents.Contains(componentName);
        }

        private readonly System.Collections.Generic.HashSet<string> _verboseComponents;
    }
}
