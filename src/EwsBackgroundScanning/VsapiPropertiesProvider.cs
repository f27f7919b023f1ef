/*
 * Builds the MessageProperties record for each scanned part of an item, either its body or an
 * attachment. Both paths start from a base set with empty sender and recipient fields, the local
 * machine name, the mailbox and store names, and a path made of the mailbox and folder names.
 * Part-specific fields are added next and item-specific fields last, so the item data replaces the
 * empty defaults. E-mail messages get their real sender and recipients; other items use the
 * mailbox name for sender, recipient and receiver.
 */
using System;
using System.Linq;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using Common.Emailing;
using Enterprise.Common;
using Enterprise.Common.Collections;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using Microsoft.Exchange.WebServices.Data;
using MessageBody = Microsoft.Exchange.WebServices.Data.MessageBody;
using MessageProperties = InterceptorContext.MessageProperties.MessageProperties;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class VsapiPropertiesProvider
	{
		private readonly string _serverName;
		private readonly string _mailboxName;
		private readonly string _storeName;
		private const char AddressSeparator = ';';

		public VsapiPropertiesProvider(string mailboxName, string storeName)
		{
			_mailboxName = mailboxName;
			_storeName = storeName;
			// Captured once, so every part is attributed to the machine running the scan.
			_serverName = Environment.MachineName;
		}

		public MessageProperties GetBodyProperties(ItemDescriptor rootItem, long objectSize, MessageBody body)
		{
			var properties = CreateVsapiMessagePropertySet(rootItem, objectSize);
			FillBodySpecificFields(body, properties);
			FillItemSpecificFields(rootItem, properties);
			return properties;
		}

		public MessageProperties GetAttachmentProperties(
			ItemDescriptor rootItem, long objectSize, IEwsAttachment attachment)
		{
			var properties = CreateVsapiMessagePropertySet(rootItem, objectSize);
			FillAttachmentSpecificFields(attachment, properties);
			FillItemSpecificFields(rootItem, properties);
			return properties;
		}

		private MessageProperties CreateVsapiMessagePropertySet(ItemDescriptor rootItem, long objectSize)
		{
			// MessageType starts as Unknown and is replaced only for e-mail messages; the
			// non-email branch leaves it Unknown.
			return new MessageProperties
			{
				FolderName = rootItem.ParentFolderName,
				Size = objectSize,
				From = string.Empty,
				SentRepresentingName = string.Empty,
				SentRepresentingEmailAddress = string.Empty,
				To = string.Empty,
				Cc = string.Empty,
				AllRecipientEmailAddresses = string.Empty,
				ServerName = _serverName,
				MailboxName = _mailboxName,
				DatabaseName = _storeName,
				InterceptorType = InterceptorType.Eas,
				UrlName = string.Empty,
				MessageType = MessageType.Unknown,
				Path = GetMailboxPath(_mailboxName, rootItem.ParentFolderName),
				ReceivedByEmailAddress = string.Empty,
			};
		}

		private void FillItemSpecificFields(ItemDescriptor rootItem, MessageProperties properties)
		{
			properties.Subject = rootItem.Item.Subject;
			// The item's Internet headers are copied as the original headers; the new headers are
			// always empty.
			properties.OriginalHeaders = rootItem.Item.InternetMessageHeaders.ToArray();
			properties.NewHeaders = new MessageHeader[0];
			properties.SubmitTime = rootItem.GetDateTimeSent();
			properties.DeliveryTime = rootItem.GetDateTimeReceived();
			// Non-email items get the mailbox name as sender, recipient and receiver because they
			// have no address fields of their own.
			if (rootItem.Item is IEwsEmailMessage)
			{
				FillEmailSpecificProperties(properties, (IEwsEmailMessage)rootItem.Item);
			}
			else
			{
				properties.To = _mailboxName;
				properties.From = _mailboxName;
				properties.SentRepresentingEmailAddress = _mailboxName;
				properties.ReceivedByEmailAddress = _mailboxName;
			}
		}

		private void FillEmailSpecificProperties(MessageProperties properties, IEwsEmailMessage emailMessage)
		{
			properties.MessageId = emailMessage.InternetMessageId;

			var sender = emailMessage.From;
			// From uses the display name and falls back to the mailbox name when that name is
			// blank, while SentRepresentingName keeps the raw name.
			properties.From = sender.Name.IsNullOrWhiteSpace() ? _mailboxName : sender.Name;
			properties.SentRepresentingName = sender.Name;
			properties.SentRepresentingEmailAddress = sender.Address;

			var toRecipients = emailMessage.ToRecipients.ToList();
			// Bcc recipients are merged into the Cc list, and Union drops duplicates by the
			// recipients' default equality.
			var combinedCcBccRecipients = emailMessage.CcRecipients.Union(emailMessage.BccRecipients).ToList();

			var combinedRecipients = toRecipients.Union(combinedCcBccRecipients);

			// Only display names go into To; addresses go only into AllRecipientEmailAddresses.
			var toRecipientNames = toRecipients.Select(recipient => recipient.Name).JoinToString(AddressSeparator);

			// With no named To recipients, the mailbox name is used so To is never blank.
			properties.To = toRecipientNames.IsNullOrWhiteSpace() ? _mailboxName : toRecipientNames;
			properties.Cc = combinedCcBccRecipients.Select(recipient => recipient.Name).JoinToString(AddressSeparator); 
			properties.AllRecipientEmailAddresses = combinedRecipients.Select(recipient => recipient.Address).JoinToString(AddressSeparator);
			
			properties.ReceivedByEmailAddress = _mailboxName;
			// An empty or missing Internet message id gives Email; any id present gives Message.
			properties.MessageType = string.IsNullOrEmpty(properties.MessageId) ? MessageType.Email : MessageType.Message;
		}

		private static void FillBodySpecificFields(MessageBody body, MessageProperties result)
		{
			result.PartType = MessagePartType.MsgBody;
			// Bodies are tagged with the UTF-8 code page (65001), while attachments use the UTF-16
			// code page (1200).
			result.Codepage = System.Text.Encoding.UTF8.CodePage;
			result.DisplayName = string.Empty;
			result.FileName = string.Empty;
			// Any body type other than HTML is reported as text/plain.
			result.MimeType = body.BodyType == BodyType.HTML ? "text/html" : "text/plain";
		}

		private static void FillAttachmentSpecificFields(IEwsAttachment attachment, MessageProperties result)
		{
			result.PartType = MessagePartType.Attachment;
			result.Codepage = System.Text.Encoding.Unicode.CodePage;
			result.DisplayName = attachment.Name;
			result.FileName = attachment.Name;
			// The MIME type is taken unchanged from the attachment's content type.
			result.MimeType = attachment.ContentType;
		}

		private static string GetMailboxPath(string mailBoxName, string folderName)
		{
			// For example, mailbox "Box1" and folder "Inbox" give "Box1 Inbox".
			return mailBoxName + " " + folderName;
		}
	}
}
