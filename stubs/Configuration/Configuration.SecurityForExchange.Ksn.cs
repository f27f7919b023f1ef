// Stand-in for the namespace Configuration.SecurityForExchange.Ksn of the product's configuration library.
using Enterprise.Configuration.Subsets.Ksn;

namespace Configuration.SecurityForExchange.Ksn
{
    /// <summary>Which reputation cloud anti-virus scanning asks.</summary>
    public interface IKsnCloudSettingsSubset4
    {
        KsnCloudDisposition KsnCloudType { get; set; }
    }
}
