/*
 * Scan context for VSAPI messages. It adds flags recording whether content must be, or was,
 * replaced, and uses them to decide whether the antivirus changed or will change the message. The
 * spam confidence level is always 0 here.
 */
using Enterprise.AmPDK.Interfaces;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.Vsapi
{
	public class VsapiMessageScanContext : AntivirusMessageScanContext<IVsapiMessage>, IVsapiMessageScanContext, IAntivirusMessageScanContext<IVsapiMessage>, BusinessRules.Scanning.IMessageScanContext<IVsapiMessage, AntivirusScannerResult>
	{
		public override bool MessageWasOrWillBeModifiedByAntivirus
		{
			get
			{
				// True when at least one virus was found and all were removed or disinfected, or
				// when content must be replaced. Otherwise it is true only for a filter action
				// other than Nothing. Example: no virus, no replacement and action Nothing gives
				// false.
				if (!(base.ScanResult.HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected() || ContentMustBeReplaced))
				{
					return FilterAction != FilterAction.Nothing;
				}
				return true;
			}
		}

		public bool ContentMustBeReplaced { get; set; }

		public bool ContentWasReplaced { get; set; }

		public VsapiMessageScanContext(AntivirusScanContextParameters<IVsapiMessage> parameters)
			: base(parameters)
		{
		}

		public override int GetSpamConfidenceLevel()
		{
			return 0;
		}
	}
}
