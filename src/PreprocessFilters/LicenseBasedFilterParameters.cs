using Enterprise.Common.Licensing;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Licensing;
using Enterprise.Statistics.Schema;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

using System;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    /// <summary>
    /// Provides members required to construct license based filter.
    /// </summary>
    public sealed class LicenseBasedFilterParameters<TMessage> where TMessage : IMessage
    {
        /// <summary>
        /// Groups the license filter dependencies. Logger, status provider and statistics sink are
        /// factories, invoked on each message so the current instances are used.
        /// </summary>
        public LicenseBasedFilterParameters(IFilterLogger<TMessage> filterlogger, string serverIdentifier, IResourceProvider resourceProvider, Func<ILicensingStatusProvider> getLicensingStatusProvider, Func<IComponentLogger<LicensingEventType>> getLogger, Func<IStatisticsComponentDataSink> statisticsComponentDataSink)
        {
            // No argument is checked for null here. A null factory fails only when a message is
            // handled.
            Filterlogger = filterlogger;
            ServerIdentifier = serverIdentifier;
            ResourceProvider = resourceProvider;
            GetLicensingStatusProvider = getLicensingStatusProvider;
            GetLogger = getLogger;
            StatisticsComponentDataSink = statisticsComponentDataSink;
        }

        /// <summary>
        /// Gets filter logger instance.
        /// </summary>
        public IFilterLogger<TMessage> Filterlogger { get; private set; }
        /// <summary>
        /// Gets server identifier.
        /// </summary>
        public string ServerIdentifier { get; private set; }
        /// <summary>
        /// Gets resource provider instance.
        /// </summary>
        public IResourceProvider ResourceProvider { get; private set; }
        /// <summary>
        /// Gets the method returning licensing status instance.
        /// </summary>
        public Func<ILicensingStatusProvider> GetLicensingStatusProvider { get; private set; }
        /// <summary>
        /// Gets the method returning licensing event type logger instance.
        /// </summary>
        public Func<IComponentLogger<LicensingEventType>> GetLogger { get; private set; }
        /// <summary>
        /// Gets the method returning statistics data sink instance.
        /// </summary>
        public Func<IStatisticsComponentDataSink> StatisticsComponentDataSink { get; private set; }
    }
}
