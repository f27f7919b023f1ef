using System;

namespace BusinessRules.Antivirus.Exchange
{
    /// <summary>
    /// Recognises the Drafts folder by the last name of a folder path such as
    /// "\Top of Information Store\Drafts", ignoring case.
    /// </summary>
    public sealed class ExchangeFolderHelper : IExchangeFolderHelper
    {
        private static readonly char[] PathSeparators = { '\\', '/' };

        private readonly string _draftsFolderName;

        /// <param name="draftsFolderName">The display name of the Drafts folder (it follows the mailbox language).</param>
        public ExchangeFolderHelper(string draftsFolderName = "Drafts")
        {
            _draftsFolderName = draftsFolderName;
        }

        public bool IsDraftsFolderPath(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath) || string.IsNullOrEmpty(_draftsFolderName))
            {
                return false;
            }

            var trimmedPath = folderPath.TrimEnd(PathSeparators);
            var lastFolderName = trimmedPath.Substring(trimmedPath.LastIndexOfAny(PathSeparators) + 1);
            return string.Equals(lastFolderName, _draftsFolderName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
