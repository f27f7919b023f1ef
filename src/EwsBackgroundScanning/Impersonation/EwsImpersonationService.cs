/*
 * Sets the impersonated user on an EWS service. For SMTP identities it also adds anchor-mailbox
 * and server-affinity headers naming that address; SID identities get no headers.
 */
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Impersonation
{
	public sealed class EwsImpersonationService : IEwsImpersonationService
	{
		public void Impersonate(ImpersonatedUserId userId, ExchangeService exchangeService)
		{
			if (userId.IdType == ConnectingIdType.SmtpAddress)
			{
				exchangeService.HttpHeaders["X-AnchorMailbox"] = userId.Id;
				exchangeService.HttpHeaders["X-PreferServerAffinity"] = "true";
			}
			exchangeService.ImpersonatedUserId = userId;
		}
	}
}
