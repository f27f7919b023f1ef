/*
 * Chooses the identity used to impersonate a mailbox owner. A mailbox with a non-blank name uses
 * that name as its SMTP address, otherwise its object SID. Public folders always use their owner
 * SID.
 */
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Impersonation
{
	public static class ImpersonationHelper
	{
		public static ImpersonatedUserId GetImpersonatedUserId(MailboxDescriptor mailbox)
		{
			if (!mailbox.IsSmtpAddressValid())
			{
				return new ImpersonatedUserId(ConnectingIdType.SID, mailbox.ObjectSid);
			}
			else
			{
				return new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox.MailboxName);
			}
		}

		public static ImpersonatedUserId GetImpersonatedUserId(PublicFolderDescriptor publicFolder)
		{ 
			return new ImpersonatedUserId(ConnectingIdType.SID, publicFolder.OwnerSid);
		}
	}
}
