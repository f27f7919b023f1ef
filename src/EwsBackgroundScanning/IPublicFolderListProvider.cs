namespace BusinessRules.Antivirus.EwsBackgroundScanning {

    /// <summary>
    /// Lists the public folders.
    /// </summary>
    public interface IPublicFolderListProvider {
        /// <summary>
        /// Метод предоставляет список всех публичных папок организации.
        /// </summary>
        PublicFoldersSet GetPublicFolders();
    }
}
