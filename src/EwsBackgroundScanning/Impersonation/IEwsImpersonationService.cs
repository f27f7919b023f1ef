using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Impersonation
{
    /// <summary>
    /// Makes an EWS service act for the given user (impersonation, or sign-in under configured credentials).
    /// </summary>
    public interface IEwsImpersonationService
    {
        void Impersonate(ImpersonatedUserId userId, ExchangeService exchangeService);
    }
}
