// Stand-in for the namespace Renvilia.Solveno.Integration.Interfaces of the product's administration-server integration library (newer name).
using Kse.Ksc.Integration.Interfaces;

namespace Renvilia.Solveno.Integration.Interfaces
{
    /// <summary>
    /// The administration-server events notifier under its newer name: the same service as
    /// <see cref="IKseProductSpecificKscEventsNotifier"/>, so either name can be handed where the other is taken.
    /// </summary>
    public interface IRenviliaProductSpecificSolvenoEventsNotifier : IKseProductSpecificKscEventsNotifier
    {
    }
}
