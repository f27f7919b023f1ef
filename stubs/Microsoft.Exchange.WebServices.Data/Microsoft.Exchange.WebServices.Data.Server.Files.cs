// Stand-in for the Exchange server's content: loads the in-memory store from a folder of .eml files and writes it back (MimeKit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Microsoft.Exchange.WebServices.Data.Server
{
    /// <summary>
    /// Reads and writes an <see cref="ExchangeStore"/> as files: <c>DIR/&lt;mailbox smtp address&gt;/&lt;folder path&gt;/*.eml</c>
    /// for the folders below each mailbox's message-folder root, and <c>DIR/public/&lt;folder path&gt;/*.eml</c> for the
    /// public folders. An item's received, created and last-modified times are its file's write time; its item class is
    /// the <see cref="ItemClassHeader"/> header when present (IPM.Note otherwise).
    /// </summary>
    public static class ExchangeStoreFiles
    {
        public const string PublicFoldersDirectoryName = "public";

        public const string ItemClassHeader = "X-Ews-Item-Class";

        /// <summary>A new store with the mailboxes and public folders found in the directory.</summary>
        public static ExchangeStore Load(string directory)
        {
            var store = new ExchangeStore();
            foreach (var subdirectory in Directory.GetDirectories(directory).OrderBy(path => path, StringComparer.Ordinal))
            {
                var name = Path.GetFileName(subdirectory);
                if (string.Equals(name, PublicFoldersDirectoryName, StringComparison.OrdinalIgnoreCase))
                {
                    LoadFolder(store.PublicFolderRoot, subdirectory);
                }
                else if (name.Contains('@'))
                {
                    LoadFolder(store.AddMailbox(name).MsgFolderRoot, subdirectory);
                }
            }

            return store;
        }

        /// <summary>Writes every mailbox and the public folders; .eml files already in the written folders are replaced.</summary>
        public static void Save(ExchangeStore store, string directory)
        {
            lock (store.SyncRoot)
            {
                foreach (var mailbox in store.Mailboxes)
                {
                    SaveFolder(mailbox.MsgFolderRoot, Path.Combine(directory, mailbox.SmtpAddress));
                }

                if (store.PublicFolderRoot.Children.Count != 0 || store.PublicFolderRoot.Items.Count != 0)
                {
                    SaveFolder(store.PublicFolderRoot, Path.Combine(directory, PublicFoldersDirectoryName));
                }
            }
        }

        /// <summary>A store item made from a MIME message (not yet in a folder).</summary>
        public static StoreItem ToStoreItem(MimeMessage message, DateTime receivedUtc)
        {
            var item = new StoreItem
            {
                ItemClass = message.Headers[ItemClassHeader] ?? StoreItem.EmailMessageClass,
                Subject = message.Subject,
                From = ToEmailAddress(message.From.Mailboxes.FirstOrDefault()),
                InternetMessageId = string.IsNullOrEmpty(message.MessageId) ? null : "<" + message.MessageId + ">",
                DateTimeSent = message.Headers.Contains(HeaderId.Date) ? message.Date.UtcDateTime : (DateTime?)null,
                DateTimeReceived = receivedUtc,
                DateTimeCreated = receivedUtc,
                LastModifiedTime = receivedUtc,
            };
            item.ToRecipients.AddRange(message.To.Mailboxes.Select(ToEmailAddress));
            item.CcRecipients.AddRange(message.Cc.Mailboxes.Select(ToEmailAddress));
            item.BccRecipients.AddRange(message.Bcc.Mailboxes.Select(ToEmailAddress));
            item.Headers.AddRange(message.Headers.Select(header => new KeyValuePair<string, string>(header.Field, header.Value)));

            // The first inline HTML part and the first inline plain-text part are the body (HTML preferred);
            // every other part is an attachment.
            TextPart htmlBody = null;
            TextPart textBody = null;
            foreach (var entity in message.BodyParts)
            {
                if (entity is TextPart textPart && !textPart.IsAttachment)
                {
                    if (textPart.IsHtml && htmlBody == null)
                    {
                        htmlBody = textPart;
                        continue;
                    }

                    if (textPart.IsPlain && textBody == null)
                    {
                        textBody = textPart;
                        continue;
                    }
                }

                var defaultName = "ATT" + (item.Attachments.Count + 1).ToString("00000");
                if (entity is MessagePart messagePart)
                {
                    var attachedItem = ToStoreItem(messagePart.Message, receivedUtc);
                    var name = messagePart.ContentDisposition?.FileName ?? attachedItem.Subject ?? defaultName;
                    item.Attachments.Add(new StoreAttachment(name, messagePart.ContentType.MimeType, null, attachedItem));
                }
                else if (entity is MimePart part)
                {
                    using (var content = new MemoryStream())
                    {
                        part.Content?.DecodeTo(content);
                        item.Attachments.Add(new StoreAttachment(part.FileName ?? defaultName, part.ContentType.MimeType, content.ToArray(), null));
                    }
                }
            }

            var body = htmlBody ?? textBody;
            item.BodyType = htmlBody != null ? BodyType.HTML : BodyType.Text;
            item.BodyText = body?.Text ?? string.Empty;
            return item;
        }

        /// <summary>
        /// A MIME message made from a store item: its headers (the subject as it is now), the body as one text part,
        /// then the attachments, all in a multipart/mixed when there are attachments.
        /// </summary>
        public static MimeMessage ToMimeMessage(StoreItem item)
        {
            var message = new MimeMessage();
            message.Headers.Clear();
            if (item.Headers.Count != 0)
            {
                foreach (var header in item.Headers.Where(header => !IsContentHeader(header.Key)))
                {
                    message.Headers.Add(header.Key, header.Value ?? string.Empty);
                }
            }
            else
            {
                AddHeadersFromProperties(message, item);
            }

            message.Subject = item.Subject ?? string.Empty;

            var body = new TextPart(item.BodyType == BodyType.HTML ? "html" : "plain") { Text = item.BodyText ?? string.Empty };
            if (item.Attachments.Count == 0)
            {
                message.Body = body;
                return message;
            }

            var mixed = new Multipart("mixed") { body };
            foreach (var attachment in item.Attachments)
            {
                mixed.Add(ToMimeEntity(attachment));
            }

            message.Body = mixed;
            return message;
        }

        private static void LoadFolder(StoreFolder folder, string directory)
        {
            foreach (var file in Directory.GetFiles(directory, "*.eml").OrderBy(path => path, StringComparer.Ordinal))
            {
                var item = ToStoreItem(MimeMessage.Load(file), File.GetLastWriteTimeUtc(file));
                item.FileName = Path.GetFileName(file);
                folder.AddItem(item);
            }

            foreach (var subdirectory in Directory.GetDirectories(directory).OrderBy(path => path, StringComparer.Ordinal))
            {
                LoadFolder(folder.GetOrAddFolder(Path.GetFileName(subdirectory)), subdirectory);
            }
        }

        private static void SaveFolder(StoreFolder folder, string directory)
        {
            Directory.CreateDirectory(directory);
            foreach (var file in Directory.GetFiles(directory, "*.eml"))
            {
                File.Delete(file);
            }

            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in folder.Items)
            {
                if (item.FileName == null || usedNames.Contains(item.FileName))
                {
                    item.FileName = Enumerable.Range(usedNames.Count + 1, int.MaxValue - usedNames.Count - 1)
                        .Select(number => "item" + number + ".eml")
                        .First(name => !usedNames.Contains(name) && folder.Items.All(other => other.FileName != name));
                }

                usedNames.Add(item.FileName);
                var path = Path.Combine(directory, item.FileName);
                ToMimeMessage(item).WriteTo(path);
                if (item.LastModifiedTime.HasValue)
                {
                    File.SetLastWriteTimeUtc(path, item.LastModifiedTime.Value);
                }
            }

            foreach (var child in folder.Children)
            {
                SaveFolder(child, Path.Combine(directory, child.DisplayName));
            }
        }

        private static MimeEntity ToMimeEntity(StoreAttachment attachment)
        {
            if (attachment.Item != null)
            {
                return new MessagePart("rfc822")
                {
                    Message = ToMimeMessage(attachment.Item),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = attachment.Name },
                };
            }

            if (!MimeKit.ContentType.TryParse(attachment.ContentType ?? string.Empty, out var contentType))
            {
                contentType = new ContentType("application", "octet-stream");
            }

            return new MimePart(contentType)
            {
                Content = new MimeContent(new MemoryStream(attachment.Content ?? Array.Empty<byte>())),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = attachment.Name,
            };
        }

        private static void AddHeadersFromProperties(MimeMessage message, StoreItem item)
        {
            if (item.From != null)
            {
                message.From.Add(new MailboxAddress(item.From.Name, item.From.Address));
            }

            message.To.AddRange(item.ToRecipients.Select(ToMailboxAddress));
            message.Cc.AddRange(item.CcRecipients.Select(ToMailboxAddress));
            message.Bcc.AddRange(item.BccRecipients.Select(ToMailboxAddress));
            var date = item.DateTimeSent ?? item.DateTimeCreated;
            if (date.HasValue)
            {
                message.Date = new DateTimeOffset(DateTime.SpecifyKind(date.Value, DateTimeKind.Utc));
            }

            if (item.InternetMessageId != null)
            {
                message.MessageId = item.InternetMessageId.Trim('<', '>');
            }

            if (!item.IsEmailMessage)
            {
                message.Headers.Add(ItemClassHeader, item.ItemClass);
            }
        }

        private static bool IsContentHeader(string name)
        {
            return name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)
                || name.Equals("MIME-Version", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>An address without a display name shows its address as the name, as Exchange does.</summary>
        private static EmailAddress ToEmailAddress(MailboxAddress address)
        {
            return address == null ? null : new EmailAddress(string.IsNullOrEmpty(address.Name) ? address.Address : address.Name, address.Address);
        }

        private static MailboxAddress ToMailboxAddress(EmailAddress address)
        {
            return new MailboxAddress(address.Name, address.Address);
        }
    }
}
