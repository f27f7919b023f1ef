/*
 * Antivirus processor for VSAPI messages, built on AntivirusProcessorBase with mailbox action
 * settings. It creates VsapiMessageScanContext instances, returns an empty keyword result, and
 * copies deleted attachments onto the message. It also prefixes object names with the message file
 * name, treats replaced content as an update, and picks the scanner by interceptor type.
 */
using BusinessRules.Antivirus.OnScanActions;
using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;
using Common.PerformanceCounters;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.Vsapi
{
	public sealed class VsapiProcessor : AntivirusProcessorBase<IVsapiMessage, IVsapiMessageScanContext, IMailboxAntivirusActionSettings>, IVsapiProcessor, IHandler<AntivirusProcessorTask<IVsapiMessage>>
	{
		private readonly IProductAntivirusScanner _fallbacklessProductAntivirusScanner;

		private const string ObjectPathComponentsDivider = "/";

		public VsapiProcessor(MailboxAntivirusSettings scanSettings, IScanningLogger<IVsapiMessage, AntivirusScannerResult, IVsapiMessageScanContext> scanningLogger, IPerformanceCounterRepositoryWithVerdicts<BusinessRulesAntivirusVerdict> performanceCounterRepository, IProductAntivirusScanner antivirusScanner, IObjectStore objectStore, IResourceProvider resourceProvider, IProductAntivirusScanner fallbacklessProductAntivirusScanner)
			: base(scanSettings, scanningLogger, performanceCounterRepository, antivirusScanner, objectStore, resourceProvider)
		{
			// Kept apart from the base scanner; GetProductAntivirusScanner uses it only for MAC
			// interceptor messages.
			_fallbacklessProductAntivirusScanner = fallbacklessProductAntivirusScanner;
		}

		protected override void UpdateDeletedAttachments(IVsapiMessageScanContext context)
		{
			// Copies the scan result's deleted attachments onto the message, so later steps and
			// the returned properties can see them.
			context.Message.DeletedAttachments = context.ScanResult.GetDeletedAttachments();
		}

		protected override OverallKeywordsScanResult ScanWithKeywords(AntivirusProcessorTask<IVsapiMessage> task)
		{
			// No keyword scan is run for VSAPI messages; the base always receives the empty
			// result.
			return OverallKeywordsScanResult.Empty;
		}

		protected override string ResolveObjectName(IVsapiMessage message, string objectName)
		{
			// Example: file a.zip with object doc.txt gives a.zip/doc.txt. A blank object name
			// gives a.zip. An empty file name falls back to the base naming.
			string fileName = message.FileName;
			if (!string.IsNullOrEmpty(fileName))
			{
				if (!objectName.IsNotBlank())
				{
					return fileName;
				}
				return fileName + ObjectPathComponentsDivider + objectName;
			}
			return base.ResolveObjectName(message, objectName);
		}

		protected override IVsapiMessageScanContext CreateScanContext(AntivirusProcessorTask<IVsapiMessage> task, AntivirusScanContextParameters<IVsapiMessage> parameters)
		{
			return new VsapiMessageScanContext(parameters);
		}

		protected override bool IsContentUpdated([NotNull] IVsapiMessageScanContext context)
		{
			// Content counts as updated when the base detects a change or the context says content
			// was replaced. A replacement the base does not see is still reported.
			if (!base.IsContentUpdated(context))
			{
				return context.ContentWasReplaced;
			}
			return true;
		}

		protected override IProductAntivirusScanner GetProductAntivirusScanner(AntivirusProcessorTask<IVsapiMessage> task)
		{
			// Messages from any interceptor other than MAC use the base scanner.
			if (task.Message.InterceptorType != InterceptorType.MAC)
			{
				return base.AntivirusScanner;
			}
			return _fallbacklessProductAntivirusScanner;
		}
	}
}
