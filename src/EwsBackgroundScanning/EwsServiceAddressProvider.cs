/*
 * Chooses the EWS address used for scanning. From the platform's service list it takes the first
 * absolute, well-formed URI whose host resolves to this machine, preferring port 444. Otherwise it
 * falls back to the web service address in the email sending settings. The fallback is logged as
 * an address-not-found event, and the chosen address is logged in both cases.
 */
using System;
using System.Linq;
using System.Net;
using Configuration.SecurityForExchange;
using Configuration.SecurityForExchange.ExchangeWebServices;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Configuration;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
    public sealed class EwsServiceAddressProvider : IEwsServiceAddressProvider
    {
        private readonly IComponentLogger<EwsScanningLoggerEvent> _componentLogger;
        private readonly IConfigurationManager _configurationManager;
        private readonly IResourceProvider _resourceProvider;
        private readonly IExchangeWebServiceListProvider _webServiceListProvider;

        public EwsServiceAddressProvider(
            IExchangeWebServiceListProvider webServiceListProvider,
            IConfigurationManager configurationManager,
            IComponentLogger<EwsScanningLoggerEvent> componentLogger,
            IResourceProvider resourceProvider)
        {
            _webServiceListProvider = webServiceListProvider;
            _configurationManager = configurationManager;
            _resourceProvider = resourceProvider;
            _componentLogger = componentLogger;
        }

        public string GetEwsServiceAddress()
        {
            string configurationAddress =
                _configurationManager.Load<IEmailSendingSettingsSubset>().WebServiceAddress;

            var platformSpecificEwsServiceAddress = _webServiceListProvider.GetServiceList()
                .Where(address => address.IsWellFormedUri(UriKind.Absolute))
                .Select(address => new Uri(address))
                .OrderByDescending(address => address.Port == 444)
                .FirstOrDefault(uri => IsLocalAddress(uri.Host));

            if (platformSpecificEwsServiceAddress == null)
            {
                _componentLogger.Write(
                    Enterprise.Common.Localizing.ResourcesStringsResourceProviderHelper.
                        GetString_EwsBackgroundScan_EwsServiceAddressNotFoundErrorTextDefaultUsed(_resourceProvider,
                                                                                                  configurationAddress),
                    EwsScanningLoggerEvent.EwsAddressNotFound);
            }
            else
            {
                configurationAddress = platformSpecificEwsServiceAddress.ToString();
            }

            _componentLogger.WriteInformation("EWS service address for scanning: " + configurationAddress + ".");
            return configurationAddress;
        }

        private bool IsLocalAddress(string addressOrHostName)
        {
            // A blank host is rejected without any DNS lookup.
            if (addressOrHostName.IsNullOrWhiteSpace())
            {
                return false;
            }

            return ExceptionHandling.CriticalExceptionSafeHandle(
                () =>
                    {
                        // Local means any resolved address of the host is one of this machine's
                        // own addresses or a loopback address. A lookup failure is logged and
                        // treated as not local.
                        IPAddress[] hostAddresses = Dns.GetHostAddresses(addressOrHostName);
                        IPAddress[] localAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                        return hostAddresses.Any(hostIp => localAddresses.Contains(hostIp) || IPAddress.IsLoopback(hostIp));
                    },
                exception =>
                    {
                        _componentLogger.WriteException(exception);
                        return false;
                    });
        }
    }
}
