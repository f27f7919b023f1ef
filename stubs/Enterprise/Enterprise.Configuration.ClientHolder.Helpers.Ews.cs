// Stand-in for the namespace Enterprise.Configuration.ClientHolder.Helpers of an outside library (helpers over settings subsets).
using System;
using System.Linq;
using Configuration.SecurityForExchange.ExchangeServer;

namespace Enterprise.Configuration.ClientHolder.Helpers
{
    /// <summary>Reading of the per-store scanning states.</summary>
    public static class ExchangeStoreStatesHelpers
    {
        /// <summary>
        /// Whether scanning is on for the store: its state by store name (ignoring case); a store without a state is
        /// scanned.
        /// </summary>
        public static bool IsScanningEnabledForStore(this IGlobalExchangeStoreStates2 storeStates, ExchangeStoreInfo store)
        {
            var state = storeStates.StoreStates?.FirstOrDefault(candidate =>
                string.Equals(candidate.StoreName, store.StoreName, StringComparison.OrdinalIgnoreCase));
            return state == null || state.IsScanningEnabled;
        }
    }
}
