/*
 * Scanning logger for VSAPI messages. It sets the logger message type from the part type, body or
 * attachment, and takes the file name from the message. It writes each processed message as one
 * verbose line to the component log. Other logging, including the CSV data logger, is left to
 * ScanningLoggerBase.
 */
using System;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.Vsapi
{
	public sealed class VsapiScanningLogger : BusinessRules.Scanning.Logging.ScanningLoggerBase<IVsapiMessage, AntivirusScannerResult, IVsapiMessageScanContext>
	{
		public VsapiScanningLogger(IComponentLogger<BusinessRules.Scanning.Logging.ScanningLoggerEvents> componentLogger, string handlerName, Enterprise.Common.ICurrentTimeProvider currentTimeProvider, ICsvDataLogger<BusinessRules.Scanning.Logging.ScanningLoggerMessage> csvFileDataLogger, string messageProcessedRole, BusinessRules.Scanning.AcceptedDomains.IAcceptedDomainsProvider acceptedDomainsProvider)
			: base(componentLogger, handlerName, currentTimeProvider, csvFileDataLogger, messageProcessedRole, acceptedDomainsProvider)
		{
		}

		protected override void WriteComponentLogger(BusinessRules.Scanning.Logging.ScanningLoggerMessage message)
		{
			// Fields follow their labels in fixed order, ending with the ScanningObjectType name
			// set by SetScanningLoggerMessageProperties. MessageProcessedRole is prepended
			// directly before "From:" with no separator.
			base.ComponentLogger.Write(EventSeverity.Verbose, base.MessageProcessedRole + "From:\t" + message.From + "\tTo:\t" + message.To + "\tSubject:\t" + message.Subject + "\tFile name\t" + message.FileName + "\tVerdict:\t" + message.Verdict + " Product verdict: " + message.ProductVerdict + " Action performed:\t" + message.ActionPerformed + "\tInterceptorName: " + message.InterceptorName + "\t" + $"Type: {message.Type}\t");
		}

		protected override void SetScanningLoggerMessageProperties(BusinessRules.Scanning.Logging.ScanningLoggerMessage loggerMessage, IVsapiMessage message)
		{
			// Only Type is set here; the base fills the other fields of the logger message.
			loggerMessage.Type = GetMessageType(message);
		}

		protected override string GetFileName(IVsapiMessageScanContext scanningContext)
		{
			// The file name comes from the message itself rather than from the scan result.
			return scanningContext.Message.FileName;
		}

		private static BusinessRules.Scanning.Logging.ScanningObjectType GetMessageType(IVsapiMessage message)
		{
			// Only Body and Attachment are mapped. Any other part type throws
			// InvalidEnumValueException out of the logger for that message.
			return message.PartType switch
			{
				MessagePartType.Body => BusinessRules.Scanning.Logging.ScanningObjectType.MessageBody, 
				MessagePartType.Attachment => BusinessRules.Scanning.Logging.ScanningObjectType.Attachment, 
				_ => throw new InvalidEnumValueException(message.PartType), 
			};
		}
	}
}
