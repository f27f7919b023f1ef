// Stand-in for the namespace Configuration.SecurityForExchange.Licensing of the product's configuration library.
namespace Configuration.SecurityForExchange.Licensing
{
    /// <summary>The stored licensing state (the files only pass it on).</summary>
    public interface ILicensingStatusSubset
    {
    }
}
