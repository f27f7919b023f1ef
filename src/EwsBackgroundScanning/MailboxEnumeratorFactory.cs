/*
 * Builds a MailboxEnumerator for one mailbox scan. Create obtains an EWS service that impersonates
 * the mailbox, by SMTP address or by SID, at the service address given in the scan parameters. It
 * then makes a message-parts enumerator factory bound to that mailbox's name and store and to the
 * body-scan setting. Finally it joins these with search filters built from the same parameters.
 * Each call creates a new service and parts factory, while the logger and filter factory are
 * shared across all enumerators.
 */
using Enterprise.Common.Logging;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using BusinessRules.Antivirus.EwsBackgroundScanning.Impersonation;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class MailboxEnumeratorFactory : IMailboxEnumeratorFactory
	{
		public MailboxEnumeratorFactory(IExchangeServiceProvider exchangeServiceProvider, IItemSearchFilterCollectionFactory itemSearchFilterCollectionFactory, 
			IComponentLogger componentLogger)
		{
			_exchangeServiceProvider = exchangeServiceProvider;
			_itemSearchFilterCollectionFactory = itemSearchFilterCollectionFactory;
			_componentLogger = componentLogger;
		}

		#region IMailboxEnumeratorFactory members

		public MailboxEnumerator Create(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters)
		{
			var exchangeService = _exchangeServiceProvider.GetConfiguredExchangeService(ImpersonationHelper.GetImpersonatedUserId(mailbox), scanParameters.EwsServiceAddress);
			var messagePartsEnumeratorFactory = new MessagePartsEnumeratorFactory(new VsapiPropertiesProvider(mailbox.MailboxName, mailbox.StoreName), _componentLogger, scanParameters.BodyScanEnabled);
			return ConstructMailBoxEnumerator(exchangeService, scanParameters, messagePartsEnumeratorFactory);
		}

		#endregion

		#region Private methods

		private MailboxEnumerator ConstructMailBoxEnumerator(IEwsExchangeService exchangeService, MailBoxScanParameters scanParameters, MessagePartsEnumeratorFactory messagePartsEnumeratorFactory)
		{
			// Filters are rebuilt on every call, so each enumerator reflects the parameters of its
			// own scan.
			var searchParameters = _itemSearchFilterCollectionFactory.Create(scanParameters);
			return new MailboxEnumerator(searchParameters, messagePartsEnumeratorFactory, _componentLogger, exchangeService);
		}
		#endregion

		#region Fields

		private readonly IComponentLogger _componentLogger;
		private readonly IExchangeServiceProvider _exchangeServiceProvider;
		private readonly IItemSearchFilterCollectionFactory _itemSearchFilterCollectionFactory;

		#endregion
	}
}
