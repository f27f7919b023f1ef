// Stand-in for the namespace Enterprise.Common.Logging of the maker's general utility library: the logger only the EWS scanning code uses.
namespace Enterprise.Common.Logging
{
    /// <summary>Writes lines to the support-information log (a service).</summary>
    public interface ISupportInformationLogger
    {
        void Log(string message);
    }

    /// <summary>The support-information log as lines of the component log named "Support".</summary>
    public sealed class FileSupportInformationLogger : ISupportInformationLogger
    {
        public FileSupportInformationLogger(string outputFolder)
        {
            _logger = new FileComponentLogger(outputFolder, "Support");
        }

        public void Log(string message)
        {
            _logger.WriteInformation(message);
        }

        private readonly FileComponentLogger _logger;
    }
}
