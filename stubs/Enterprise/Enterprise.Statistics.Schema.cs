// Stand-in for the namespace Enterprise.Statistics.Schema of an outside library (the statistics store).
namespace Enterprise.Statistics.Schema
{
    /// <summary>Takes statistics rows (objects marked with StatisticsComponentAttribute) (a service: declared only).</summary>
    public interface IStatisticsComponentDataSink
    {
        void PutData(object componentData);
    }
}
