// Stand-in for the product's licensing service: there is no licence here, so the product never counts as licensed.
using System;

namespace Enterprise.Common.Licensing
{
    /// <summary>Always answers "not functional"; nothing changes that, and the change event is never raised.</summary>
    public sealed class LicensingStatusProvider : ILicensingStatusProvider, ILicensingStatusChangedEventProvider
    {
        public event Action LicensingStatusChanged
        {
            add { }
            remove { }
        }

        public LicensingStatusInfo GetLicensingStatusInfo()
        {
            return new LicensingStatusInfo(false);
        }
    }
}
