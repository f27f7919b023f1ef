// Stand-in for the namespace Enterprise.Configuration.Subsets.Ksn of an outside library (cloud reputation settings values).
namespace Enterprise.Configuration.Subsets.Ksn
{
    /// <summary>Which reputation cloud the product uses.</summary>
    public enum KsnCloudDisposition
    {
        /// <summary>No cloud.</summary>
        None = 0,

        /// <summary>The public cloud.</summary>
        Ksn = 1
    }
}
