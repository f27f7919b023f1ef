/*
 * Public folder list provider that always returns the empty folder set.
 */
namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class PublicFolderListProviderStub : IPublicFolderListProvider
	{
		public PublicFoldersSet GetPublicFolders()
		{
			return PublicFoldersSet.EmptySet;
		}
	}
}
