using Enterprise.Common.Text;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

using System.Collections.Generic;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    /// <summary>
    /// The filter that skips messages by the specified file masks.
    /// </summary>
    public sealed class AntivirusVsapiFileNameBasedFilter : PreprocessFilter<IVsapiMessage>, IAntivirusVsapiPreprocessFilter
    {
        #region Fields

        /// <summary>
        /// Volatile because the change handler swaps the matcher while messages are being checked.
        /// </summary>
        private volatile WildcardSequenceMatcher _wildcardMatcher;

        #endregion

        /// <summary>
        /// Creates new instance of the <see cref="AntivirusVsapiFileNameBasedFilter"/> class.
        /// </summary>
        public AntivirusVsapiFileNameBasedFilter(MailboxAntivirusSettings antivirusSettings, IFilterLogger<IVsapiMessage> filterlogger)
            : base(filterlogger)
        {
            _wildcardMatcher = new WildcardSequenceMatcher();

            // The lambda captures the settings object, which keeps this filter alive for as long
            // as those settings live.
            antivirusSettings.FileMasksToExcludeChanged += () => SetWildcards(antivirusSettings.FileMasksToExclude);
            SetWildcards(antivirusSettings.FileMasksToExclude);
        }

        protected override bool MustMessageBeSkipped(IVsapiMessage message)
        {
            // Only file parts (Message is the other name of Attachment) are matched by file name;
            // bodies are never skipped here.
            return message.PartType == MessagePartType.Message && _wildcardMatcher.IsMatched(message.FileName);
        }

        private void SetWildcards(IEnumerable<string> fileMasks)
        {
            _wildcardMatcher = new WildcardSequenceMatcher(fileMasks);
        }
    }
}
