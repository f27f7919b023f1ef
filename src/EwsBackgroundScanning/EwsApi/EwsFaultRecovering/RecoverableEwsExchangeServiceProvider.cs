/*
 * Provides EWS services whose calls go through a retrying executer. It gets the configured service
 * from the wrapped provider and wraps it, sharing one executer across every service it returns.
 */
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering
{
    public sealed class RecoverableEwsExchangeServiceProvider : IExchangeServiceProvider
    {
        private readonly IExchangeServiceProvider _wrapped;
        private readonly IRecoverableEwsExecuter _recoverableEwsExecuter;

        public RecoverableEwsExchangeServiceProvider(IExchangeServiceProvider wrapped,
            IRecoverableEwsExecuter recoverableEwsExecuter)
        {
            _wrapped = wrapped;
            _recoverableEwsExecuter = recoverableEwsExecuter;
        }

        public IEwsExchangeService GetConfiguredExchangeService(ImpersonatedUserId userId, string ewsServiceAddress)
        {
            var ewsExchangeService = _wrapped.GetConfiguredExchangeService(userId, ewsServiceAddress);
            return new RecoverableEwsExchangeService(ewsExchangeService, _recoverableEwsExecuter);
        }
    }
}
