/*
 * Serializable base for scan targets that records the mailbox and store names. Both are set once
 * in the constructor, and ToString renders them as "MailboxName: m, StoreName: s".
 */
using System.Runtime.Serialization;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  [DataContract]
  public abstract class EwsScannableItemsContainerDescriptorBase
  {
    [DataMember]
    public string MailboxName { get; private set; }

    [DataMember]
    public string StoreName { get; private set; }

    protected EwsScannableItemsContainerDescriptorBase(string mailboxName, string storeName)
    {
      MailboxName = mailboxName;
      StoreName = storeName;
    }

    public override string ToString()
    {
      return "MailboxName: " + MailboxName + ", StoreName: " + StoreName;
    }
  }
}
