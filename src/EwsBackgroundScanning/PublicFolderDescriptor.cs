/*
 * Serializable description of a public folder to scan. It adds the hex entry id, owner SID and
 * full name to the mailbox and store names kept by the base.
 */
using System.Runtime.Serialization;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  [DataContract]
  public sealed class PublicFolderDescriptor : EwsScannableItemsContainerDescriptorBase
  {
    public PublicFolderDescriptor(string folderHexEntryId, string ownerSid, string fullFolderName, string mailboxName, string storeName)
      : base(mailboxName, storeName)
    {
      FolderHexEntryId = folderHexEntryId;
      OwnerSid = ownerSid;
      FullFolderName = fullFolderName;
    }

    [DataMember]
    public string FolderHexEntryId { get; private set; }

    [DataMember]
    public string OwnerSid { get; private set; }

    [DataMember]
    public string FullFolderName { get; private set; }

    /// <summary>
    /// Appends to the base text, giving "MailboxName: m, StoreName: s, FolderHexEntryId: h,
    /// OwnerSid: o, FullFolderName: f".
    /// </summary>
    public override string ToString()
    {
      return base.ToString() + ", FolderHexEntryId: " + FolderHexEntryId + ", OwnerSid: " + OwnerSid + ", FullFolderName: " + FullFolderName;
    }
  }
}
