// Stand-in for the namespace Configuration.SecurityForExchange.ExchangeAuthentication of the product's configuration library: the password subset.
namespace Configuration.SecurityForExchange.ExchangeAuthentication
{
    /// <summary>Password of the account the product signs in to Exchange with (a settings subset).</summary>
    public interface IExchangeAuthenticationPasswordSubset
    {
        string Value { get; set; }
    }
}
