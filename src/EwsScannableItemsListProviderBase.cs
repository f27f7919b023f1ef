/*
 * Serves as a base for providers that narrow a list of EWS scan containers to the storages where
 * scanning is enabled. On each call, GetContainersInScanEnabledStorages loads the global store
 * states and the storages subset and logs both at debug level. It then selects stores with
 * scanning enabled and, optionally, owned by this server, and keeps the containers whose store
 * name matches one of them.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Configuration.SecurityForExchange.ExchangeServer;
using Enterprise.Common.Logging;
using Enterprise.Configuration;
using Enterprise.Configuration.ClientHolder.Helpers;
using Enterprise.Common;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Resources.Strings;
using BusinessRules.Antivirus.EwsBackgroundScanning;

namespace BusinessRules.Antivirus
{
    public abstract class EwsScannableItemsListProviderBase
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly ISubsetLogger _subsetLogger;
        private readonly string _serverHostname;
        /// <summary>
        /// Defaults to true; when true, stores whose owning server does not match the given
        /// hostname are excluded.
        /// </summary>
        private readonly bool _isLocalOnlyStoragesRequired;

        protected EwsScannableItemsListProviderBase(IConfigurationManager configurationManager, ISubsetLogger subsetLogger, string serverHostname, bool isLocalOnlyStoragesRequired = true)
        {
            _configurationManager = configurationManager;
            _subsetLogger = subsetLogger;
            _serverHostname = serverHostname;
            _isLocalOnlyStoragesRequired = isLocalOnlyStoragesRequired;
        }

        protected IEnumerable<TFilteredContainer> GetContainersInScanEnabledStorages<TFilteredContainer>(IEnumerable<TFilteredContainer> containers)
            where TFilteredContainer : EwsScannableItemsContainerDescriptorBase
        {
            var globalExchangeStoreStates = _configurationManager.Load<IGlobalExchangeStoreStates2>();
            _subsetLogger.LogSubsetContent(EventSeverity.Debug, globalExchangeStoreStates);

            var storagesSubset = _configurationManager.Load<IStoragesSubset>();
            _subsetLogger.LogSubsetContent(EventSeverity.Debug, storagesSubset);

            // When local-only is not required, the owner is not checked; the enabled state always is.
            var activeLocalStores = storagesSubset.Stores.Where(
                store => globalExchangeStoreStates.IsScanningEnabledForStore(store) && (!_isLocalOnlyStoragesRequired || store.OwningServer.EqualsIgnoreCase(_serverHostname))).ToArray();

            // Store names are matched with EqualsIgnoreCase, and Distinct uses the container
            // type's default equality. ToArray evaluates the filter immediately against the
            // configuration loaded in this call. For example, containers in stores A and B with
            // only A active keep just the A containers.
            return containers.Where(container => activeLocalStores.Any(store => store.StoreName.EqualsIgnoreCase(container.StoreName))).Distinct().ToArray();
        }
    }
}
