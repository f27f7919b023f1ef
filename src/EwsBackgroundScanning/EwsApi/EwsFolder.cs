/*
 * Wraps an EWS folder and exposes its name and ids. It is built either from a folder that a search
 * already returned or by binding a well-known folder.
 */
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
    public sealed class EwsFolder : IEwsFolder
    {
        private readonly Folder _folder;

        /// <summary>
        /// Binding makes a server call at construction time.
        /// </summary>
        public EwsFolder(ExchangeService exchangeService, WellKnownFolderName folderName) : this(Folder.Bind(exchangeService, folderName))
        {
        }

        public EwsFolder(Folder folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// A missing display name reads as empty text rather than null.
        /// </summary>
        public string DisplayName { get { return _folder.DisplayName ?? string.Empty; } }
        public FolderId Id { get { return _folder.Id; } }
        public string UniqueId { get { return _folder.Id.UniqueId; } }
        public string ParentUniqueId { get { return _folder.ParentFolderId.UniqueId; } }
    }
}
