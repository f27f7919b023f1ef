// Stand-in for the namespace Configuration.SecurityForExchange.ExchangeWebServices of the product's configuration library.
using System.Collections.Generic;

namespace Configuration.SecurityForExchange.ExchangeWebServices
{
    /// <summary>Lists the EWS addresses of the organization's Exchange servers (a service).</summary>
    public interface IExchangeWebServiceListProvider
    {
        IEnumerable<string> GetServiceList();
    }
}
