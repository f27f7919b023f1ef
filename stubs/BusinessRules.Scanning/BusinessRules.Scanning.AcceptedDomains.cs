// Stand-in for the namespace BusinessRules.Scanning.AcceptedDomains of the maker's shared pipeline library.
namespace BusinessRules.Scanning.AcceptedDomains
{
    /// <summary>Knows the organization's accepted domains (a service).</summary>
    public interface IAcceptedDomainsProvider
    {
        /// <summary>True when the address belongs to one of the accepted domains.</summary>
        bool IsAddressInternal(string emailAddress);
    }
}
