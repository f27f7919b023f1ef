/*
 * Supplies an EWS service configured for an impersonated user and a given service address.
 */
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi {

    public interface IExchangeServiceProvider {

        IEwsExchangeService GetConfiguredExchangeService(ImpersonatedUserId userId, string ewsServiceAddress);
    }
}
