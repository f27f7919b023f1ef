/*
 * Serializable description of a mailbox to scan, adding its GUID and object SID to the name and
 * store name kept by the base class. A descriptor is valid only with a usable identity, either a
 * non-blank mailbox name (used as the SMTP address) or a non-blank SID, plus a non-blank store
 * name. Equality and hashing use only the mailbox GUID.
 */
using System;
using System.Runtime.Serialization;
using Enterprise.Common;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	[DataContract]
	public sealed class MailboxDescriptor : EwsScannableItemsContainerDescriptorBase
	{
		public MailboxDescriptor(Guid mailboxGuid, string mailboxName, string objectSid, string storeName)
			: base(mailboxName, storeName)
		{
			MailboxGuid = mailboxGuid;
			ObjectSid = objectSid;
		}

		#region Methods

		public bool IsValid()
		{
			return (IsSmtpAddressValid() || IsObjectSidValid()) && IsOwningStoreNameValid();
		}

		public bool IsSmtpAddressValid()
		{
			return !MailboxName.IsNullOrWhiteSpace();
		}

		private bool IsObjectSidValid()
		{
			return !ObjectSid.IsNullOrWhiteSpace();
		}

		private bool IsOwningStoreNameValid()
		{
			return !StoreName.IsNullOrWhiteSpace();
		}

		public override bool Equals(object obj)
		{
			var mailboxDescriptor = obj as MailboxDescriptor;

			// Two descriptors with the same GUID but different names, SIDs or stores compare
			// equal, so sets and dictionaries keep only one of them.
			return mailboxDescriptor != null && MailboxGuid == mailboxDescriptor.MailboxGuid;
		}

		public override int GetHashCode()
		{
			return MailboxGuid.GetHashCode();
		}

		public override string ToString()
		{
			string separator = ", ";
			// Appends ", MailboxGuid: <guid>, ObjectSid: <sid>" to the base class text.
			return string.Format("{0}{1}{2}: {3}{4}{5}: {6}", base.ToString(), separator, "MailboxGuid", MailboxGuid, separator, "ObjectSid", ObjectSid);
		}
		#endregion

		[DataMember]
		public Guid MailboxGuid { get; private set; }

		[DataMember]
		public string ObjectSid { get; private set; }
	}
}
