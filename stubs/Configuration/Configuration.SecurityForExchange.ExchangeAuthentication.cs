// Stand-in for the namespace Configuration.SecurityForExchange.ExchangeAuthentication of the product's configuration library.
namespace Configuration.SecurityForExchange.ExchangeAuthentication
{
    /// <summary>The login (user@domain) the product uses with Exchange, for example to send notifications.</summary>
    public interface IExchangeAuthenticationLoginSubset
    {
        string Value { get; set; }
    }
}
