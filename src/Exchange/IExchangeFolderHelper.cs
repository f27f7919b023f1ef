namespace BusinessRules.Antivirus.Exchange
{
    /// <summary>
    /// Answers questions about the folder paths of a mailbox.
    /// </summary>
    public interface IExchangeFolderHelper
    {
        /// <summary>
        /// True when the path names the mailbox's Drafts folder.
        /// </summary>
        bool IsDraftsFolderPath(string folderPath);
    }
}
