/*
 * Writes one log entry for each object reported in a scanned message's antivirus result.
 * OnMessageScanned walks ObjectProcessingInfos. Objects that hit an error raise an ErrorOccured
 * event with localized text. Every other object gets an informational line built from the format
 * string given to the constructor.
 */
using System.Globalization;
using BusinessRules.Scanning;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;

namespace BusinessRules.Antivirus.ScanningTaskEventHandlers
{
	public sealed class AntivirusEngineLogger<TMessage, TScanContext> where TMessage : class, IMessage where TScanContext : IAntivirusMessageScanContext<TMessage>
	{
		private readonly IComponentLogger<AntivirusEngineLoggerEvents> _componentLogger;

		/// <summary>
		/// Receives six arguments in this order: the processing info itself, object name, subject,
		/// sender, all recipient addresses and submit time.
		/// </summary>
		private readonly string _eventRaisedMessageFormat;

		private readonly IResourceProvider _resourceProvider;

		public AntivirusEngineLogger(IComponentLogger<AntivirusEngineLoggerEvents> componentLogger, IResourceProvider resourceProvider, string eventRaisedMessageFormat)
		{
			_componentLogger = componentLogger;
			_resourceProvider = resourceProvider;
			_eventRaisedMessageFormat = eventRaisedMessageFormat;
		}

		public void OnMessageScanned(TScanContext scanContext)
		{
			// Each object yields exactly one entry; an empty list logs nothing for the message.
			foreach (ObjectProcessingInfo objectInfo in scanContext.ScanResult.ObjectProcessingInfos)
			{
				if (objectInfo.IsErrorOccurred)
				{
					LogErrorEvent(scanContext, objectInfo);
				}
				else
				{
					LogCommonEvent(scanContext, objectInfo);
				}
			}
		}

		private void LogCommonEvent(TScanContext scanContext, ObjectProcessingInfo processingInfo)
		{
			// Placeholders beyond {5} make string.Format throw FormatException; unused arguments
			// are simply ignored.
			string message = string.Format(_eventRaisedMessageFormat, processingInfo, processingInfo.ObjectName, scanContext.Message.Subject, scanContext.Message.From, scanContext.Message.AllRecipientEmailAddresses, scanContext.Message.SubmitTime);
			_componentLogger.Write(EventSeverity.Informational, message);
		}

		private void LogErrorEvent(IMessageScanContext<TMessage, AntivirusScannerResult> scanContext, ObjectProcessingInfo processingInfo)
		{
			_componentLogger.Write(CreateLogMessage(scanContext.Message, processingInfo), AntivirusEngineLoggerEvents.ErrorOccured);
		}

		private string CreateLogMessage(TMessage message, ObjectProcessingInfo processingInfo)
		{
			// Without a resource provider the ErrorOccured event is still written, but its text is
			// empty.
			if (_resourceProvider != null)
			{
				// Submit time is formatted with the current thread culture here, so the logged
				// text depends on that culture.
				return _resourceProvider.GetString_Service_Scanning_Antivirus_Engine_ScanningError(processingInfo.ObjectName, message.From, message.Subject, message.SubmitTime.ToString(CultureInfo.CurrentCulture), message.AllRecipientEmailAddresses);
			}
			return string.Empty;
		}
	}
}
