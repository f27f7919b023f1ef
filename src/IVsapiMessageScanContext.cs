/*
 * VSAPI scan context adding flags for required and completed content replacement.
 */
namespace BusinessRules.Antivirus {
    public interface IVsapiMessageScanContext : IAntivirusMessageScanContext<InterceptorContext.IVsapiMessage> {

        bool ContentMustBeReplaced { get; set; }
        bool ContentWasReplaced { get; set; }
    }
}
