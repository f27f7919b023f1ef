/*
 * Handler of VSAPI antivirus processor tasks, exposing an event that carries a scanned message's
 * context.
 */
using BusinessRules.Scanning;

namespace BusinessRules.Antivirus {

    public interface IVsapiProcessor : IHandler<AntivirusProcessorTask<InterceptorContext.IVsapiMessage>> {

        event System.Action<IVsapiMessageScanContext> MessageScannedByAntivirus;

    }

}
