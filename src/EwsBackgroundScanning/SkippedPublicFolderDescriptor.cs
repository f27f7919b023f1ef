/*
 * Describes a public folder excluded from scanning: its full name and skip reason, plus mailbox
 * and store names for the base descriptor.
 */
namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class SkippedPublicFolderDescriptor : EwsScannableItemsContainerDescriptorBase
	{
		public string FullFolderName { get; private set; }
		public string SkipReason { get; private set; }

		public SkippedPublicFolderDescriptor(
			string fullFolderName,
			string mailboxName,
			string storeName,
			string skipReason)
			: base(mailboxName, storeName)
		{
			FullFolderName = fullFolderName;
			SkipReason = skipReason;
		}
	}
}
