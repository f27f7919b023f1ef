// Stand-in for the namespace Configuration.SecurityForExchange.ExchangeWebServices of the product's configuration library.
using System.Collections.Generic;

namespace Configuration.SecurityForExchange.ExchangeWebServices
{
    /// <summary>Lists the EWS addresses of the organization's Exchange servers (a service).</summary>
    public interface IExchangeWebServiceListProvider
    {
        IEnumerable<string> GetServiceList();
    }

    /// <summary>The EWS addresses of the organization as the host knows them (the product reads them from the directory).</summary>
    public sealed class ExchangeWebServiceListProvider : IExchangeWebServiceListProvider
    {
        public ExchangeWebServiceListProvider(IEnumerable<string> addresses)
        {
            _addresses = new List<string>(addresses ?? new string[0]);
        }

        public IEnumerable<string> GetServiceList()
        {
            return _addresses;
        }

        private readonly List<string> _addresses;
    }
}
