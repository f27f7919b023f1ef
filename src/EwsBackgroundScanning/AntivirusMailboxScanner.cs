/*
 * Scans either one mailbox or one public folder. A factory builds an enumerator of message parts
 * for the container, and those parts go to the concurrent messages scanner together with the
 * impersonated user id and the container's display string. The scanner writes its results into the
 * shared report. Both entry points run through one wrapper that handles EWS errors. Version
 * mismatches, impersonation-denied responses and HTTP 503 responses set report.CriticalException;
 * other remote errors are only logged. The finally block sets report.IsCompleted to true whether
 * the scan succeeds, is handled or throws.
 */
using System;
using System.Net;
using System.Net.Sockets;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using BusinessRules.Antivirus.EwsBackgroundScanning.Impersonation;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Microsoft.Exchange.WebServices.Data;
using ServiceRequestException = Microsoft.Exchange.WebServices.Data.ServiceRequestException;
using ServiceResponseException = Microsoft.Exchange.WebServices.Data.ServiceResponseException;
using ServiceVersionException = Microsoft.Exchange.WebServices.Data.ServiceVersionException;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class AntivirusMailboxScanner : IAntivirusMailboxScanner
	{
		private readonly EwsConcurrentMessagesScanner _concurrentMessagesScanner;
		private readonly IMailboxEnumeratorFactory _mailboxEnumeratorFactory;
		private readonly IPublicFolderEnumeratorFactory _publicFolderEnumeratorFactory;
		private readonly IComponentLogger _componentLogger;
		private readonly IResourceProvider _resourceProvider;

		public AntivirusMailboxScanner(
			IMailboxEnumeratorFactory mailboxEnumeratorFactory, 
			IPublicFolderEnumeratorFactory publicFolderEnumeratorFactory, 
			IComponentLogger componentLogger, 
			IResourceProvider resourceProvider, 
			EwsConcurrentMessagesScanner concurrentMessagesScanner)
		{
			_mailboxEnumeratorFactory = mailboxEnumeratorFactory;
			_publicFolderEnumeratorFactory = publicFolderEnumeratorFactory;
			_componentLogger = componentLogger;
			_resourceProvider = resourceProvider;
			_concurrentMessagesScanner = concurrentMessagesScanner;
		}

		public void ScanMailbox(
			MailboxDescriptor mailbox, MailBoxScanParameters scanParameters, EwsMessagesScanningReport report)
		{
			// The enumerator is created inside the lambda, so errors from the factory or from
			// service setup also land in the handler's try block.
			ScanUsingServiceRemoteExceptionHandler(() =>
			{
				var boxEnumerator = _mailboxEnumeratorFactory.Create(mailbox, scanParameters);
				// If the returned sequence is lazy, its EWS calls happen while ScanMessages
				// consumes it, which is still inside the handler.
				_concurrentMessagesScanner.ScanMessages(
					boxEnumerator.GetAllMessages(), 
					scanParameters,
					ImpersonationHelper.GetImpersonatedUserId(mailbox),
					mailbox.ToString(),
					report);
			}, mailbox, scanParameters.EwsServiceAddress, report);
		}

		public void ScanPublicFolder(
			PublicFolderDescriptor publicFolder, MailBoxScanParameters scanParameters, EwsMessagesScanningReport report)
		{
			ScanUsingServiceRemoteExceptionHandler(() =>
			{
				var folderEnumerator = _publicFolderEnumeratorFactory.Create(publicFolder, scanParameters);
				_concurrentMessagesScanner.ScanMessages(
					folderEnumerator.GetAllMessages(),
					scanParameters,
					ImpersonationHelper.GetImpersonatedUserId(publicFolder),
					publicFolder.ToString(),
					report);
			}, publicFolder, scanParameters.EwsServiceAddress, report);
		}

		private void ScanUsingServiceRemoteExceptionHandler(
			Action scanAction, EwsScannableItemsContainerDescriptorBase containerDescriptor, string ewsAddress, 
			EwsMessagesScanningReport report)
		{
			try
			{
				scanAction();
			}
			catch (ServiceVersionException exception)
			{
				// A version mismatch is logged with the service address and the container, and
				// then recorded as critical.
				_componentLogger.WriteError(_resourceProvider.GetString_EwsBackgroundScan_WrongEwsVersion(
					ewsAddress, containerDescriptor.ToString(), exception.ToString()));
				report.CriticalException = exception.Message;
			}
			catch (ServiceRemoteException exception)
			{
				// This check is computed once and used twice: it suppresses the generic
				// "inaccessible" message and selects the message asking to check server
				// availability.
				var isConnectionBroken = IsConnectionBroken(exception);
				// TryHandleExpectedException is called first, so it runs even for broken
				// connections. The generic log line appears only if that call returns false and
				// the connection is not broken.
				if (!EwsExceptionsHandling.TryHandleExpectedException(exception, _componentLogger) && !isConnectionBroken)
				{
					_componentLogger.WriteException(
						string.Format("Container '{0}' can not be scanned because it's inaccessible.", 
						containerDescriptor), exception, false);
				}

				if (isConnectionBroken)
				{
					_componentLogger.WriteError(string.Format(
						@"An error occurred in attempt to scan {0} by using {1} service. ", containerDescriptor, ewsAddress)
						+ string.Format(@"Make sure that the server is available. Error: {0}", exception));
				}

				// Only impersonation-denied and service-unavailable errors mark the report
				// critical. Timeouts, refused connections and other remote errors leave
				// CriticalException unchanged.
				if (ShouldEwsScanBeAborted(exception))
				{
					report.CriticalException = exception.Message;
				}
			}
			finally
			{
				// The report is marked completed even after a failure.
				report.IsCompleted = true;
			}
		}

		/// <summary>
		/// Returns true only for a ServiceRequestException whose innermost exception is a
		/// SocketException with TimedOut or ConnectionRefused. Any other shape reaches a null code
		/// and yields false.
		/// </summary>
		private static bool IsConnectionBroken(ServiceRemoteException exception)
		{
			var serviceRequestException = exception as ServiceRequestException;
			var baseException = serviceRequestException?.GetBaseException() as SocketException;
			return baseException?.SocketErrorCode == SocketError.TimedOut
					|| baseException?.SocketErrorCode == SocketError.ConnectionRefused;
		}

		private static bool IsServiceUnavailableError(ServiceRemoteException exception)
		{
			// The innermost exception must be a WebException with ProtocolError status, which is
			// the case where the server sent an HTTP error response.
			if (!(exception.GetBaseException() is WebException exc) || exc.Status != WebExceptionStatus.ProtocolError)
			{
				return false;
			}

			var response = (HttpWebResponse) exc.Response;
			// True only for HTTP 503.
			return response.StatusCode == HttpStatusCode.ServiceUnavailable;
		}

		private static bool IsImpersonationDeniedError(ServiceRemoteException exception)
		{
			// Exceptions that are not ServiceResponseException give a null error code and
			// therefore false.
			return (exception as ServiceResponseException)?.ErrorCode == ServiceError.ErrorImpersonationDenied;
		}

		private static bool ShouldEwsScanBeAborted(ServiceRemoteException exception)
		{
			return IsImpersonationDeniedError(exception) || IsServiceUnavailableError(exception);
		}
	}
}
