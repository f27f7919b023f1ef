// Stand-in for the namespace Enterprise.Configuration of an outside library: the subset factory the EWS scanning code uses.
namespace Enterprise.Configuration
{
    /// <summary>Makes empty settings subsets by their interface (a service).</summary>
    public interface IObjectCreator
    {
        T CreateObject<T>();
    }
}
