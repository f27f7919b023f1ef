/*
 * Builds a PublicFolderEnumerator for one public folder. It first requests an Exchange service
 * configured for the folder's impersonated user and the EWS address from the scan parameters. It
 * then wires a properties provider and a message-parts factory into the enumerator. Only the
 * logger and the injected provider and filter factory are held between calls; everything else is
 * created per call.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using BusinessRules.Antivirus.EwsBackgroundScanning.Impersonation;
using Enterprise.Common.Logging;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class PublicFolderEnumeratorFactory : IPublicFolderEnumeratorFactory
	{
		private readonly IExchangeServiceProvider _exchangeServiceProvider;
		private readonly IItemSearchFilterCollectionFactory _itemSearchFilterCollectionFactory;
		private readonly IComponentLogger _componentLogger;

		public PublicFolderEnumeratorFactory(
			IExchangeServiceProvider exchangeServiceProvider,
			IItemSearchFilterCollectionFactory itemSearchFilterCollectionFactory,
			IComponentLogger componentLogger)
		{
			_exchangeServiceProvider = exchangeServiceProvider;
			_itemSearchFilterCollectionFactory = itemSearchFilterCollectionFactory;
			_componentLogger = componentLogger;
		}

		public PublicFolderEnumerator Create(
			PublicFolderDescriptor publicFolder, 
			MailBoxScanParameters scanParameters)
		{
			var impersonatedUser = ImpersonationHelper.GetImpersonatedUserId(publicFolder);
			var serverAddress = scanParameters.EwsServiceAddress;

			var service = _exchangeServiceProvider.GetConfiguredExchangeService(impersonatedUser, serverAddress);

			// The provider stamps the folder's mailbox and store names into the properties of
			// every part scanned from this folder.
			var messagePropertiesProvider = new VsapiPropertiesProvider(publicFolder.MailboxName, publicFolder.StoreName);
			var messagePartsEnumeratorFactory = new MessagePartsEnumeratorFactory(
				messagePropertiesProvider, _componentLogger, scanParameters.BodyScanEnabled);

			return new PublicFolderEnumerator(service, publicFolder, messagePartsEnumeratorFactory,
				_itemSearchFilterCollectionFactory.Create(scanParameters), _componentLogger);
		}
	}
}
