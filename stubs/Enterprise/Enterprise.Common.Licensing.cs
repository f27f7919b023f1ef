// Stand-in for the namespace Enterprise.Common.Licensing of the maker's general utility library.
using System;

namespace Enterprise.Common.Licensing
{
    /// <summary>The licence state at one moment.</summary>
    public sealed class LicensingStatusInfo
    {
        public LicensingStatusInfo(bool isFunctional)
        {
            IsFunctional = isFunctional;
        }

        /// <summary>True when the licence allows the product to work.</summary>
        public bool IsFunctional { get; }
    }

    /// <summary>Tells the current licence state (a service).</summary>
    public interface ILicensingStatusProvider
    {
        LicensingStatusInfo GetLicensingStatusInfo();
    }

    /// <summary>Raises an event when the licence state changes (a service).</summary>
    public interface ILicensingStatusChangedEventProvider
    {
        event Action LicensingStatusChanged;
    }

    /// <summary>Events of the licensing log.</summary>
    public enum LicensingEventType
    {
    }
}
