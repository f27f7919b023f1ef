/*
 * Replaces impersonation: the requested user is ignored, and the EWS service signs in with a login
 * and password loaded from configuration.
 */
using Microsoft.Exchange.WebServices.Data;
using Enterprise.Common.Network;
using Enterprise.Configuration;
using Configuration.SecurityForExchange.ExchangeAuthentication;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Impersonation
{
	public sealed class EwsImpersonationServiceStub : IEwsImpersonationService
	{
		public EwsImpersonationServiceStub(IConfigurationManager configurationManager)
		{
			_configurationManager = configurationManager;
		}

		public void Impersonate(ImpersonatedUserId userId, ExchangeService exchangeService)
		{
			// Both settings are read on every call rather than once in the constructor.
			var exchangeAuthenticationLogin = _configurationManager.Load<IExchangeAuthenticationLoginSubset>();
			var exchangeAuthenticationPassword = _configurationManager.Load<IExchangeAuthenticationPasswordSubset>();
			exchangeService.Credentials = NetworkCredentialHelper.CreateCredential(exchangeAuthenticationLogin.Value, exchangeAuthenticationPassword.Value);
		}

		#region Fields

		private readonly IConfigurationManager _configurationManager;

		#endregion
	}
}
