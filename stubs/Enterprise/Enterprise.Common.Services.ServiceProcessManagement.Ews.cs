// Stand-in for the namespace Enterprise.Common.Services.ServiceProcessManagement of the maker's general utility library.
namespace Enterprise.Common.Services.ServiceProcessManagement
{
    /// <summary>State of the controller of the out-of-process workers (a service).</summary>
    public interface IOutprocControllerStateProvider
    {
        /// <summary>True while the controller is stopping the workers (calls to them may then fail).</summary>
        bool IsShuttingDown { get; }
    }

    /// <summary>The controller's state as the host sets it: shutting down once the host starts stopping.</summary>
    public sealed class OutprocControllerState : IOutprocControllerStateProvider
    {
        public bool IsShuttingDown { get; set; }
    }
}
