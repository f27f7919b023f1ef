// Stand-in for the namespace Enterprise.Configuration of an outside library (the product's configuration store).
namespace Enterprise.Configuration
{
    /// <summary>Reads settings subsets by their interface (a service: declared only).</summary>
    public interface IConfigurationLoader
    {
        TSubset Load<TSubset>();
    }

    /// <summary>Keeps settings subsets (a service: declared only).</summary>
    public interface IConfigurationManager
    {
        void Save<TSubset>(TSubset subset);

        TSubset Load<TSubset>();

        /// <summary>Loads the subset, applies the change and keeps the result.</summary>
        void Modify<TSubset>(System.Action<TSubset> modification);
    }
}
