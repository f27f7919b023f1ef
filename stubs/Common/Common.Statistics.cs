// Stand-in for the namespace Common.Statistics of the product's common library (statistics keys).
namespace Common.Statistics
{
    /// <summary>Where a statistics row of the anti-virus comes from.</summary>
    public enum AntivirusStatisticsElementSource
    {
        /// <summary>The transport (gateway) scanning.</summary>
        Gateway,
        /// <summary>The mailbox (VSAPI and EWS) scanning.</summary>
        Mailbox
    }
}
