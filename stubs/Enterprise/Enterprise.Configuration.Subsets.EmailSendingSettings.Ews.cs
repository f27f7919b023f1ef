// Stand-in for the namespace Enterprise.Configuration.Subsets.EmailSendingSettings of an outside library (settings of sending e-mail through EWS).
namespace Enterprise.Configuration.Subsets.EmailSendingSettings
{
    /// <summary>The EWS address the product sends e-mail through (a settings subset).</summary>
    public interface IExchangeWebServicesSettings
    {
        string WebServiceAddress { get; set; }
    }
}
