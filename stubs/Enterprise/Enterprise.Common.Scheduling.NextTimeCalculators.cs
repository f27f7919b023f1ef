// Stand-in for the namespace Enterprise.Common.Scheduling.NextTimeCalculators of the maker's general utility library.
namespace Enterprise.Common.Scheduling.NextTimeCalculators
{
    /// <summary>Works out when a scheduled task runs next.</summary>
    public interface INextTimeCalculator
    {
    }
}
