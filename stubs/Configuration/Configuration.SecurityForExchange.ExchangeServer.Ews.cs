// Stand-in for the namespace Configuration.SecurityForExchange.ExchangeServer of the product's configuration library (Exchange stores and their scanning states).
using System.Collections.Generic;

namespace Configuration.SecurityForExchange.ExchangeServer
{
    /// <summary>A mailbox or public folder store (database) of the organization and the server that holds it.</summary>
    public sealed class ExchangeStoreInfo
    {
        public string StoreName { get; set; }

        public string OwningServer { get; set; }
    }

    /// <summary>Whether scanning is on for one store.</summary>
    public sealed class ExchangeStoreState
    {
        public string StoreName { get; set; }

        public bool IsScanningEnabled { get; set; }
    }

    /// <summary>The stores of the organization (a settings subset).</summary>
    public interface IStoragesSubset
    {
        List<ExchangeStoreInfo> Stores { get; set; }
    }

    /// <summary>The scanning states of the stores (a settings subset).</summary>
    public interface IGlobalExchangeStoreStates2
    {
        List<ExchangeStoreState> StoreStates { get; set; }
    }
}
