using Common.Emailing;

using Enterprise.Common.Localizing;
using Enterprise.Common.Utilities;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;


namespace BusinessRules.Antivirus.PreprocessFilters
{
    /// <summary>
    /// Filter whose message processing depends on whether attachment filtering is enabled in the settings or not.
    /// </summary>
    public sealed class AttachmentFilteringSwitchBasedFilter : PreprocessFilter<IAntivirusTransportMessage>, IAntivirusTransportPreprocessFilter
    {
        #region Fields

        /// <summary>
        /// Skips transport messages when attachment filtering is switched off, and stamps them with
        /// an empty attachment status.
        /// </summary>
        private readonly IResourceProvider _resourceProvider;
        private readonly TransportAntivirusSettings _antivirusSettings;

        #endregion

        /// <summary>
        /// Creates new instance of the <see cref="AttachmentFilteringSwitchBasedFilter"/> class.
        /// <paramref name="logger"> Filter logger instance.</paramref>
        /// <paramref name="resourceProvider"> Resource provider instance.</paramref>
        /// <paramref name="antivirusSettings"> Antivirus settings instance.</paramref>
        /// </summary>
        public AttachmentFilteringSwitchBasedFilter(IFilterLogger<IAntivirusTransportMessage> logger, IResourceProvider resourceProvider, TransportAntivirusSettings antivirusSettings)
            : base(logger)
        {
            _resourceProvider = resourceProvider;
            _antivirusSettings = antivirusSettings;
        }

        protected override bool MustMessageBeSkipped(IAntivirusTransportMessage message)
        {
            return !_antivirusSettings.TransportAttachmentFilteringSettings.IsAttachmentFilteringEnabled;
        }

        protected override void UpdateProperties(IAntivirusTransportMessage message)
        {
            var additionalInterceptorStatuses = new[] { new MessageHeader {
                // Uses the attachment-filtering status header name, separate from the antivirus
                // status header used by the other transport filters.
                Name = _resourceProvider.GetString_AttachmentFiltering_NewHeaderName_InterceptorStatus(),
                Value = InterceptorStatus.NoStatus.TryGet() } };
            message.AddHeaders(additionalInterceptorStatuses);
        }
    }
}
