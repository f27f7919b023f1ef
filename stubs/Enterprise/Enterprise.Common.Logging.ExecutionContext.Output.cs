// Stand-in for the execution context setter (Enterprise.Common.Logging.ExecutionContext): keeps the context name per async flow.
using System;
using System.Threading;

namespace Enterprise.Common.Logging.ExecutionContext
{
    /// <summary>Keeps the name of the current operation per async flow; disposing restores the previous one.</summary>
    public sealed class ExecutionContextSetter : IExecutionContextSetter
    {
        private static readonly AsyncLocal<string> Current = new AsyncLocal<string>();

        public IDisposable SetExecutionContext(string contextName)
        {
            var previous = Current.Value;
            Current.Value = contextName;
            return new Restorer(previous);
        }

        private sealed class Restorer : IDisposable
        {
            private readonly string _previous;

            public Restorer(string previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                Current.Value = _previous;
            }
        }
    }
}
