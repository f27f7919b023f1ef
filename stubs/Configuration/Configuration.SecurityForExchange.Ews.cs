// Stand-in for the namespace Configuration.SecurityForExchange of the product's configuration library: the deployment data the EWS scanning code reads.
namespace Configuration.SecurityForExchange
{
    /// <summary>Exchange versions the product is deployed with (the major version number of Exchange).</summary>
    public enum MicrosoftExchangeVersion
    {
        Exchange2013 = 15,
    }

    /// <summary>How the product is deployed (a settings subset).</summary>
    public interface IRenviliaDeploymentInformation
    {
        MicrosoftExchangeVersion ExchangeVersion { get; set; }
    }
}
