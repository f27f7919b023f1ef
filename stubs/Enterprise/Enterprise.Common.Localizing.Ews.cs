// Stand-in for the namespace Enterprise.Common.Localizing of the maker's general utility library: the strings of the EWS scanning code.
namespace Enterprise.Common.Localizing
{
    /// <summary>The "Resources.Strings" strings of the EWS scanning code.</summary>
    public static partial class ResourcesStringsResourceProviderHelper
    {
        public static string GetString_EwsBackgroundScan_WrongEwsVersion(this IResourceProvider resourceProvider, object arg0, object arg1, object arg2)
        {
            return Format(resourceProvider.GetString("EwsBackgroundScan_WrongEwsVersion"), arg0, arg1, arg2);
        }

        public static string GetString_EwsBackgroundScan_EwsServiceAddressNotFoundErrorTextDefaultUsed(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("EwsBackgroundScan_EwsServiceAddressNotFoundErrorTextDefaultUsed"), arg0);
        }

        public static string GetString_EwsBackgroundScan_PublicFolderNotScannedNoItems(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("EwsBackgroundScan_PublicFolderNotScannedNoItems"), arg0);
        }

        public static string GetString_EwsBackgroundScan_PublicFolderNotScannedWrongPermissions(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("EwsBackgroundScan_PublicFolderNotScannedWrongPermissions"), arg0);
        }

        public static string GetString_EwsBackgroundScan_PublicFolderNotScanned(this IResourceProvider resourceProvider, object arg0, object arg1)
        {
            return Format(resourceProvider.GetString("EwsBackgroundScan_PublicFolderNotScanned"), arg0, arg1);
        }

        public static string GetString_EwsScan_PublicNotFound(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("EwsScan_PublicNotFound"), arg0);
        }

        public static string GetString_EwsScan_PublicFolderError(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("EwsScan_PublicFolderError"), arg0);
        }

        public static string GetString_EwsScan_MailboxNotFound(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("EwsScan_MailboxNotFound"), arg0);
        }

        public static string GetString_EwsScan_MailboxScanError(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("EwsScan_MailboxScanError"), arg0);
        }

        public static string GetString_EwsScan_Abortion(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("EwsScan_Abortion");
        }
    }
}
