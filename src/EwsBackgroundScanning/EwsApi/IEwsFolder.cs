using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi {

    /// <summary>
    /// Интерфейс-обертка над классом Folder API Exchange EWS.
    /// </summary>
    public interface IEwsFolder {

        /// <summary>
        /// Both UniqueId and ParentUniqueId are given, so the folder tree can be rebuilt from a
        /// flat list.
        /// </summary>
        string DisplayName { get; }

        FolderId Id { get; }

        string UniqueId { get; }

        string ParentUniqueId { get; }
    }
}
