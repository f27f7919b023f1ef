/*
 * Builds an EWS service for one impersonated user and one endpoint, then returns it wrapped in the
 * program's service adapter. The constructor reads the deployment's Exchange version once. Each
 * call then creates a new service, applies impersonation to it and wraps it, in that order. This
 * way impersonation is in place before the adapter makes any request.
 */
using System;
using System.Linq;
using BusinessRules.Antivirus.EwsBackgroundScanning.Impersonation;
using Common.Helpers;
using Configuration.SecurityForExchange;
using Enterprise.Common.Logging;
using Enterprise.Configuration;
using Enterprise.Logging;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
    public sealed class ExchangeServiceProvider : IExchangeServiceProvider
    {
        private readonly IEwsImpersonationService _impersonationService;
        private readonly IComponentLogger _componentLogger;
        private readonly bool _isExchange2013Used;
        private readonly TimeSpan _ewsTimeout;
        private readonly IVerboseLogComponentInfoProvider _verboseLogComponentInfoProvider;

        public ExchangeServiceProvider(IConfigurationLoader configurationManager,
            IEwsImpersonationService impersonationService, 
            IComponentLogger componentLogger,
            TimeSpan ewsTimeout, 
            IVerboseLogComponentInfoProvider verboseLogComponentInfoProvider)
        {
            _impersonationService = impersonationService;
            _componentLogger = componentLogger;
            _ewsTimeout = ewsTimeout;
            _verboseLogComponentInfoProvider = verboseLogComponentInfoProvider;
            var renviliaDeploymentInformation = configurationManager.Load<IRenviliaDeploymentInformation>();
            // Only Exchange 2013 is told apart; every other configured version is handled the same
            // way.
            _isExchange2013Used = renviliaDeploymentInformation.ExchangeVersion == MicrosoftExchangeVersion.Exchange2013;            
        }

        public IEwsExchangeService GetConfiguredExchangeService(ImpersonatedUserId userId, string ewsServiceAddress)
        {
            var exchangeService = CreateExchangeService(ewsServiceAddress);
            _impersonationService.Impersonate(userId, exchangeService);

            return new EwsExchangeService(exchangeService);
        }

        private ExchangeService CreateExchangeService(string webServiceAddress)
        {
            // The connection settings helper runs before each service is created.
            ServicePointManagerHelper.ConfigureServicePointManager(true);
            // Times are exchanged in UTC. TraceFlags is always All, but the trace listener is set
            // only when verbose logging is on for the AntivirusMailboxAgent component; otherwise
            // it is null. The timeout is given in milliseconds, so a 100 second TimeSpan becomes
            // 100000, and the int cast drops any fraction.
            return new ExchangeService(GetRequestedServerVersion(), TimeZoneInfo.Utc)
            { 
                TraceFlags = TraceFlags.All,
                TraceListener = _verboseLogComponentInfoProvider.IsVerboseLoggingTurnedOnForComponent("AntivirusMailboxAgent") ? new EwsTraceListener(_componentLogger) : null,
                Url = new Uri(webServiceAddress), 
                Timeout = (int)_ewsTimeout.TotalMilliseconds,
                TraceIsLimitedAndSimplified = true
            };
        }

        private ExchangeVersion GetRequestedServerVersion()
        {
            // Deployments on Exchange 2013 request that schema version; all other deployments
            // request Exchange 2010 SP2.
            if (!_isExchange2013Used) return ExchangeVersion.Exchange2010_SP2;
            return ExchangeVersion.Exchange2013;

        }
    }
}
