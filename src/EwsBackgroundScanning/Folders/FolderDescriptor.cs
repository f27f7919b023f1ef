/*
 * Pairs an EWS folder with a backslash-separated path that starts as the folder's own display name
 * and grows leftward as parent names are prepended.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Folders
{
	public sealed class FolderDescriptor
	{
		public FolderDescriptor(IEwsFolder folder)
		{
			EwsFolder = folder;
			FullFolderName = string.Empty;
			AppendParentDirectoryName(EwsFolder.DisplayName);
		}

		public IEwsFolder EwsFolder { get; private set; }
		public string FullFolderName { get; private set; }

		public void AppendParentDirectoryName(string parentDirectoryName)
		{
			// Example: FullFolderName "\Inbox" with parent "Top" becomes "\Top\Inbox"; each call
			// adds one level in front.
			FullFolderName = @"\" + parentDirectoryName + FullFolderName;
		}

		public override string ToString()
		{
			return FullFolderName;
		}
	}
}
