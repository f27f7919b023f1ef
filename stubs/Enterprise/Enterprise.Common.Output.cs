// Stand-in for the clock and the deadlock watcher of the maker's general utility library (Enterprise.Common).
using System;

namespace Enterprise.Common
{
    /// <summary>The system clock.</summary>
    public sealed class SystemTimeProvider : ICurrentTimeProvider
    {
        public DateTime GetCurrentUtcTime()
        {
            return DateTime.UtcNow;
        }

        public DateTime GetCurrentLocalTime()
        {
            return DateTime.Now;
        }
    }

    /// <summary>A deadlock watcher that watches nothing (the interface has no members).</summary>
    public sealed class DeadlockWatcher : IDeadlockWatcher
    {
    }
}
