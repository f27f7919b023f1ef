// Stand-in for the statistics store (Enterprise.Statistics.Schema): appends each row to "statistics.csv" in the output folder.
using Enterprise.Common.Logging;

namespace Enterprise.Statistics.Schema
{
    /// <summary>Writes each statistics row (its public properties) to "statistics.csv" in the output folder, unmerged.</summary>
    public sealed class FileStatisticsSink : IStatisticsComponentDataSink
    {
        private readonly CsvFileDataLogger<object> _csv;

        public FileStatisticsSink(string outputFolder)
        {
            _csv = new CsvFileDataLogger<object>(outputFolder, "statistics.csv");
        }

        public void PutData(object componentData)
        {
            _csv.Write(componentData);
        }
    }
}
