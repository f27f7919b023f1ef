/*
 * Forwards EWS client trace output to the component logger as verbose entries, each written as the
 * trace type, one space, then the trace message.
 */
using Microsoft.Exchange.WebServices.Data;
using Enterprise.Common.Logging;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
	public sealed class EwsTraceListener : ITraceListener
	{
		public EwsTraceListener(IComponentLogger componentLogger)
		{
			_componentLogger = componentLogger;
		}

		public void Trace(string traceType, string traceMessage)
		{
			_componentLogger.WriteVerbose(traceType + " " + traceMessage);
		}

		#region Fields

		private readonly IComponentLogger _componentLogger;

		#endregion
	}
}
