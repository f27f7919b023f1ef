namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
    /// <summary>
    /// The project's resources as the EWS scanning code names them. PublicFolderListProvider reads
    /// <c>Resources.DumpPublicFoldersInfo</c>; without this class that name would bind to the outside namespace
    /// <c>Resources</c> (of <c>Resources.Strings</c>), which the global namespace offers before the
    /// <c>BusinessRules.Antivirus.Properties</c> import is consulted.
    /// </summary>
    internal static class Resources
    {
        /// <summary>The PowerShell script that lists the public folders (bytes of Properties/DumpPublicFoldersInfo.ps1).</summary>
        internal static byte[] DumpPublicFoldersInfo => Properties.Resources.DumpPublicFoldersInfo;
    }
}
